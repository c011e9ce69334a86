/*
 * A wallet with no limits. Every cost, refund, upgrade price and downgrade reward is 0, and every
 * affordability or purchase check returns true. Every build, bulldoze or connection change reports
 * a zero balance change. No method reads or changes any balance, so it can stand in for a normal
 * Wallet without callers needing to branch.
 */
using Game.Building;
using Game.Railroad;

namespace Game.Score {
    public class UnlimitedWallet : Wallet {
        public override int AmountToPay(IBuilder builder) {
            return 0;
        }

        /// <summary>
        /// Refunds are 0 as well, so bulldozing never adds money back.
        /// </summary>
        public override int AmountToRefund(IBulldozer bulldozer) {
            return 0;
        }

        public override bool CanBuild(IBuilder builder) {
            return true;
        }

        public override bool CanBuild(IBuildingItem buildingItem) {
            return true;
        }

        /// <summary>
        /// The count is ignored: any quantity can be built.
        /// </summary>
        public override bool CanBuild(IBuildingItem buildingItem, int count) {
            return true;
        }

        public override BalanceChange Build(IBuilder builder) {
            return new BalanceChange(0);
        }

        public override BalanceChange Build(IBuildingItem buildingItem) {
            return new BalanceChange(0);
        }

        public override BalanceChange Build(IBuildingItem buildingItem, int count) {
            return new BalanceChange(0);
        }

        public override BalanceChange Bulldoze(IBulldozer bulldozer) {
            return new BalanceChange(0);
        }

        public override BalanceChange Bulldoze(IBuildingItem buildingItem) {
            return new BalanceChange(0);
        }

        public override BalanceChange Bulldoze(IBuildingItem buildingItem, int count) {
            return new BalanceChange(0);
        }

        public override bool CanUpgradeSemaphore(IBuildingItem oldType, IBuildingItem newType) {
            return true;
        }

        public override int UpgradeSemaphore(IBuildingItem oldType, IBuildingItem newType) {
            return 0;
        }

        /// <summary>
        /// Auto-block and station purchases always succeed without charging anything.
        /// </summary>
        public override bool BuyAutoBlock(AutoBlock autoBlock) {
            return true;
        }

        public override bool BuyStation(int boughtStationCount) {
            return true;
        }

        public override int ConnectionUpgradeCost(Connection connection) {
            return 0;
        }

        public override bool CanUpgradeConnection(Connection connection) {
            return true;
        }

        public override BalanceChange ConnectionUpgrade(Connection connection) {
            return new BalanceChange(0);
        }

        /// <summary>
        /// The optional target speed index is ignored; the reward is 0 for any downgrade.
        /// </summary>
        public override int ConnectionDowngradeReward(Connection connection, int? toSpeedIdx = null) {
            return 0;
        }

        public override BalanceChange ConnectionDowngrade(Connection connection) {
            return new BalanceChange(0);
        }

        /// <summary>
        /// Does nothing, since this wallet holds no state to switch off.
        /// </summary>
        public override void Disable() {
        }
    }
}
