/*
 * Declares level storage. The Storage enum names where a level comes from, LevelCategory groups
 * levels for listing, and ScoringModel names the ways of scoring. The controller resolves and
 * loads level definitions, handles screenshots and previews, keeps Steam workshop ids, and writes,
 * reads and prunes save files. Saves, scores and finish records take a string discriminator next
 * to the level, and LevelDiscriminator derives one from IMapSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Steamworks.Ugc;
using Object = UnityEngine.Object;

namespace Game.Level
{
   public enum Storage
   {
      Main,
      Community,
      Steam,
      Tutorial,
      Test,
      Unused,
      Unknown
   }

   public enum LevelCategory
   {
      PlayNow,
      Waves,
      Endless,
      Timetable,
      Tutorial,
      Test
   }

   public enum ScoringModel
   {
      Score,
      Economy,
      RushHour,
      None
   }

   public interface IStorageController
   {
      /// <summary>
      /// Lookup by Storage plus uuid; LevelDirPath takes the same pair to build a directory path.
      /// </summary>
      LevelDefinition GetLevelDefinition(Storage storage, string uuid);
      void DetermineStorage(LevelDefinition levelDefinition);
      bool HasLevel(LevelDefinition levelDefinition);
      bool HasLevel(Storage storage, LevelDefinition levelDefinition);
      Level LoadLevel(LevelDefinition levelDefinition);
      void SaveCommunityLevel(Level level, string levelString = "");
      Texture2D LevelScreenshot(LevelDefinition levelDefinition);
      string ScreenshotFileName(LevelDefinition levelDefinition);
      bool ScreenshotExists(LevelDefinition levelDefinition);
      List<LevelDefinition> GetLevelDefinitions(LevelCategory category);
      string LevelDirPath(Storage storage, string uuid);
      void StoreCustomLevelSteamId(LevelDefinition levelDefinition, ulong steamFileId);
      void DeleteCustomLevelSteamId(LevelDefinition levelDefinition);
      /// <summary>
      /// The id is a nullable ulong, so callers must handle the case where no id is returned.
      /// </summary>
      ulong? GetCustomLevelSteamId(LevelDefinition levelDefinition);
      string CreatePreview(LevelDefinition levelDefinition);
      /// <summary>
      /// Copies a level for workshop upload; CleanupAfterWorkshopUpload takes the same uuid
      /// afterwards.
      /// </summary>
      string CopyLevelForWorkshopUpload(string uuid);
      string CleanupAfterWorkshopUpload(string uuid);
      /// <summary>
      /// Both name builders take the same inputs: a level uuid, a discriminator, a save name and an
      /// in-game time.
      /// </summary>
      string GetSaveFileName(string levelUuid, string discriminator, string saveName, TimeSpan inGameTime);
      string GetAutoSaveFileName(string levelDefinitionUuid, string discriminator, string saveName,
         TimeSpan timeControllerCurrentTime);
      void DeleteSave(StorageController.SaveFile saveFile);
      /// <summary>
      /// Save returns a Task while Load is synchronous, so work that needs the written save should
      /// wait for that Task to complete.
      /// </summary>
      Task Save(string saveName, GameController.SavedGame savedGame);
      StorageController.SaveFile GetSaveFile(string saveName);
      GameController.SavedGame Load(StorageController.SaveFile saveFile);
      /// <summary>
      /// Returns an IEnumerator, the type Unity runs as a coroutine through StartCoroutine.
      /// </summary>
      IEnumerator PruneAutosaves(string levelName);
      string GetScreenshotPath(string saveName);
      bool IsFinished(string uuid);
      /// <summary>
      /// The LevelDefinition overload returns nothing, while the SaveFile overload returns a
      /// SaveFile.
      /// </summary>
      void LoadScreenshot(LevelDefinition levelDefinition);
      StorageController.SaveFile LoadScreenshot(StorageController.SaveFile saveFile);
      bool HasSaves(LevelDefinition levelDefinition, string discriminator);
      StorageController.SaveFile LastSave(LevelDefinition levelDefinition, string discriminator);
      string LevelDiscriminator(IMapSettings startSettings);
      int GetScore(LevelDefinition levelDefinition, string discriminator);
      void FlagFinished (LevelDefinition level, string discriminator);
      /// <summary>
      /// The nullable DateTime lets a level and discriminator pair have no finish time.
      /// </summary>
      DateTime? GetLastFinished (LevelDefinition level, string discriminator);
   }
}
