/*
 * Fills one row of an arrival sensor's platform priority list and turns its controls into changes
 * on that sensor. The list calls Refresh with the sensor and the row's index, which serves as the
 * platform's priority. Each handler changes the sensor and then asks the same list to rebuild,
 * which leads back into Refresh for every row.
 */
using Game.Contract;
using Game.Hud.Detail.StationPanel;
using Game.Hud.LeftPanel;
using Game.Hud.NodePanel;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Train;
using System;
using System.Linq;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.NodePanel {
    public class SensorPlatformConfigurationItem : AbstractListPanelItem<ArrivalSensor.AdvancedArrivalSensorConfig> {
        public TimelinePlatform TimelinePlatform;
        public MultiTargetToggle AnyTrainsToggle;
        public MultiTargetToggle PassTroughToggle;
        public MultiTargetButton PriorityUpButton;
        public MultiTargetButton PriorityDownButton;
        public TextMeshProUGUI PlatformPriorityNumber;

        public Tooltip PlatformTooltip;

        public CachedLocalizedString LsPlatformLocked;
        public CachedLocalizedString LsPlatformUnreachable;

        private ArrivalSensor arrivalSensor;

        public void Refresh(int platformPriority, ArrivalSensor arrivalSensor) {
            this.arrivalSensor = arrivalSensor;
            PlatformPriorityNumber.text = platformPriority.ToString();

            // Setting the toggles without notify keeps these writes from firing OnAnyTrainsToggled
            // and OnPassTroughToggled.
            AnyTrainsToggle.SetIsOnWithoutNotify(Item.RouteAnyTrains);
            PassTroughToggle.SetIsOnWithoutNotify(Item.RoutePassTroughTrains);
            // Pass-through routing can only be edited while any-trains routing is on.
            PassTroughToggle.interactable = AnyTrainsToggle.isOn;

            // A platform counts as reachable when the sensor's platform list holds its station
            // number.
            var canReachPlatform = arrivalSensor.GetPlatforms().Contains(Item.Platform.StationNumber);

            TimelinePlatform.Init(Item.Platform.StationNumber, Item.Platform.Active && canReachPlatform);
            // An active platform is highlighted when either routing flag is set, even if it cannot
            // be reached.
            if (Item.Platform.Active) {
                if (Item.RouteAnyTrains || Item.RoutePassTroughTrains) {
                    TimelinePlatform.Highlight();
                }
            }

            // A locked platform gets the locked tooltip before reachability is checked; only an
            // active, reachable platform has no tooltip.
            if (!Item.Platform.Active) {
                PlatformTooltip.enabled = true;
                PlatformTooltip.Text = LsPlatformLocked.GetLocalizedString();
            } else if (!canReachPlatform) {
                PlatformTooltip.enabled = true;
                PlatformTooltip.Text = LsPlatformUnreachable.GetLocalizedString();
            } else {
                PlatformTooltip.enabled = false;
            }

            // Index 0 is the top. With three entries, index 0 cannot move up and index 2 cannot
            // move down.
            PriorityUpButton.interactable = platformPriority > 0;
            PriorityDownButton.interactable = platformPriority < arrivalSensor.AdvancedConfiguration.Count - 1;
        }

        public void IncreasePlatformPriority() {
            // Passes -1, the direction of index 0, where Refresh disables this up button.
            arrivalSensor.ChangePlatformPriority(Item, -1);
            Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.sensorPlatformConfigurationItemList.UpdateNowAsync(true);
        }

        public void DecreasePlatformPriority() {
            arrivalSensor.ChangePlatformPriority(Item, 1);
            Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.sensorPlatformConfigurationItemList.UpdateNowAsync(true);
        }

        public void OnAnyTrainsToggled() {
            arrivalSensor.SetPlatformRouteAny(Item, AnyTrainsToggle.isOn);
            Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.sensorPlatformConfigurationItemList.UpdateNowAsync(true);
        }

        public void OnPassTroughToggled() {
            arrivalSensor.SetPlatformRoutePassing(Item, PassTroughToggle.isOn);
            Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.sensorPlatformConfigurationItemList.UpdateNowAsync(true);
        }
    }
}
