/*
 * Building items gated by exactly one research entry, which is fixed at construction.
 * IsResearched, checked live against the research controller, and UnlockedBy both come from that
 * entry, and all other members stay abstract for concrete items. The non-generic subclass fixes
 * the builder type to IBuilder.
 */
namespace Game.Building
{
    public abstract class SingleResearchBuildingItem<TBuilder> : AddressableLoadingBuildingItem<TBuilder>
        where TBuilder : IBuilder
    {
        public abstract override string Id { get; }
        public override bool IsResearched => Game.Context.Ctx.Deps.ResearchController.HasResearched(research);
        public abstract override BuildingCategory Category { get; }
        public override ResearchController.Research? UnlockedBy => research;
        public abstract override int? BuyPrice { get; }
        public abstract override bool IsAvailableInGame { get; }
        public abstract override bool IsInventoryItem { get; }
        protected abstract override string PrefabAddress { get; }

        private readonly ResearchController.Research research;

        protected SingleResearchBuildingItem(ResearchController.Research research)
        {
            this.research = research;
        }
    }

    public abstract class SingleResearchBuildingItem : SingleResearchBuildingItem<IBuilder>
    {
        protected SingleResearchBuildingItem(ResearchController.Research research) : base(research)
        {
        }
    }
}
