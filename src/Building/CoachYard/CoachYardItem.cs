/*
 * Describes the coach yard as an old-style building item whose research state depends on a single
 * research entry. It costs 30000, is available in game, can be held in the inventory, and is
 * mapped to the CoachYard grid build type.
 */
using Game.Board.Build;

namespace Game.Building.CoachYard {
    public class CoachYardItem : OldStyleSingleResearchBuildingItem {
        public override string Id => "coachYard";
        protected override string LsKey => "buttons_build_coachyard_title";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\uF494";
        public override string ImageIcon => null;
        public override int? BuyPrice => 30000;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;

        protected override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.CoachYard;

        /// <summary>
        /// Hands the base class the research entry that governs this item.
        /// </summary>
        public CoachYardItem() : base(ResearchController.Research.CoachYard) {
        }
    }
}
