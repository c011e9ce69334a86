using System;
using System.IO;
using System.Linq;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.Railroad;
using Game.Score;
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
    [Collection("Engine")]
    public class ScoreTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public ScoreTests()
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
        public void ATimetableLevelPlayedToItsEndShowsTheScoreAndKeepsItInTheLevelList()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
            UnityEngine.Object.FindObjectOfType<MainMenu>().SkipToMenu();
            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "two-stations");
            SceneController.Instance.StartNewGame(level, new DefaultSettings());
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);
            IControllers deps = Ctx.Deps;
            var game = UnityEngine.Object.FindObjectOfType<GameController>();

            foreach (Track track in deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values))
            {
                deps.GameControllers.BuyController.BuyNode(track, false);
            }
            game.AutoSave();
            EngineLoop.RunUntil(() => !game.Saving, 600);
            Assert.NotNull(deps.StorageController.LastSave(level, null));
            ((TimeController)deps.GameControllers.TimeController).Time25();
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            Game.Train.Train train = spawn.WaitingTrains.Single();
            spawn.SpawnManuallyAcceptedTrainInStation(train, 1);
            EngineLoop.Run(200);

            Semaphore[] signals = deps.NodeRepository.GetSemaphores().OrderBy(s => s.GridPoint.x).ToArray();
            float waiting = train.BoardTrain.transform.position.x;
            Click(deps, signals.First(s => s.GetBoardNode().transform.position.x > waiting).GetBoardNode().transform.position);
            // After its terminus at Beta the train waits at Beta's exit signal to leave the board.
            EngineLoop.RunUntil(() => train.FinishedSchedule && train.StopReasons.Contains(Game.Train.StopReason.Semaphore), 3000);
            Assert.Null(UnityEngine.Object.FindObjectOfType<VictoryScreen>());
            Click(deps, signals.Last().GetBoardNode().transform.position);
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<VictoryScreen>()?.IsShown() == true, 600);

            VictoryScreen victory = UnityEngine.Object.FindObjectOfType<VictoryScreen>();
            Assert.True(victory.IsShown());
            int score = deps.GameControllers.IncreasingScore.Score;
            Assert.Equal(level.InitialScore + 20, score);
            Assert.Equal(score.ToString(), victory.Precision.text);

            victory.MainMenuClicked();
            EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && SceneManager.sceneCount == 1, 600);
            EngineLoop.Run(60);
            LevelListItem row = UnityEngine.Object.FindObjectsOfType<LevelListItem>()
                .Single(r => r.Item?.Uuid == "two-stations" && r.LevelList.DisplayedCategory == LevelCategory.Timetable);
            Assert.True(row.ScoreHolder.activeSelf);
            Assert.Equal(score.Score(), row.Score.text);
            Assert.False(row.LastSaveToLoad);
            Assert.True(Ctx.Deps.StorageController.IsFinished("two-stations"));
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
