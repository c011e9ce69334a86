using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Board.Build;
using Game.Building;
using Game.Context;
using Game.Railroad;
using Game.Score;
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
    public class BuildTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public BuildTests()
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
        public void ATrackAndASignalAreBuiltWithClicksAndPaidFromTheWallet()
        {
            IControllers deps = StartEndlessTwoStations();
            GameGrid grid = deps.GameGrid;
            var wallet = (CryptoCurrencyWallet)deps.GameControllers.Wallet;
            UnityEngine.Object.FindObjectOfType<GameController>().BuildModeOn();

            IBuildingItem track = Select(deps, "track0");
            var tracksBefore = deps.NodeRepository.GetNodes().OfType<Track>().ToList();
            int money = wallet.MoneyAmount;
            Click(deps, 7, 0);
            Click(deps, 8, 1);
            Click(deps, 10, 1);

            Game.Board.BoardTrack boardTrack = grid.GetGridCell(9, 1).GetBoardTrack();
            Assert.NotNull(boardTrack);
            Track built = boardTrack.Track;
            Assert.DoesNotContain(built, tracksBefore);
            Assert.Contains(built, deps.NodeRepository.GetNodes());
            Assert.Equal(money - 3 * track.BuyPrice.Value, wallet.MoneyAmount);

            IBuildingItem signal = Select(deps, "manualSignal");
            money = wallet.MoneyAmount;
            Click(deps, 9, 1);

            Semaphore semaphore = Assert.Single(deps.NodeRepository.GetSemaphores(), s => s.GridPoint == new Vector2(9, 1));
            Assert.Equal(Semaphore.SemaphoreType.Manual, semaphore.Type);
            Assert.Equal(money - signal.BuyPrice.Value, wallet.MoneyAmount);
        }

        private static IControllers StartEndlessTwoStations()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
            // Shipped as a timetable level without inventory, where nothing can be paid for; played here as an endless one.
            string level = Resources.Load<TextAsset>("Levels/main/two-stations/level").text.Replace("\"ScoringModel\":0", "\"ScoringModel\":1");
            SceneController.Instance.StartNewGame(Utils.CompressUtils.Compress(level), new Game.Level.DefaultSettings());
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);
            return Ctx.Deps;
        }

        private static IBuildingItem Select(IControllers deps, string id)
        {
            IBuildingItem item = deps.BuildingItemRepository.GetItem(id);
            Task<IBuilder> builder = item.CreateBuilder(deps.GameGrid.transform);
            EngineLoop.RunUntil(() => builder.IsCompleted, 60);
            deps.GameGrid.SetBuilder(builder.Result, item);
            return item;
        }

        private static void Click(IControllers deps, int column, int row)
        {
            InputActions actions = deps.InputActions;
            actions.GameControls.CurrentInteractionPosition.StandInSetValue((Vector2)Camera.main.WorldToScreenPoint(new Vector3(column * 96, row * 96, 0)));
            actions.GameControls.PrimaryAction.StandInSetValue(1f);
            EngineLoop.Frame();
            actions.GameControls.PrimaryAction.StandInSetValue(0f);
            EngineLoop.Frame();
        }
    }
}
