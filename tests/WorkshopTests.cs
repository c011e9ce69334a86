/*
 * Shares a level made in the editor to the Steam workshop and subscribes to it. It then restarts
 * the engine and checks that the level is listed and playable from workshop storage under its file
 * id. The workshop directory is static, so the constructor points it into this test's data folder
 * and Dispose restores it after the base cleanup.
 */
using System.IO;
using System.Linq;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Steamworks;
using UnityEngine;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    public class WorkshopTests : GameTest
    {
        /// <summary>
        /// The field initializer runs before the constructor body overwrites the directory, so this
        /// keeps the earlier value for Dispose.
        /// </summary>
        private readonly string workshopDirectory = SteamUGC.StandInWorkshopDirectory;

        public WorkshopTests()
        {
            SteamUGC.StandInWorkshopDirectory = Path.Combine(DataPath, "workshop");
        }

        public override void Dispose()
        {
            base.Dispose();
            SteamUGC.StandInWorkshopDirectory = workshopDirectory;
        }

        [Fact]
        public void ALevelSharedFromTheEditorIsListedAndPlayedAsAWorkshopLevel()
        {
            Start();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            CreateLevel(editor, "Shared");
            LevelDefinition definition = editor.LevelController.CurrentLevel.LevelDefinition;
            // The screenshot button saves the level with the screenshot that the upload's preview is made from.
            PointerClick(settings, nameof(SettingsPanel.CaptureScreenshot));
            EngineLoop.RunUntil(() => !editor.savingInProgress, 600);

            PointerClick(editor.EditorGameButtons.ShareButton);
            ShareLevelPanel share = editor.EditorGameButtons.ShareLevelPanel;
            Assert.True(share.ShareButton.interactable);
            PointerClick(share.ShareButton);
            // After the upload, the stored Steam id must exist, since Value throws when it is
            // null.
            EngineLoop.RunUntil(() => Ctx.Deps.SteamController.SharedInWorkshop(definition), 600);
            Assert.Null(Ctx.Deps.SteamController.ErrorMessage);
            ulong fileId = Ctx.Deps.StorageController.GetCustomLevelSteamId(definition).Value;
            // No WorkshopUpload folder may be left in the level's community-levels folder after
            // sharing.
            Assert.False(Directory.Exists(Path.Combine(DataPath, "community levels", definition.Uuid, "WorkshopUpload")));
            // Result blocks until the subscribe-and-download task completes.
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
            // The listed level's folder is its file id under the workshop directory set in the
            // constructor.
            Assert.Equal(Path.Combine(SteamUGC.StandInWorkshopDirectory, fileId.ToString()), Ctx.Deps.StorageController.LevelDirPath(Storage.Steam, row.Item.Uuid));

            PointerClick(menu.PlayNowButton);
            ClickRow(row);
            WaitForGame();
            LevelDefinition played = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
            Assert.Equal((Storage.Steam, fileId.ToString(), "Shared"), (played.Storage, played.Uuid, played.Name));
            // The 10 rows and 16 columns show that the level's board itself was loaded, not only
            // its name.
            Assert.Equal(10, Ctx.Deps.GameGrid.RowsCount());
            Assert.Equal(16, Ctx.Deps.GameGrid.ColumnsCount());
        }

        private static void Start()
        {
            // A start of the game has no workshop storage yet (the static outlives the engine reset).
            SteamUGCStorageController.Instance = null;
            Boot();
        }
    }
}
