using System.Linq;
using Game;
using Game.Context;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Hud.Menu;
using Game.Time;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ContractsPanelTests : GameTest
    {
        [Fact]
        public void AnOfferIsAcceptedFromItsRowRejectedWithItsConfirmationAndTheAutoManagerSetsWhatIsAccepted()
        {
            Boot();
            // An endless Economy level whose platforms end at the borders, so that the stations draw contracts.
            PlayText(MainLevelText("two-stations")
                .Replace("\"ContractsEnabled\":false", "\"ContractsEnabled\":true")
                .Replace("\"Endless\":false", "\"Endless\":true")
                .Replace("\"ScoringModel\":0", "\"ScoringModel\":1")
                .Replace("~⡄⃖_A1_⡄⃗⡄⡄⃖_B1_⡄⃗~", "~⡄_A1_⡄⃗⡄⡄⃖_B1_⡄~")
                .Replace("A = Alpha", "A = Alpha | 0 0 | 0 1 0 0")
                .Replace("B = Beta", "B = Beta | 0 0 | 0 1 0 0"));
            BuyStationTracks();
            IControllers deps = Ctx.Deps;
            var buttons = (GameButtons)deps.GameButtons;
            var contracts = (ContractController)deps.GameControllers.ContractController;
            ((TimeController)deps.GameControllers.TimeController).Time25();
            EngineLoop.RunUntil(() => contracts.OfferedContracts.Any(), 60000);
            Contract offered = contracts.OfferedContracts.First();

            PointerClick(buttons.ContractsButton);
            NewContractItem offer = null;
            EngineLoop.RunUntil(() => (offer = Object.FindObjectsOfType<NewContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            PointerClick(offer.AcceptButton);
            Assert.Contains(offered, contracts.ActiveContracts);

            PointerClick(buttons.ContractsButton);
            PointerClick(Element(buttons.ContractsPanel, nameof(NewContractsPanel.ActiveContractsClicked)));            ActiveContractItem row = null;
            EngineLoop.RunUntil(() => (row = Object.FindObjectsOfType<ActiveContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            PointerClick(row.RejectButton);
            Assert.True(row.Reject.activeSelf);
            PointerClick(Element(row, nameof(ActiveContractItem.RejectConfirmClicked)));
            Assert.DoesNotContain(offered, contracts.ActiveContracts);

            PointerClick(buttons.ContractsButton);
            PointerClick(Element(buttons.ContractsPanel, nameof(NewContractsPanel.AutoContractsManagerClicked)));            bool commuter = contracts.RecurrentCommuterEnabled;
            PointerClick(buttons.AutoContractsManagerPanel.toggleRecurrentCommuter);
            Assert.Equal(!commuter, contracts.RecurrentCommuterEnabled);
        }
    }
}
