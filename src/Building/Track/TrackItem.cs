/*
 * Buildable track item, with one instance per speed tier, priced per instance and kept in the
 * inventory. It counts as researched when the researched TrackSpeed value reaches the speed that
 * its tier index maps to in Connection.Speeds.
 */
namespace Game.Building.Track
{
    public class TrackItem : OldStyleBuildingItem 
    {
        public override string Id { get; }
        protected override string LsKey => "buttons_build_track_title";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\uF068";
        public override string ImageIcon => null;
        public override int? BuyPrice { get; }
        /// <summary>
        /// For example, if Speeds[TrackSpeedIdx] were 120, a researched TrackSpeed value of 120 or
        /// more unlocks this tier and 100 does not.
        /// </summary>
        public override bool IsResearched => Game.Context.Ctx.Deps.ResearchController.ResearchedValue(Game.ResearchController.Research.TrackSpeed) >= ResearchValue;
        public override Game.ResearchController.Research? UnlockedBy => Game.ResearchController.Research.TrackSpeed;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        
        protected override Game.Board.Build.GameGrid.TypeToBuild TypeToBuild => Game.Board.Build.GameGrid.TypeToBuild.Track;

        public override int TrackSpeedIdx { get; }
        public int ResearchValue => Game.Railroad.Connection.Speeds[TrackSpeedIdx];

        public TrackItem(string id, int trackSpeedIdx, int buyPrice)
        {
            Id = id;
            BuyPrice = buyPrice;
            TrackSpeedIdx = trackSpeedIdx;
        }
    }
}
