/*
 * Catalogue entry for the manual signal. Unlike the other items, it is researched from the start
 * with no unlocking research, costs 2000, uses a font icon and loads the shared semaphore prefab
 * by address.
 */
using static Game.ResearchController;

namespace Game.Building.Signal
{
    public class ManualSignalItem : AddressableLoadingBuildingItem<ManualSignalBuilder>
    {
        public override string Id => "manualSignal";
        protected override string LsKey => "buttons_build_signal_manual_title";
        public override BuildingCategory Category => BuildingCategory.Signals;
        public override string FontIcon => "\uf152";
        public override string ImageIcon => null;
        public override int? BuyPrice => 2000;
        public override bool IsResearched => true;
        public override Research? UnlockedBy => null;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string PrefabAddress => "Assets/Prefabs/Semaphore Prefab.prefab";
    }
}
