/*
 * Opens external community and store pages. The workshop has overloads for its main page, for a
 * file id page and for an in-overlay view, and profiles take a Steamworks SteamId.
 */
using Steamworks;

namespace Game.Hud
{
    public interface ISocialLinks
    {
        void OpenDiscord();
        void OpenDiscordMapsShare();
        void OpenTwitter();
        void OpenSteamPage();
        void OpenSteamWorkshop();
        void OpenSteamWorkshop(ulong fileId);
        void OpenSteamWorkshopInOverlay(ulong fileId);
        void OpenSteamWorkshopTerms();
        void OpenSteamProfilePage(SteamId steamId);
        void OpenUgcTerms();
        void OpenRailRouteJozic();
    }
}
