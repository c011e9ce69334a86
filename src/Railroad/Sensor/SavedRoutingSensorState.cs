/*
 * Serializable snapshot of a routing sensor that stores stations by name and connections as node
 * name references, then resolves them back to live objects on loading. The base configuration and
 * each per-type configuration are saved through the nested class. Loading uses the per-type format
 * when it has entries. Otherwise it reads the older flat fields and replays them as untyped edits,
 * so they reach the base and every train type. Stations whose names no longer resolve are dropped.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using Game.Contract;

namespace Game.Railroad.Sensor {
    [Serializable]
    public class SavedRoutingSensorState : SavedAutoSignalSensorState {
        /// <summary>
        /// Name-based form of one route set; missing fallback and finished routes stay null.
        /// </summary>
        public class SavedAdvancedRoutingSensorConfig {
            public Dictionary<string, SavedNodeNameReference> SavedRoutingTable;
            public SavedNodeNameReference FinishedScheduleRoute;
            public SavedNodeNameReference OthersRoute;

            private SavedAdvancedRoutingSensorConfig() { }

            public SavedAdvancedRoutingSensorConfig(RoutingSensor.AdvancedRoutingSensorConfig advancedRoutingSensorConfig) {
                SavedRoutingTable = new Dictionary<string, SavedNodeNameReference>();

                // Station names become keys, so two stations sharing a name make Add throw
                // ArgumentException.
                advancedRoutingSensorConfig.RoutingTable.ForEach(route =>
                        SavedRoutingTable.Add(route.Key.Name, new SavedNodeNameReference(route.Value)));
                if (advancedRoutingSensorConfig.FinishedScheduleRoute != null)
                    FinishedScheduleRoute = new SavedNodeNameReference(advancedRoutingSensorConfig.FinishedScheduleRoute);

                if (advancedRoutingSensorConfig.OthersRoute != null)
                    OthersRoute = new SavedNodeNameReference(advancedRoutingSensorConfig.OthersRoute);
            }

            /// <summary>
            /// Resolves each non-empty station name through the station repository, skipping names
            /// that no longer resolve, and turns each reference back into its Connection; null
            /// references give null routes.
            /// </summary>
            public RoutingSensor.AdvancedRoutingSensorConfig Load() {
                Dictionary<Station, Connection> routingTable = new Dictionary<Station, Connection>();
                if (SavedRoutingTable != null)
                    foreach (var route in SavedRoutingTable) {
                        if (!string.IsNullOrEmpty(route.Key)) {
                            Station station = Ctx.Deps.StationRepository.GetStationByName(route.Key);
                            if (station != null)
                                routingTable.Add(station, (Connection)route.Value.GetNode());
                        }
                    }

                return new RoutingSensor.AdvancedRoutingSensorConfig(routingTable,
                    FinishedScheduleRoute != null ? (Connection)FinishedScheduleRoute.GetNode() : null,
                    OthersRoute != null ? (Connection)OthersRoute.GetNode() : null
                );
            }
        }

        /// <summary>
        /// Flat route fields of the older format, read only when no per-type configuration was
        /// saved.
        /// </summary>
        [Obsolete("Replaced by AdvancedRoutingSensorConfig")]
        public readonly Dictionary<string, SavedNodeNameReference> RoutingTable;
        [Obsolete("Replaced by AdvancedRoutingSensorConfig")]
        public readonly SavedNodeNameReference FinishedScheduleRoute;
        [Obsolete("Replaced by AdvancedRoutingSensorConfig")]
        public readonly SavedNodeNameReference OthersRoute;
        public readonly Dictionary<TrainType, SavedAdvancedRoutingSensorConfig> SavedOverrideConfiguration;
        public readonly SavedAdvancedRoutingSensorConfig SavedBaseConfiguration;
        private readonly bool Locked;

        private SavedRoutingSensorState() : base() { }

        /// <summary>
        /// Saves every per-type entry, so the saved dictionary has the same keys as the sensor's
        /// OverrideConfiguration.
        /// </summary>
        public SavedRoutingSensorState(RoutingSensor routingSensor) : base(routingSensor) {
            Locked = routingSensor.Locked;
            SavedBaseConfiguration = new SavedAdvancedRoutingSensorConfig(routingSensor.BaseConfiguration);
            SavedOverrideConfiguration = new Dictionary<TrainType, SavedAdvancedRoutingSensorConfig>();
            routingSensor.OverrideConfiguration.ForEach(trainTypeConfig => {
                SavedOverrideConfiguration.Add(trainTypeConfig.Key, new SavedAdvancedRoutingSensorConfig(trainTypeConfig.Value));
            });
        }

        /// <summary>
        /// Applies the base state first, then restores the lock flag, marks the sensor active and
        /// rebuilds its routes from whichever format the data holds.
        /// </summary>
        public override void Load(Node toNode, INodeRepository nodeRepository) {
            base.Load(toNode, nodeRepository);

            var _routingSensor = toNode as RoutingSensor;
            if (_routingSensor == null) return;

            _routingSensor.Locked = Locked;
            _routingSensor.Active = true;

            // Emptied before either branch. The legacy branch refills it through
            // ResetAllRoutingSettings, and the newer branch refills it with exactly the saved
            // train types.
            _routingSensor.OverrideConfiguration = new Dictionary<TrainType, RoutingSensor.AdvancedRoutingSensorConfig>();
            if (SavedOverrideConfiguration == null || SavedOverrideConfiguration.Count == 0) {
                #pragma warning disable CS0618
                Dictionary<Station, Connection> routingTable = new Dictionary<Station, Connection>();
                if (RoutingTable != null)
                    foreach (var route in RoutingTable) {
                        if (!string.IsNullOrEmpty(route.Key)) {
                            Station station = Ctx.Deps.StationRepository.GetStationByName(route.Key);
                            if (station != null)
                                routingTable.Add(station, (Connection)route.Value.GetNode());
                        }
                    }

                Connection finishedScheduleRoute = FinishedScheduleRoute != null ? (Connection)FinishedScheduleRoute.GetNode() : null;
                Connection othersRoute = OthersRoute != null ? (Connection)OthersRoute.GetNode() : null;

                // After the reset, untyped updates copy each legacy route into the base and every
                // train type, so no type starts overridden.
                _routingSensor.ResetAllRoutingSettings();
                _routingSensor.UpdateOtherRoute(othersRoute);
                _routingSensor.UpdateFinishedScheduleRoute(finishedScheduleRoute);
                routingTable.ForEach(routeToAdd => _routingSensor.UpdateRoute(routeToAdd.Key, routeToAdd.Value));
            #pragma warning restore CS0618
            } else {
                _routingSensor.BaseConfiguration = SavedBaseConfiguration.Load();
                
                SavedOverrideConfiguration.ForEach(savedConfig => {
                    _routingSensor.OverrideConfiguration.Add(savedConfig.Key, savedConfig.Value.Load());
                });
            }
        }
    }
}
