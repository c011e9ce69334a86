/*
 * Checks through the game's build mode that placing a track with clicks and then putting a manual
 * signal on it adds both to the node repository and takes their buy prices from the wallet. The
 * level comes from a stock level text edited to use the other scoring model, and Select waits for
 * an item's builder, which is created asynchronously, before handing it to the grid.
 */
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Board.Build;
using Game.Building;
using Game.Context;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BuildTests : GameTest
    {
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
            Click(Cell(7, 0), 1);
            Click(Cell(8, 1), 1);
            Click(Cell(10, 1), 1);

            Game.Board.BoardTrack boardTrack = grid.GetGridCell(9, 1).GetBoardTrack();
            Assert.NotNull(boardTrack);
            Track built = boardTrack.Track;
            Assert.DoesNotContain(built, tracksBefore);
            Assert.Contains(built, deps.NodeRepository.GetNodes());
            // The assertion expects the three clicks to charge exactly three track pieces; with a
            // buy price of 10, for example, 30 leaves the wallet.
            Assert.Equal(money - 3 * track.BuyPrice.Value, wallet.MoneyAmount);

            IBuildingItem signal = Select(deps, "manualSignal");
            money = wallet.MoneyAmount;
            Click(Cell(9, 1), 1);

            // Assert.Single fails if the click placed no semaphore at (9, 1), or more than one.
            Semaphore semaphore = Assert.Single(deps.NodeRepository.GetSemaphores(), s => s.GridPoint == new Vector2(9, 1));
            Assert.Equal(Semaphore.SemaphoreType.Manual, semaphore.Type);
            Assert.Equal(money - signal.BuyPrice.Value, wallet.MoneyAmount);
        }

        private static IControllers StartEndlessTwoStations()
        {
            Boot();
            // Shipped as a timetable level without inventory, where nothing can be paid for; played here as an endless one.
            PlayText(MainLevelText("two-stations").Replace("\"ScoringModel\":0", "\"ScoringModel\":1"));
            return Ctx.Deps;
        }

        private static IBuildingItem Select(IControllers deps, string id)
        {
            IBuildingItem item = deps.BuildingItemRepository.GetItem(id);
            Task<IBuilder> builder = item.CreateBuilder(deps.GameGrid.transform);
            // builder.Result would block on an unfinished task, so the engine loop is stepped
            // until the creation task has completed.
            EngineLoop.RunUntil(() => builder.IsCompleted, 60);
            deps.GameGrid.SetBuilder(builder.Result, item);
            return item;
        }
    }
}
