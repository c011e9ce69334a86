using System;
using System.IO;
using System.Linq;
using Game;
using Game.Board;
using Game.Context;
using Game.Level;
using Game.Railroad;
using Path = System.IO.Path;
using Game.Time;
using Host;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class GameRunTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameRunTests()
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
        public void WithoutSteamTheGameQuitsAtStart()
        {
            var errors = new System.Collections.Generic.List<string>();
            Debug.Logged += (message, type) => errors.Add(message);
            GameScenes.Start();
            EngineLoop.Run(30);

            Assert.True(EngineLoop.QuitRequested);
            Assert.Contains(errors, e => e.Contains("Failed init of Steam Client"));
        }

        [Fact]
        public void ALevelIsPlayedFromTheMenuAndTheMenuComesBack()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "two-stations");
            SceneController.Instance.StartNewGame(level, new DefaultSettings());
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<Game.GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);
            IControllers deps = Ctx.Deps;
            Assert.Equal(new[] { "Alpha", "Beta" }, deps.StationRepository.GetStations().Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(4, deps.NodeRepository.GetSemaphores().Count());

            foreach (Track track in deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values))
            {
                deps.GameControllers.BuyController.BuyNode(track, false);
            }
            ((TimeController)deps.GameControllers.TimeController).Time25();
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            Game.Train.Train train = spawn.WaitingTrains.Single();
            spawn.SpawnManuallyAcceptedTrainInStation(train, 1);
            EngineLoop.Run(200);
            float waiting = train.BoardTrain.transform.position.x;

            var exit = deps.NodeRepository.GetSemaphores().Where(s => s.GetBoardNode().transform.position.x > waiting).OrderBy(s => s.GridPoint.x).First();
            Click(deps, exit.GetBoardNode().transform.position);
            Assert.Equal(Node.State.Allocated, exit.AllocationState);
            EngineLoop.RunUntil(() => train.BoardTrain.transform.position.x > waiting + 300f, 600);
            Assert.True(train.BoardTrain.transform.position.x > waiting + 300f);

            UnityEngine.Object.FindObjectOfType<Game.GameController>().MainMenu();
            EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && SceneManager.sceneCount == 1, 600);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.False(EngineLoop.QuitRequested);
        }

        private static void Click(IControllers deps, Vector3 world)
        {
            InputActions actions = deps.InputActions;
            actions.GameControls.CurrentInteractionPosition.StandInSetValue((Vector2)Camera.main.WorldToScreenPoint(world));
            actions.GameControls.PrimaryAction.StandInSetValue(1f);
            EngineLoop.Frame();
            actions.GameControls.PrimaryAction.StandInSetValue(0f);
        }
    }
}
