using System.Collections;
using Game.Context;
using Game.Level;
using UnityEngine;

namespace Game
{
    /// Contains everything that gets serialized into the save file.
    public interface IGameController : MainController
    {
        string ApplicationVersion { get; }
        GameController.GameMode CurrentGameMode { get;  }

        void TrainCrashGameOver(string trainReportingNumber, string collidedWithReportingNumber);
        string SaveGame(string saveName = "", bool autoSave = false);

        /// <summary>
        /// saveName defaults to null here but to an empty string in SaveGame.
        /// </summary>
        void ForceAutoSave(string saveName = null);

        /// <summary>
        /// mapStartSettings is optional and defaults to null.
        /// </summary>
        void LoadGame(
            Level.StorageController.SaveFile saveFile, IMapSettings mapStartSettings = null);

        void ShowSaves();

        void LoadLastSave();

        void RestartLevel();

        void MainMenu();

        void SwitchToBuildMode();

        void Quit();

        /// <summary>
        /// This takes the concrete MapStartSettings, while LoadGame and StartNewGameAsync take
        /// IMapSettings.
        /// </summary>
        void StartNewGame(Storage levelStorage, string uuid, MapStartSettings startSettings = null);

        /// <summary>
        /// Iterator method: calling it alone runs nothing. It must be started as a coroutine or
        /// stepped, and the same applies to LoadGameAndWait and StartNewGameAsync.
        /// </summary>
        IEnumerator ExitToMenu();
        
        /// <summary>
        /// Three overloads. Every callback receives a string, and only the second overload has a
        /// callback that runs before the save.
        /// </summary>
        void SaveGameAndWait(string saveName, System.Action<string> doAfterSave, 
            bool fullscreenIndicator = false, bool autoSave = false);
        void SaveGameAndWait(string saveName, System.Action<string> doBeforeSave, System.Action<string> doAfterSave, 
            bool fullscreenIndicator = false, bool autoSave = false);
        void SaveGameAndWait(System.Action<string> doAfterSave, 
            bool fullscreenIndicator = false, bool autoSave = false);

        IEnumerator LoadGameAndWait(
            Level.StorageController.SaveFile saveFile, System.Action<Level.StorageController.SaveFile> doAfterLoad);
        
        #region According to maintainability, this should not be here
        /// Used in components that need to be ready when InitializeOnLoad gets called. 
        /// Prevents calling InitializeOnLoad when everything is not loaded. Grr...
        bool Loaded { get; set; }
        /// Used to clear loaded flag when level is restarted or destroyed
        bool IsLoaded();

        IEnumerator StartNewGameAsync(Level.Level level, IMapSettings settings);
        #endregion

        // ui

        void HighlightUi(Transform uiElement, float yOffset = 10);
        void HideUiHighlight();
        
        void HideBoardDialog();

        void HideUIBottom();

        void ShowUIBottom();
    }
}
