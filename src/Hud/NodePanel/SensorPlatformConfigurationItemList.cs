/*
 * Lists the advanced per-platform configuration of the shown sensor, one
 * SensorPlatformConfigurationItem per entry, and rebuilds whenever a sensor is assigned. A sensor
 * that is not an ArrivalSensor, or no sensor at all, gives an empty list.
 */
using Game.Hud.LeftPanel;
using Game.Railroad;
using Game.Railroad.Sensor;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Hud.NodePanel {
    public class SensorPlatformConfigurationItemList : AbstractListPanel<ArrivalSensor.AdvancedArrivalSensorConfig, SensorPlatformConfigurationItem> {
        public SensorPlatformConfigurationItem PlatformConfigurationItemPrefab;

        private AutoSignalSensor shownAutoSignalSensor;
        public AutoSignalSensor ShownAutoSignalSensor {
            get { return shownAutoSignalSensor; }
            set {
                shownAutoSignalSensor = value;
                // Assigning a sensor, even the same one again, rebuilds the list.
                UpdateNowAsync(true);
            }
        }

        protected override SensorPlatformConfigurationItem GetItemPrefab() {
            return PlatformConfigurationItemPrefab;
        }

        protected override IList<ArrivalSensor.AdvancedArrivalSensorConfig> GetItems() {
            if (ShownAutoSignalSensor != null) {
                if (ShownAutoSignalSensor is ArrivalSensor arrivalSensor) {
                    return arrivalSensor.AdvancedConfiguration;
                }
            }
            return new List<ArrivalSensor.AdvancedArrivalSensorConfig>();
        }

        protected override void SetItem(SensorPlatformConfigurationItem panelItem, ArrivalSensor.AdvancedArrivalSensorConfig item, bool evenItem) {
            base.SetItem(panelItem, item, evenItem);

            if (ShownAutoSignalSensor is ArrivalSensor arrivalSensor) {
                // The entry's position in the sensor's list is passed on as its priority, so the
                // first entry has priority 0.
                var platformPriority = arrivalSensor.AdvancedConfiguration.IndexOf(item);
                panelItem.Refresh(platformPriority, arrivalSensor);
            }
        }
    }
}
