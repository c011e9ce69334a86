/*
 * Catalogue entry for the routing sensor in the Sensors category. It costs 25000, is kept in the
 * inventory, uses the station-selector icon and prefab, and is gated by one research entry.
 */
using static Game.ResearchController;

namespace Game.Building.Sensor
{
    public class RoutingSensorItem : SingleResearchBuildingItem<RoutingSensorBuilder>
    {
        public override string Id => "routingSensor";
        protected override string LsKey => "buttons_build_routing_sensor_title";
        public override BuildingCategory Category => BuildingCategory.Sensors;
        public override string FontIcon => null;
        public override string ImageIcon => "Sprites/ui/icon/icon-station-selector";
        public override int? BuyPrice => 25000;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string PrefabAddress => "Assets/Prefabs/Automation/Station Selector Prefab.prefab";

        /// <summary>
        /// Available only after Research.RoutingSensor.
        /// </summary>
        public RoutingSensorItem() : base(Research.RoutingSensor)
        {
        }
    }
}
