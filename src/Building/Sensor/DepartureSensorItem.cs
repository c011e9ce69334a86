/*
 * Catalogue entry for the departure sensor in the Sensors category. It costs 20000, is kept in the
 * inventory, uses the station-sensor icon and prefab, and is unlocked through the single-research
 * base.
 */
using static Game.ResearchController;

namespace Game.Building.Sensor
{
    public class DepartureSensorItem : SingleResearchBuildingItem<DepartureSensorBuilder>
    {
        public override string Id => "departureSensor";
        protected override string LsKey => "buttons_build_station_sensor_title";
        public override BuildingCategory Category => BuildingCategory.Sensors;
        public override string FontIcon => null;
        public override string ImageIcon => "Sprites/ui/icon/icon-station-sensor";
        public override int? BuyPrice => 20000;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string PrefabAddress => "Assets/Prefabs/Automation/Station Sensor Prefab Variant.prefab";

        /// <summary>
        /// Available only once Research.DepartureSensor is done.
        /// </summary>
        public DepartureSensorItem() : base(Research.DepartureSensor)
        {
        }
    }
}
