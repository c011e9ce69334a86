using System;
using System.IO;
using System.Linq;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Railroad;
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
    public class EditorTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public EditorTests()
        {
            EngineLoop.Reset();
            InputSystem.StandInReset();
            SteamClient.StandInReset();
            Application.persistentDataPath = dataPath;
            PlayerPrefs.FilePath = Path.Combine(dataPath, "playerprefs.json");
            GameScenes.Register();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            SteamClient.StandInReset();
            Directory.Delete(dataPath, true);
        }

        [Fact]
        public void ALevelCreatedInTheEditorWithATrackIsSavedAndLoadsBack()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
            UnityEngine.Object.FindObjectOfType<MainMenu>().EditorClicked();
            EditorController editor = null;
            EngineLoop.RunUntil(() => (editor = UnityEngine.Object.FindObjectOfType<EditorController>()) != null && editor.Loaded && SceneManager.sceneCount == 1, 600);
            // The panel refreshes its fields a frame after it is shown, before the player types in them.
            EngineLoop.Run(10);
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            Assert.True(settings.IsShown());
            Assert.Null(editor.LevelController.CurrentLevel);

            settings.NameField.text = "Created";
            settings.HeightField.text = "10";
            settings.WidthField.text = "16";
            settings.CreateButtonClicked();
            EngineLoop.RunUntil(() => editor.LevelController.CurrentLevel?.LevelDefinition.Name == "Created", 300);
            Assert.Equal(10, editor.GameGrid.RowsCount());
            Assert.Equal(16, editor.GameGrid.ColumnsCount());

            // The build button's handler: build mode with the first track item selected.
            editor.EditorGameButtons.BuildClicked();
            EngineLoop.Frame();
            Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, 2, 3);
            Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, 7, 3);
            // A right click ends the track at its last cell.
            Press(Ctx.Deps.InputActions.GameControls.SecondaryAction, 7, 3);
            Track track = Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().Single();
            Assert.Equal(new[] { new Vector2(2, 3), new Vector2(7, 3) }, track.EndPoints.Select(p => p.GridPoint).OrderBy(p => p.x));

            editor.EditorGameButtons.SettingsClicked();
            Assert.True(settings.IsShown());
            settings.SaveClicked();
            EngineLoop.Frame();
            EngineLoop.RunUntil(() => !editor.savingInProgress && settings.SaveButton.interactable, 600);
            Assert.False(editor.savingInProgress);
            string uuid = editor.LevelController.CurrentLevel.LevelDefinition.Uuid;
            Level saved = Codec.ParseLevel(File.ReadAllText(Path.Combine(dataPath, "community levels", uuid, "level.txt")));
            Assert.Equal("Created", saved.LevelDefinition.Name);
            char[][] grid = saved.RailNetwork.Grid;
            Assert.Equal(10, grid.Length);
            for (int row = 0; row < grid.Length; row++)
            {
                for (int column = 0; column < 16; column++)
                {
                    // The text lists rows from the top; grid row 3 counts from the bottom.
                    bool onTrack = row == grid.Length - 1 - 3 && column >= 2 && column <= 7;
                    Assert.True(onTrack == (column < grid[row].Length && grid[row][column] != ' '), $"cell {column},{row}");
                }
            }

            InputAction close = Ctx.Deps.InputActions.UiControls.ClosePanel;
            for (int i = 0; i < 3 && !editor.EditorPauseController.IsShown(); i++)
            {
                close.StandInSetValue(1f);
                EngineLoop.Frame();
                close.StandInSetValue(0f);
                EngineLoop.Run(3);
            }
            Assert.True(editor.EditorPauseController.IsShown());
            editor.EditorPauseController.MainMenu();
            EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && SceneManager.sceneCount == 1, 600);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal("Created", Ctx.Deps.StorageController.GetLevelDefinition(Storage.Community, uuid)?.Name);
        }

        private static void Press(InputAction action, int column, int row)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(column * 96f, row * 96f, 0f));
            Ctx.Deps.InputActions.GameControls.CurrentInteractionPosition.StandInSetValue((Vector2)screen);
            action.StandInSetValue(1f);
            EngineLoop.Frame();
            action.StandInSetValue(0f);
            EngineLoop.Frame();
        }
    }
}
