/*
 * Catalogue entry for the arrival sensor in the Sensors category. It costs 15000, is kept in the
 * inventory, uses the platform-selector icon and prefab, and is gated by one research entry.
 */
using static Game.ResearchController;

namespace Game.Building.Sensor
{
    public class ArrivalSensorItem : SingleResearchBuildingItem<ArrivalSensorBuilder>
    {
        public override string Id => "arrivalSensor";
        protected override string LsKey => "buttons_build_platform_sensor_title";
        public override BuildingCategory Category => BuildingCategory.Sensors;
        public override string FontIcon => null;
        public override string ImageIcon => "Sprites/ui/icon/icon-platform-selector";
        public override int? BuyPrice => 15000;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string PrefabAddress => "Assets/Prefabs/Automation/Platform Selector Prefab Variant.prefab";

        /// <summary>
        /// The single-research base makes the item available only once Research.ArrivalSensor is
        /// done.
        /// </summary>
        public ArrivalSensorItem() : base(Research.ArrivalSensor)
        {
        }
    }
}
