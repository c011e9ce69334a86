using System;
using System.IO;
using System.Linq;
using FMODUnity;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.LevelEditor;
using Game.Railroad;
using Game.Time;
using Host;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Utils;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    /// <summary>
    /// A test on a fresh engine with its own data folder, and the steps that tests share to play the game.
    /// </summary>
    [Collection("Engine")]
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            EngineLoop.Reset();
            InputSystem.StandInReset();
            SteamClient.StandInReset();
            MainControllerHolder.Reset();
            Application.persistentDataPath = DataPath;
            PlayerPrefs.FilePath = PrefsPath;
            GameScenes.Register();
        }

        protected string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected string PrefsPath => Path.Combine(DataPath, "playerprefs.json");

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            InputSystem.StandInReset();
            SteamClient.StandInReset();
            RuntimeManager.StandInEventLength = TimeSpan.Zero;
            PlayerPrefs.FilePath = PrefsPath;
            Directory.Delete(DataPath, true);
        }

        protected static void Boot()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
        }

        protected static LevelDefinition Play(Storage storage, string uuid)
        {
            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(storage, uuid);
            SceneController.Instance.StartNewGame(level, new DefaultSettings());
            WaitForGame();
            return level;
        }

        protected static void PlayText(string level)
        {
            SceneController.Instance.StartNewGame(CompressUtils.Compress(level), new DefaultSettings());
            WaitForGame();
        }

        protected static string MainLevelText(string uuid) => Resources.Load<TextAsset>($"Levels/main/{uuid}/level").text;

        protected static void WaitForGame() =>
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);

        protected static void WaitForMenu() =>
            EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && SceneManager.sceneCount == 1, 600);

        protected static EditorController OpenEditor()
        {
            UnityEngine.Object.FindObjectOfType<MainMenu>().EditorClicked();
            EditorController editor = null;
            EngineLoop.RunUntil(() => (editor = UnityEngine.Object.FindObjectOfType<EditorController>()) != null && editor.Loaded && SceneManager.sceneCount == 1, 600);
            // The panel refreshes its fields a frame after it is shown, before the player types in them.
            EngineLoop.Run(10);
            return editor;
        }

        protected static void CreateLevel(EditorController editor, string name)
        {
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            settings.NameField.text = name;
            settings.HeightField.text = "10";
            settings.WidthField.text = "16";
            settings.CreateButtonClicked();
            EngineLoop.RunUntil(() => editor.LevelController.CurrentLevel?.LevelDefinition.Name == name, 300);
        }

        protected static void BuyStationTracks()
        {
            IControllers deps = Ctx.Deps;
            foreach (Track track in deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values))
            {
                deps.GameControllers.BuyController.BuyNode(track, false);
            }
        }

        // At speed 25 until a train waits, which then enters at platform 1 and runs for the given frames.
        protected static Game.Train.Train AcceptTrain(int frames)
        {
            ((TimeController)Ctx.Deps.GameControllers.TimeController).Time25();
            var spawn = (TrainSpawnController)Ctx.Deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            Game.Train.Train train = spawn.WaitingTrains.Single();
            spawn.SpawnManuallyAcceptedTrainInStation(train, 1);
            EngineLoop.Run(frames);
            return train;
        }

        protected static Vector3 Cell(int column, int row) => new Vector3(column * 96f, row * 96f, 0f);

        protected static void Click(Vector3 world, int frames = 0) => Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, world, frames);

        protected static void Press(InputAction action, Vector3 world, int frames = 0)
        {
            Point(world);
            Perform(action, 1f);
            EngineLoop.Run(frames);
        }

        // The pointer over a world point: its screen point, where the game reads the interaction.
        protected static Vector2 Point(Vector3 world)
        {
            Vector2 screen = Camera.main.WorldToScreenPoint(world);
            Ctx.Deps.InputActions.GameControls.CurrentInteractionPosition.StandInSetValue(screen);
            return screen;
        }

        // An action held for a frame with the given value, then released.
        protected static void Perform(InputAction action, object value)
        {
            action.StandInSetValue(value);
            EngineLoop.Frame();
            action.StandInSetValue(Activator.CreateInstance(value.GetType()));
        }

        // A pointer click on a UI element, which must be the one that takes it.
        protected static void Press(Component element, int frames = 2)
        {
            Assert.Equal(element.gameObject, UnityEngine.EventSystems.EventSystem.PointerClick(element.transform.position));
            EngineLoop.Run(frames);
        }

        // The element of its own that a handler was given in its owner.
        protected static Component Element(Component owner, string handler) => owner.transform.Find(handler);

        protected static void Press(UnityEngine.InputSystem.Controls.KeyControl key)
        {
            key.StandInSetValue(1f);
            key.StandInSetValue(0f);
        }

        protected static void Escape()
        {
            Perform(Ctx.Deps.InputActions.UiControls.ClosePanel, 1f);
            EngineLoop.Run(3);
        }
    }
}
