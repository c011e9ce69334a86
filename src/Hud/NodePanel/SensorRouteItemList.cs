using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Hud.NodePanel
{
    /// <summary>
    /// Lists the routing table of one sensor, optionally merged with the override for one train
    /// type. The others route, finished-schedule route and new-route rows sit outside the list and
    /// are refreshed by UpdateUnmanagedItems.
    /// </summary>
    public class SensorRouteItemList : AbstractListPanel<KeyValuePair<Station, Connection>, SensorRouteItem>
    {
        public SensorRouteItem SensorRouteItemPrefab;
        public SensorRouteItem NewSensorRouteItem;
        public SensorRouteItem OthersRouteItem;
        public SensorRouteItem FinishedScheduleRouteItem;

        private RoutingSensor shownRoutingSensor;

        public RoutingSensor ShownRoutingSensor
        {
            get { return shownRoutingSensor; }
            set
            {
                //do not update if the selected sensor is not change
                if (shownRoutingSensor == value)
                {
                    return;
                }
                // The new-route row is hidden on switch because it was set up for the previous
                // sensor or type.
                shownRoutingSensor = value;
                NewSensorRouteItem.gameObject.SetActiveWithCheck(false);
                UpdateUnmanagedItems();
                if (IsShown())
                {
                    // The list is rebuilt only while visible. A hidden panel picks up the new
                    // sensor when it is next shown.
                    UpdateNowAsync(true);
                }
            }
        }

        private TrainType? shownTrainTypeOverride = null;

        public TrainType? ShownTrainTypeOverride
        {
            get => shownTrainTypeOverride;
            set
            {
                //do not update if the selected train type is not change
                if (shownTrainTypeOverride == value)
                {
                    return;
                }
                shownTrainTypeOverride = value;
                NewSensorRouteItem.gameObject.SetActiveWithCheck(false);
                UpdateUnmanagedItems();
                if (IsShown())
                {
                    UpdateNowAsync(true);
                }
            }
        }

        protected override SensorRouteItem GetItemPrefab()
        {
            return SensorRouteItemPrefab;
        }

        protected override IList<KeyValuePair<Station, Connection>> GetItems()
        {
            if (ShownRoutingSensor == null)
            {
                return new List<KeyValuePair<Station, Connection>>();
            }

            // With no train type picked, only the base table is shown.
            if (!shownTrainTypeOverride.HasValue)
            {
                return ShownRoutingSensor.BaseConfiguration.RoutingTable.ToList();
            }

            //we return a mix of base/override configuration
            //We use the override if possible, but if the destination is not in the override's table, we use the classic
            List<KeyValuePair<Station, Connection>> routingTableToShow = new List<KeyValuePair<Station, Connection>>();
            // Override entries go in first, so for a station present in both tables the override
            // route wins and the base one is skipped below.
            routingTableToShow.AddRange(shownRoutingSensor.OverrideConfiguration[shownTrainTypeOverride.Value].RoutingTable);
            ShownRoutingSensor.BaseConfiguration.RoutingTable.ForEach((route) =>
            {
                // Linear search per base entry, so the merge is quadratic in table size. That is
                // acceptable for small routing tables.
                if (!routingTableToShow.Any(keyValuePair => keyValuePair.Key == route.Key))
                {
                    routingTableToShow.Add(new KeyValuePair<Station, Connection>(route.Key, route.Value));
                }
            });
            return routingTableToShow;
        }

        protected override void SetItem(SensorRouteItem panelItem, KeyValuePair<Station, Connection> item, bool evenItem)
        {
            base.SetItem(panelItem, item, evenItem);
            // Each row needs the sensor and train type so edits go to the matching configuration.
            panelItem.Init(shownRoutingSensor, shownTrainTypeOverride);
        }

        // due to the mix configuration selection, it's possible that the special routing items could be added on top instead of having a purely callection based table. Which means no update of the options will happen on switch of dropdown config if the init is not done
        public void UpdateUnmanagedItems()
        {
            // With no sensor selected the extra rows keep whatever they last showed.
            if (shownRoutingSensor == null)
            {
                return;
            }

            OthersRouteItem.gameObject.SetActiveWithCheck(true);
            //use the override if available, if not use the base
            OthersRouteItem.SetItem(shownTrainTypeOverride.HasValue
                ? new KeyValuePair<Station, Connection>(null,
                    ShownRoutingSensor.OverrideConfiguration[shownTrainTypeOverride.Value].OthersRoute)
                : new KeyValuePair<Station, Connection>(null, ShownRoutingSensor.BaseConfiguration.OthersRoute), false);
            OthersRouteItem.Init(shownRoutingSensor, shownTrainTypeOverride);
            FinishedScheduleRouteItem.gameObject.SetActiveWithCheck(true);
            //use the override if available, if not use the base
            FinishedScheduleRouteItem.SetItem(shownTrainTypeOverride.HasValue
                ? new KeyValuePair<Station, Connection>(null,
                    ShownRoutingSensor.OverrideConfiguration[shownTrainTypeOverride.Value]
                        .FinishedScheduleRoute)
                : new KeyValuePair<Station, Connection>(null, ShownRoutingSensor.BaseConfiguration.FinishedScheduleRoute), false);
            FinishedScheduleRouteItem.Init(shownRoutingSensor, shownTrainTypeOverride);
        }

        public void ShowNewSensorRouteItem()
        {
            NewSensorRouteItem.gameObject.SetActiveWithCheck(true);
            // A default pair gives a null station and null connection, so the row starts empty for
            // the user to fill.
            NewSensorRouteItem.SetItem(new KeyValuePair<Station, Connection>(), false);
            NewSensorRouteItem.Init(shownRoutingSensor, shownTrainTypeOverride);

            UpdateUnmanagedItems();
            UpdateNowAsync(true);
        }
    }
}
