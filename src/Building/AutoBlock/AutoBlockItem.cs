/*
 * Describes the auto-block entry as an old-style building item mapped to the AutoBlock grid build
 * type. It is always researched and has no price, unlocking research or image icon. It reports
 * itself unavailable in game and not an inventory item.
 */
using Game.Board.Build;

namespace Game.Building.AutoBlock {
    public class AutoBlockItem : OldStyleBuildingItem {
        public override string Id => "autoBlock";
        protected override string LsKey => "buttons_build_autoblock_title";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\uF101";
        public override string ImageIcon => null;
        public override int? BuyPrice => null;
        public override bool IsResearched => true;
        public override ResearchController.Research? UnlockedBy => null;
        /// <summary>
        /// Together with IsInventoryItem below, this sets the item apart from buildable entries
        /// such as the coach yard.
        /// </summary>
        public override bool IsAvailableInGame => false;
        public override bool IsInventoryItem => false;

        protected override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.AutoBlock;

        public AutoBlockItem() {
        }
    }
}
