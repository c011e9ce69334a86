/*
 * Catalogue entry for the automatic signal in the Signals category. It costs 10000, is kept in the
 * inventory, shares the semaphore prefab with the manual signal and uses a font icon.
 */
using static Game.ResearchController;

namespace Game.Building.Signal
{
    public class AutoSignalItem : SingleResearchBuildingItem<AutoSignalBuilder>
    {
        public override string Id => "autoSignal";
        protected override string LsKey => "buttons_build_signal_auto_title";
        public override BuildingCategory Category => BuildingCategory.Signals;
        public override string FontIcon => "\uf0da";
        public override string ImageIcon => null;
        public override int? BuyPrice => 10000;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string PrefabAddress => "Assets/Prefabs/Semaphore Prefab.prefab";

        /// <summary>
        /// Unlocked by the AutomaticRouting research rather than a signal-specific one.
        /// </summary>
        public AutoSignalItem() : base(Research.AutomaticRouting)
        {
        }
    }
}
