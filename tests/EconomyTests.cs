using System.Linq;
using System.Threading;
using Game;
using Game.Context;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Hud.Menu;
using Game.Time;
using UnityEngine;
using Xunit;
using Research = Game.ResearchController.Research;

namespace Tests
{
    public class EconomyTests : GameTest
    {
        [Fact]
        public void AnOfferedContractIsAcceptedAndItsTrialTrainComes()
        {
            IControllers deps = StartEconomyTwoStations();
            var contracts = (ContractController)deps.GameControllers.ContractController;
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            ((TimeController)deps.GameControllers.TimeController).Time25();
            EngineLoop.RunUntil(() => contracts.OfferedContracts.Any(), 60000);
            Contract offered = contracts.OfferedContracts.First();

            PointerClick(Element((GameButtons)deps.GameButtons, nameof(GameButtons.ShowContracts)));
            NewContractItem row = null;
            EngineLoop.RunUntil(() => (row = UnityEngine.Object.FindObjectsOfType<NewContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            Assert.True(row.AcceptButton.interactable);
            PointerClick(row.AcceptButton);
            Assert.Equal(ContractStatus.TRIAL, offered.Status);

            EngineLoop.RunUntil(() => spawn.WaitingTrains.Any(t => t.Contract == offered), 2000);
            Game.Train.Train train = spawn.WaitingTrains.First(t => t.Contract == offered);
            SelectWaitingTrain(train);
            Click(PlatformMiddle(train.FirstScheduled.Station.Tracks[train.FirstScheduled.PlatformNumber ?? 1]), 10);
            Assert.True(train.OnBoard);
        }

        [Fact]
        public void ResearchPointsSpentOnOfferedContractsLetMoreContractsBeOffered()
        {
            IControllers deps = StartEconomyTwoStations();
            var contracts = (ContractController)deps.GameControllers.ContractController;
            var time = (TimeController)deps.GameControllers.TimeController;
            IResearchController research = deps.ResearchController;
            time.Time25();
            EngineLoop.RunUntil(() => contracts.LimitReached, 60000);
            time.TimeZero();
            // Offers are generated off the main thread: those under way may overshoot the limit and are turned down with their Reject button.
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(10);
                EngineLoop.Frame();
            }
            PointerClick(((GameButtons)deps.GameButtons).ContractsButton);
            foreach (Contract extra in contracts.OfferedContracts.Skip(3).ToList())
            {
                PointerClick(UnityEngine.Object.FindObjectsOfType<NewContractItem>().Single(r => r.Item == extra).RejectButton);
            }
            time.Time25();
            EngineLoop.Run(2000);
            Assert.Equal(3, contracts.OfferedContracts.Count());

            ResearchController.ResearchItem item = research.GetResearchItem(Research.OfferedContracts);
            Assert.False(research.CanResearch(Research.OfferedContracts));
            // A contract train run on time pays its points this way.
            deps.GameControllers.Wallet.AddResearchPointsPrimary(item.PrimaryPointsNeeded);
            Assert.True(research.CanResearch(Research.OfferedContracts));
            // What the research detail's Upgrade button does (ResearchDetail.ResearchClicked).
            deps.GameControllers.Wallet.AddResearchPointsPrimary(-item.PrimaryPointsNeeded);
            research.CompleteResearch(Research.OfferedContracts);

            EngineLoop.RunUntil(() => contracts.OfferedContracts.Count() > 3, 30000);
            Assert.True(contracts.OfferedContracts.Count() > 3);
        }

        private static IControllers StartEconomyTwoStations()
        {
            Boot();
            // An endless Economy level with contracts; the stations draw IC contracts.
            PlayText(MainLevelText("two-stations")
                .Replace("\"ContractsEnabled\":false", "\"ContractsEnabled\":true")
                .Replace("\"Endless\":false", "\"Endless\":true")
                .Replace("\"ScoringModel\":0", "\"ScoringModel\":1")
                .Replace("A = Alpha", "A = Alpha | 0 0 | 0 1 0 0")
                .Replace("B = Beta", "B = Beta | 0 0 | 0 1 0 0"));
            BuyStationTracks();
            return Ctx.Deps;
        }
    }
}
