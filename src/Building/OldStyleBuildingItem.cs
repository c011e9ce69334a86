/*
 * Building items whose builder is an OldStyleBuilder built directly, without loading assets. It
 * carries the item's TypeToBuild and TrackSpeedIdx, which is 0 unless overridden. The
 * single-research variant ties IsResearched and UnlockedBy to one research fixed at construction,
 * and leaves Id, Category, BuyPrice and IsAvailableInGame abstract.
 */
using System.Threading.Tasks;
using Game.Board.Build;
using Game.Context;
using UnityEngine;
using Utils;

namespace Game.Building {
    public abstract class OldStyleBuildingItem : IBuildingItem {
        public abstract string Id { get; }
        protected abstract string LsKey { get; }
        public abstract BuildingCategory Category { get; }
        public abstract string FontIcon { get; }
        public abstract string ImageIcon { get; }
        public abstract int? BuyPrice { get; }
        public abstract bool IsResearched { get; }
        public abstract ResearchController.Research? UnlockedBy { get; }
        public abstract bool IsAvailableInGame { get; }
        public abstract bool IsInventoryItem { get; }
        protected abstract GameGrid.TypeToBuild TypeToBuild { get; }

        public CachedLocalizedString Name =>
            new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.UiTableReference, this.LsKey);

        public async Task<IBuilder> CreateBuilder(Transform parent) {
            // Returns a new builder on each call; parent is not used.
            return new OldStyleBuilder(this, this.TypeToBuild, this.TrackSpeedIdx);
        }

        public virtual void OnRegistration() { }
        public virtual int TrackSpeedIdx => 0;
    }

    public abstract class OldStyleSingleResearchBuildingItem : OldStyleBuildingItem {
        private readonly ResearchController.Research research;
        public abstract override string Id { get; }
        public abstract override BuildingCategory Category { get; }
        /// <summary>
        /// Queries the research controller on each read, so the result follows research progress.
        /// </summary>
        public override bool IsResearched => Ctx.Deps.ResearchController.HasResearched(this.research);
        public override ResearchController.Research? UnlockedBy => this.research;
        public abstract override int? BuyPrice { get; }
        public abstract override bool IsAvailableInGame { get; }

        protected OldStyleSingleResearchBuildingItem(ResearchController.Research research) {
            this.research = research;
        }
    }
}
