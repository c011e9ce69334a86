using System;
using System.IO;
using System.Linq;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Host;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    [Collection("Engine")]
    public class WorkshopTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string workshopDirectory = SteamUGC.StandInWorkshopDirectory;

        public WorkshopTests()
        {
            EngineLoop.Reset();
            InputSystem.StandInReset();
            SteamClient.StandInReset();
            Application.persistentDataPath = dataPath;
            PlayerPrefs.FilePath = Path.Combine(dataPath, "playerprefs.json");
            SteamUGC.StandInWorkshopDirectory = Path.Combine(dataPath, "workshop");
            GameScenes.Register();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            SteamClient.StandInReset();
            SteamUGC.StandInWorkshopDirectory = workshopDirectory;
            Directory.Delete(dataPath, true);
        }

        [Fact]
        public void ALevelSharedFromTheEditorIsListedAndPlayedAsAWorkshopLevel()
        {
            SteamClient.StandInOwned = true;
            Start();
            UnityEngine.Object.FindObjectOfType<MainMenu>().EditorClicked();
            EditorController editor = null;
            EngineLoop.RunUntil(() => (editor = UnityEngine.Object.FindObjectOfType<EditorController>()) != null && editor.Loaded && SceneManager.sceneCount == 1, 600);
            EngineLoop.Run(10);
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            settings.NameField.text = "Shared";
            settings.HeightField.text = "10";
            settings.WidthField.text = "16";
            settings.CreateButtonClicked();
            EngineLoop.RunUntil(() => editor.LevelController.CurrentLevel?.LevelDefinition.Name == "Shared", 300);
            LevelDefinition definition = editor.LevelController.CurrentLevel.LevelDefinition;
            // The screenshot button saves the level with the screenshot that the upload's preview is made from.
            settings.CaptureScreenshot();
            EngineLoop.Frame();
            EngineLoop.RunUntil(() => !editor.savingInProgress, 600);

            editor.EditorGameButtons.ShareClicked();
            ShareLevelPanel share = editor.EditorGameButtons.ShareLevelPanel;
            EngineLoop.Run(3);
            Assert.True(share.ShareButton.interactable);
            // The panel's workshop button calls ShareClicked.
            share.ShareClicked();
            EngineLoop.RunUntil(() => Ctx.Deps.SteamController.SharedInWorkshop(definition), 600);
            Assert.Null(Ctx.Deps.SteamController.ErrorMessage);
            ulong fileId = Ctx.Deps.StorageController.GetCustomLevelSteamId(definition).Value;
            Assert.False(Directory.Exists(Path.Combine(dataPath, "community levels", definition.Uuid, "WorkshopUpload")));
            Assert.True(Ctx.Deps.SteamController.SubscribeAndDownload(fileId.ToString(), progress => { }).Result);

            // The next start of the game fetches the subscribed items.
            EngineLoop.Reset();
            Start();
            MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
            menu.SkipToMenu();
            LevelListItem row = null;
            EngineLoop.RunUntil(() => (row = menu.PlayNowLevelsPanel.ItemList.GetComponentsInChildren<LevelListItem>().FirstOrDefault(r => r.Item?.Storage == Storage.Steam)) != null, 300);
            Assert.Equal(fileId.ToString(), row.Item.Uuid);
            Assert.Equal("Shared", row.Item.Name);
            Assert.Equal(Path.Combine(SteamUGC.StandInWorkshopDirectory, fileId.ToString()), Ctx.Deps.StorageController.LevelDirPath(Storage.Steam, row.Item.Uuid));

            row.Clicked();
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);
            LevelDefinition played = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
            Assert.Equal((Storage.Steam, fileId.ToString(), "Shared"), (played.Storage, played.Uuid, played.Name));
            Assert.Equal(10, Ctx.Deps.GameGrid.RowsCount());
            Assert.Equal(16, Ctx.Deps.GameGrid.ColumnsCount());
        }

        private static void Start()
        {
            // A start of the game has no workshop storage yet (the static outlives the engine reset).
            SteamUGCStorageController.Instance = null;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
        }
    }
}
