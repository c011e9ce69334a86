/*
 * Tool item for changing the speed of existing track rather than laying new track. It has no buy
 * price, names no unlocking research and is not kept in inventory. It becomes available as soon as
 * the researched TrackSpeed value is above zero.
 */
namespace Game.Building.Track
{
    public class TrackSpeedChangeItem : OldStyleBuildingItem
    {
        public override string Id => "trackSpeedChange";
        protected override string LsKey => "buttons_build_changespeed_title";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\uF883";
        public override string ImageIcon => null;
        public override int? BuyPrice => null;
        public override bool IsResearched => Game.Context.Ctx.Deps.ResearchController.ResearchedValue(Game.ResearchController.Research.TrackSpeed) > 0;
        public override Game.ResearchController.Research? UnlockedBy => null;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => false;
        
        protected override Game.Board.Build.GameGrid.TypeToBuild TypeToBuild => Game.Board.Build.GameGrid.TypeToBuild.TrackSpeedChange;
    }
}
