/*
 * Declares Steam workshop storage: level directory paths for all items or one uuid, and
 * Steamworks.Ugc Item lookup by ulong id, with IsItemFetched as a check.
 */
using Steamworks.Ugc;

namespace Game.LevelStorage
{
   public interface ISteamUGCStorageController
   {
      string[] LevelDirPaths();
      string LevelDirPath(string uuid);
      bool IsItemFetched(ulong steamId);
      Item GetItemById(ulong steamId);
   }
}
