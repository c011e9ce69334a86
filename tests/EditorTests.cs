using System.IO;
using System.Linq;
using Game.Context;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Railroad;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    public class EditorTests : GameTest
    {
        [Fact]
        public void ALevelCreatedInTheEditorWithATrackIsSavedAndLoadsBack()
        {
            Boot();
            EditorController editor = OpenEditor();
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            Assert.True(settings.IsShown());
            Assert.Null(editor.LevelController.CurrentLevel);

            CreateLevel(editor, "Created");
            Assert.Equal(10, editor.GameGrid.RowsCount());
            Assert.Equal(16, editor.GameGrid.ColumnsCount());

            // The build button's handler: build mode with the first track item selected.
            editor.EditorGameButtons.BuildClicked();
            EngineLoop.Frame();
            Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, Cell(2, 3), 1);
            Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, Cell(7, 3), 1);
            // A right click ends the track at its last cell.
            Press(Ctx.Deps.InputActions.GameControls.SecondaryAction, Cell(7, 3), 1);
            Track track = Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().Single();
            Assert.Equal(new[] { new Vector2(2, 3), new Vector2(7, 3) }, track.EndPoints.Select(p => p.GridPoint).OrderBy(p => p.x));

            editor.EditorGameButtons.SettingsClicked();
            Assert.True(settings.IsShown());
            settings.SaveClicked();
            EngineLoop.Frame();
            EngineLoop.RunUntil(() => !editor.savingInProgress && settings.SaveButton.interactable, 600);
            Assert.False(editor.savingInProgress);
            string uuid = editor.LevelController.CurrentLevel.LevelDefinition.Uuid;
            Level saved = Codec.ParseLevel(File.ReadAllText(Path.Combine(DataPath, "community levels", uuid, "level.txt")));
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

            for (int i = 0; i < 3 && !editor.EditorPauseController.IsShown(); i++)
            {
                Escape();
            }
            Assert.True(editor.EditorPauseController.IsShown());
            PointerClick(Element(editor.EditorPauseController, nameof(editor.EditorPauseController.MainMenu)));
            WaitForMenu();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal("Created", Ctx.Deps.StorageController.GetLevelDefinition(Storage.Community, uuid)?.Name);
        }
    }
}
