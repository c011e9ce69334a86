using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Game;
using Game.Context;
using Game.Level;
using Game.Railroad;
using Game.Time;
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
    public class SaveLoadTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public SaveLoadTests()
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
        public void AGameSavedFromThePauseMenuLoadsBackWithTheTrainUnderWay()
        {
            LevelDefinition level = PlayUntilTrainUnderWay();
            IControllers deps = Ctx.Deps;
            var game = UnityEngine.Object.FindObjectOfType<GameController>();

            var pause = UnityEngine.Object.FindObjectOfType<PauseController>(true);
            pause.ShowPauseMenu();
            pause.Save();
            EngineLoop.Frame();
            TimeSpan time = deps.GameControllers.TimeController.CurrentTime;
            Game.Train.Train train = deps.TrainRepository.Trains.Single();
            Vector3 position = train.BoardTrain.transform.position;
            pause.SaveList.NewSave("probe");
            // The file is written on a background thread, so frames run until it is done.
            var watch = Stopwatch.StartNew();
            while (game.Saving && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                EngineLoop.Frame();
                Thread.Sleep(5);
            }
            Assert.False(game.Saving);

            StorageController.SaveFile last = deps.StorageController.LastSave(level, null);
            Assert.Equal("probe", last.SaveName);
            Assert.Equal("two-stations", last.LevelUuid);
            Assert.Equal(new TimeSpan(time.Hours, time.Minutes, time.Seconds), last.InGameTime);
            GameController.SavedGame saved = deps.StorageController.Load(deps.StorageController.GetSaveFile(last.FileName));
            Assert.Equal("two-stations", saved.ExtractLevelDefinition().Uuid);
            Assert.Equal(time, saved.ExtractInGameTime());

            SceneController.Instance.LoadSavedGame(last);
            EngineLoop.Run(2);
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);
            deps = Ctx.Deps;
            Game.Train.Train loaded = deps.TrainRepository.Trains.Single();
            Assert.Equal(train.Uuid, loaded.Uuid);
            Assert.True(Vector3.Distance(position, loaded.BoardTrain.transform.position) < 5f);
            Assert.True(deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values).All(t => t.Active));
            Assert.Equal(time, deps.GameControllers.TimeController.CurrentTime);
        }

        private static LevelDefinition PlayUntilTrainUnderWay()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "two-stations");
            SceneController.Instance.StartNewGame(level, new DefaultSettings());
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);
            IControllers deps = Ctx.Deps;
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
            InputActions actions = deps.InputActions;
            actions.GameControls.CurrentInteractionPosition.StandInSetValue((Vector2)Camera.main.WorldToScreenPoint(exit.GetBoardNode().transform.position));
            actions.GameControls.PrimaryAction.StandInSetValue(1f);
            EngineLoop.Frame();
            actions.GameControls.PrimaryAction.StandInSetValue(0f);
            EngineLoop.RunUntil(() => train.BoardTrain.transform.position.x > waiting + 100f, 600);
            Assert.True(train.BoardTrain.transform.position.x > waiting + 100f);
            return level;
        }
    }
}
