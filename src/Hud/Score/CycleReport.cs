/*
 * Every frame, reads the wallet's cycle balance history and compares the two newest cycles side by
 * side. It fills the header cells with cycle numbers and hands each CycleReportLine the newer
 * value, the older value and a flag. The flag is set when only one cycle exists. In that case the
 * older-cycle and change header cells are hidden, because there is nothing to compare against.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud.Detail.NodePanel;
using UnityEngine;

namespace Game.Hud.Score {
    public class CycleReport : MonoBehaviour {
        [Header("Table Header")] public TMPro.TextMeshProUGUI PreviousCycle;
        public TMPro.TextMeshProUGUI PrePreviousCycle;
        public TMPro.TextMeshProUGUI Change;

        [Header("Table Lines")] public CycleReportLine OperationalTurnover;
        public CycleReportLine Rewards;
        public CycleReportLine Penalties;
        public CycleReportLine ConstructionTurnover;
        public CycleReportLine Building;
        public CycleReportLine Bulldozing;
        public CycleReportLine Total;

        /// <summary>
        /// Shared all-zero balance used in place of any cycle the history does not yet hold, so
        /// every line still gets two numbers to show.
        /// </summary>
        private static readonly Game.Score.CycleBalance zeroCycleBalance = new Game.Score.CycleBalance(0, 0, 0, 0, 0);

        /// <summary>
        /// Rebuilt every frame from the history, so the table follows the wallet with no event
        /// subscription.
        /// </summary>
        void Update() {
            IList<Game.Score.CycleBalance> cycleBalanceList = Context.Ctx.Deps.GameControllers.Wallet.CycleBalancesHistory;

            Game.Score.CycleBalance prePreviousCycleBalance;
            Game.Score.CycleBalance previousCycleBalance;

            var previousIsInitial = false;

            // With 3 entries, previous is index 2 and pre-previous is index 1. With 1 entry, only
            // the newer column has a real cycle, so it is flagged as initial. With 0 entries, both
            // columns use the zero balance and the flag stays false.
            switch (cycleBalanceList.Count) {
                case 0:
                    previousCycleBalance = prePreviousCycleBalance = zeroCycleBalance;
                    break;
                case 1:
                    previousCycleBalance = cycleBalanceList.Last();
                    prePreviousCycleBalance = zeroCycleBalance;
                    previousIsInitial = true;
                    break;
                default:
                    previousCycleBalance = cycleBalanceList.Last();
                    prePreviousCycleBalance = cycleBalanceList[cycleBalanceList.Count - 2];
                    break;
            }

            // These two cells are hidden only when exactly one cycle exists. With an empty history
            // they stay visible and show the zero balance.
            PrePreviousCycle.gameObject.SetActive(!previousIsInitial);
            Change.gameObject.SetActive(!previousIsInitial);
            
            PreviousCycle.text = $"#{previousCycleBalance.Cycle}";
            PrePreviousCycle.text = $"#{prePreviousCycleBalance.Cycle}";

            // Every line receives the same initial flag as the header, so rows and header agree on
            // whether a comparison exists.
            OperationalTurnover.UpdateValues(previousCycleBalance.OperationalTurnover,
                prePreviousCycleBalance.OperationalTurnover, previousIsInitial);
            Rewards.UpdateValues(previousCycleBalance.Rewards, prePreviousCycleBalance.Rewards, previousIsInitial);
            Penalties.UpdateValues(previousCycleBalance.Penalties, prePreviousCycleBalance.Penalties, previousIsInitial);
            ConstructionTurnover.UpdateValues(previousCycleBalance.ConstructionTurnover,
                prePreviousCycleBalance.ConstructionTurnover, previousIsInitial);
            Building.UpdateValues(previousCycleBalance.Building, prePreviousCycleBalance.Building, previousIsInitial);
            Bulldozing.UpdateValues(previousCycleBalance.Bulldozing, prePreviousCycleBalance.Bulldozing,
                previousIsInitial);
            Total.UpdateValues(previousCycleBalance.Total, prePreviousCycleBalance.Total, previousIsInitial);
        }
    }
}
