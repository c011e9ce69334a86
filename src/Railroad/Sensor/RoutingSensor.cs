/*
 * Routes a triggering train by asking the routing controller for a path from the sensor's
 * automatic semaphore. The target connection is looked up by the train's next station stop, with a
 * fallback for stations missing from the table and a separate route for trains with no next stop.
 * Routes are held in a base configuration plus one configuration per train type. Edits made
 * without a train type write to the base and to every type, while typed edits change only that
 * type. The per-type configuration is read only once the advanced routing research is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Sensor;
using Game.Context;
using Game.Contract;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Railroad.Sensor {
    public class RoutingSensor : AutoSignalSensor {
        public readonly BoardRoutingSensor BoardRoutingSensor;

        /// <summary>
        /// One route set: a station-to-connection table, a fallback for stations missing from the
        /// table, and a route used when the train has no next station visit.
        /// </summary>
        public class AdvancedRoutingSensorConfig {
            public Dictionary<Station, Connection> RoutingTable;
            public Connection FinishedScheduleRoute;
            public Connection OthersRoute;

            public AdvancedRoutingSensorConfig(Dictionary<Station, Connection> routingTable, Connection finishedScheduleRoute, Connection othersRoute) {
                RoutingTable = routingTable;
                FinishedScheduleRoute = finishedScheduleRoute;
                OthersRoute = othersRoute;
                new List<int>().ToDictionary(i => i);
            }

            /// <summary>
            /// Dictionary keys cannot be null, so callers such as UpdateRoute reject a null station
            /// before reaching here.
            /// </summary>
            public void AddOrReplaceRoute(Station station, Connection connection) {
                if (RoutingTable.ContainsKey(station))
                    RoutingTable[station] = connection;
                else
                    RoutingTable.Add(station, connection);
            }
        }

        /// <summary>
        /// Used before the advanced routing research is done, and the source that untyped edits
        /// copy into every per-type configuration.
        /// </summary>
        public AdvancedRoutingSensorConfig BaseConfiguration;

        /// <summary>
        /// Read through the indexer, so a train type without an entry throws KeyNotFoundException;
        /// ResetAllRoutingSettings adds one entry for each TrainType value.
        /// </summary>
        public Dictionary<TrainType, AdvancedRoutingSensorConfig> OverrideConfiguration = new();

        public bool Locked;

        /// <summary>
        /// The board node may be null; when present it is linked back to this sensor. A new sensor
        /// starts with empty routes for the base and every type.
        /// </summary>
        public RoutingSensor(Vector2 gridPoint, BoardRoutingSensor boardRoutingSensor) : base(AccessoryType.RoutingSensor, gridPoint) {
            BoardRoutingSensor = boardRoutingSensor;
            boardRoutingSensor?.SetTrackAccessory(this);
            ResetAllRoutingSettings();
        }

        public void NewRouteSelected() {
            CheckConfiguration();
        }

        public override Semaphore Semaphore {
            set {
                // Clearing the semaphore, or assigning one whose name differs, discards all base
                // and per-type routes and rechecks validity before the base setter stores the
                // value. A same-named semaphore keeps the routes.
                if (value == null || !value.EqualsByName(semaphore)) {
                    ResetAllRoutingSettings();
                    CheckConfiguration();
                }

                base.Semaphore = value;
            }
        }

        public override BoardNode GetBoardNode() {
            return BoardRoutingSensor;
        }

        public override string GetNamePrefix() {
            return "Routing sensor";
        }

        public bool ContainsStation(Station station, TrainType? overrideType = null) {
            if (overrideType == null)
                return BaseConfiguration.RoutingTable.ContainsKey(station);

            return OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station);
        }

        public void RemoveRoute(Station selectedStation, TrainType? overrideType = null) {
            if (selectedStation == null) return;

            // An untyped removal deletes the station from the base and from every per-type table,
            // including per-type overrides; a typed removal leaves the base alone.
            if (overrideType == null) {
                BaseConfiguration.RoutingTable.Remove(selectedStation);
                OverrideConfiguration.Values.ForEach(trainTypeConfig => {
                    trainTypeConfig.RoutingTable.Remove(selectedStation);
                });
            } else
                OverrideConfiguration[(TrainType)overrideType].RoutingTable.Remove(selectedStation);

            CheckConfiguration();
        }

        public Connection GetRoute(Station station, TrainType? overrideType = null) {
            if (overrideType == null) {
                return BaseConfiguration.RoutingTable.ContainsKey(station) ? BaseConfiguration.RoutingTable[station] : null;
            }

            return OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station)
                    ? OverrideConfiguration[(TrainType)overrideType].RoutingTable[station]
                    : null;
        }

        /// <summary>
        /// A null old station does nothing. A null new station stops after the removal, whose own
        /// CheckConfiguration call has already run.
        /// </summary>
        public void UpdateStation(Station oldStation, Station newStation, Connection connection, TrainType? overrideType = null) {
            if (oldStation == null) return;

            RemoveRoute(oldStation, overrideType);

            if (newStation == null) return;

            UpdateRoute(newStation, connection, overrideType);

            CheckConfiguration();
        }

        public void UpdateRoute(Station station, Connection connection, TrainType? overrideType = null) {
            if (station == null) return;

            // Untyped writes overwrite per-type values. For example, with base A→C1 and one type
            // at A→C2, UpdateRoute(A, C3) leaves both at C3.
            if (overrideType == null) {
                BaseConfiguration.AddOrReplaceRoute(station, connection);
                OverrideConfiguration.Values.ForEach(trainTypeConfig => {
                    trainTypeConfig.AddOrReplaceRoute(station, connection);
                });
            } else
                OverrideConfiguration[(TrainType)overrideType].AddOrReplaceRoute(station, connection);

            CheckConfiguration();
        }


        /// <summary>
        /// Propagates like UpdateRoute; a null connection clears the fallback, so a train whose
        /// next station is unlisted gets no path.
        /// </summary>
        public void UpdateOtherRoute(Connection connection, TrainType? overrideType = null) {
            if (overrideType == null) {
                BaseConfiguration.OthersRoute = connection;
                OverrideConfiguration.Values.ForEach(trainTypeConfig => {
                    trainTypeConfig.OthersRoute = connection;
                });
            } else
                OverrideConfiguration[(TrainType)overrideType].OthersRoute = connection;

            CheckConfiguration();
        }

        public void UpdateFinishedScheduleRoute(Connection connection, TrainType? overrideType = null) {
            if (overrideType == null) {
                BaseConfiguration.FinishedScheduleRoute = connection;
                OverrideConfiguration.Values.ForEach(trainTypeConfig => {
                    trainTypeConfig.FinishedScheduleRoute = connection;
                });
            } else
                OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute = connection;

            CheckConfiguration();
        }

        /// <summary>
        /// Makes the type's entry match the base: it is copied or removed when the type has the
        /// station, and added from the base when it does not. A station in neither table makes the
        /// base indexer throw KeyNotFoundException. No revalidation follows.
        /// </summary>
        public void UndoRouteOverride(Station station, TrainType overrideType) {
            var routes = OverrideConfiguration[overrideType].RoutingTable;

            if (routes.ContainsKey(station)) {
                if (BaseConfiguration.RoutingTable.ContainsKey(station))
                    routes[station] = BaseConfiguration.RoutingTable[station];
                else
                    routes.Remove(station);
            } else {
                routes.Add(station, BaseConfiguration.RoutingTable[station]);
            }
        }

        public void UndoOthersToRouteOverride(TrainType overrideType) {
            OverrideConfiguration[overrideType].OthersRoute = BaseConfiguration.OthersRoute;
        }

        public void UndoFinishedScheduleRouteOverride(TrainType overrideType) {
            OverrideConfiguration[overrideType].FinishedScheduleRoute = BaseConfiguration.FinishedScheduleRoute;
        }

        /// <summary>
        /// Every typed lookup works after this call, since each TrainType value gets an empty table
        /// with null fallback and finished routes.
        /// </summary>
        public void ResetAllRoutingSettings() {
            BaseConfiguration = new AdvancedRoutingSensorConfig(new Dictionary<Station, Connection>(), null, null);
            OverrideConfiguration.Clear();
            foreach (var type in Enum.GetValues(typeof(TrainType)))
                OverrideConfiguration.Add((TrainType)type, new AdvancedRoutingSensorConfig(new Dictionary<Station, Connection>(), null, null));
        }

        /// <summary>
        /// Without a type, the result is true when any type differs. For one type, the station is
        /// overridden when only one table has it, or when both have it with connections that differ
        /// under !=. For example, base A→C1 with the type at A→C1 gives false; the type lacking A
        /// gives true.
        /// </summary>
        public bool IsRouteOverridden(Station station, TrainType? overrideType) {
            if (overrideType == null)
                return OverrideConfiguration.Any(trainTypeOverrideConfig => IsRouteOverridden(station, trainTypeOverrideConfig.Key));

            if (!BaseConfiguration.RoutingTable.ContainsKey(station) && OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station))
                return true;

            if (BaseConfiguration.RoutingTable.ContainsKey(station) && !OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station))
                return true;

            if (!BaseConfiguration.RoutingTable.ContainsKey(station) && !OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station))
                return false;

            return OverrideConfiguration[(TrainType)overrideType].RoutingTable[station] != BaseConfiguration.RoutingTable[station];
        }

        /// <summary>
        /// The four branches reduce to comparing the base and type fallbacks with !=: one null and
        /// one set gives true, both null gives false.
        /// </summary>
        public bool IsOthersToRouteOverridden(TrainType? overrideType) {
            if (overrideType == null)
                return OverrideConfiguration.Any(trainTypeOverrideConfig => IsOthersToRouteOverridden(trainTypeOverrideConfig.Key));

            if (BaseConfiguration.OthersRoute != null
             && OverrideConfiguration[(TrainType)overrideType].OthersRoute == null)
                return true;

            if (BaseConfiguration.OthersRoute == null
             && OverrideConfiguration[(TrainType)overrideType].OthersRoute != null)
                return true;

            if (BaseConfiguration.OthersRoute == null
             && OverrideConfiguration[(TrainType)overrideType].OthersRoute == null)
                return false;

            return BaseConfiguration.OthersRoute != OverrideConfiguration[(TrainType)overrideType].OthersRoute;
        }

        public bool IsFinishedScheduleRouteOverridden(TrainType? overrideType) {
            if (overrideType == null)
                return OverrideConfiguration.Any(trainTypeOverrideConfig => IsFinishedScheduleRouteOverridden(trainTypeOverrideConfig.Key));

            if (BaseConfiguration.FinishedScheduleRoute != null
             && OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute == null)
                return true;

            if (BaseConfiguration.FinishedScheduleRoute == null
             && OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute != null)
                return true;

            if (BaseConfiguration.FinishedScheduleRoute == null
             && OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute == null)
                return false;

            return BaseConfiguration.FinishedScheduleRoute != OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute;
        }

        /// <summary>
        /// Returns true as soon as a path is requested and false when no route applies. A listed
        /// station takes priority over the fallback, and the finished-schedule route is used only
        /// when there is no next station visit.
        /// </summary>
        public override bool TriggerAutomation(Train.Train train) {
            if (!IsSignalOk()) return false;
            if (!IsTrainEligible(train)) return false;

            var config = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor)
                    ? OverrideConfiguration[train.TrainType]
                    : BaseConfiguration;
            
            var nextStationVisit = train.NextStationVisit();
            if (nextStationVisit != null) {
                if (config.RoutingTable.ContainsKey(nextStationVisit.Station)) {
                    Ctx.Deps.GameControllers.RoutingController.CreatePath(Semaphore, config.RoutingTable[nextStationVisit.Station], false, false);
                    return true;
                }

                if (config.OthersRoute != null) {
                    Ctx.Deps.GameControllers.RoutingController.CreatePath(Semaphore, config.OthersRoute, false, false);
                    return true;
                }
            } else {
                if (config.FinishedScheduleRoute != null) {
                    Ctx.Deps.GameControllers.RoutingController.CreatePath(Semaphore, config.FinishedScheduleRoute, false, false);
                    return true;
                }
            }

            return false;
        }

        public override ISavedNodeState GetSavedState() {
            return new SavedRoutingSensorState(this);
        }

        /// <summary>
        /// Editor mode skips the reachability test.
        /// </summary>
        public override bool IsConfigurationValid() {
            if (!IsSignalOk()) return false;
            
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
                return true;

            var requiredDestinations = RoutingDestinations();

            return ClearReachableConnections(requiredDestinations, Semaphore);
        }

        /// <summary>
        /// The set holds each connection once, however many configurations name it. A null base
        /// returns the empty set without reading the per-type configurations.
        /// </summary>
        protected ISet<Connection> RoutingDestinations() {
            ISet<Connection> requiredDestinations = new HashSet<Connection>();
            if (BaseConfiguration == null) return requiredDestinations;

            var destinations = BaseConfiguration.RoutingTable;

            destinations?.ForEach(route => requiredDestinations.Add(route.Value));

            if (BaseConfiguration.OthersRoute != null) requiredDestinations.Add(BaseConfiguration.OthersRoute);

            if (BaseConfiguration.FinishedScheduleRoute != null) requiredDestinations.Add(BaseConfiguration.FinishedScheduleRoute);

            foreach (var overrideTypeConfig in OverrideConfiguration.Values) {
                var overrideDestinations = overrideTypeConfig.RoutingTable;

                overrideDestinations?.Values.ForEach(destination => {
                    requiredDestinations.Add(destination);
                });

                if (overrideTypeConfig.OthersRoute != null) requiredDestinations.Add(overrideTypeConfig.OthersRoute);
                if (overrideTypeConfig.FinishedScheduleRoute != null) requiredDestinations.Add(overrideTypeConfig.FinishedScheduleRoute);
            }

            return requiredDestinations;
        }

        /// <summary>
        /// Removes from the caller's collection each connection the interlocking reports as
        /// reachable, returning true once it is empty. Because the collection is changed in place,
        /// a second call with another semaphore checks only what is left. A null or non-Auto
        /// semaphore returns false before anything is removed; an empty collection returns true
        /// without a query.
        /// </summary>
        protected static bool ClearReachableConnections(ICollection<Connection> setToRemoveFrom, Semaphore reachableFrom) {
            if (reachableFrom == null || reachableFrom.Type != Semaphore.SemaphoreType.Auto) return false;

            if (setToRemoveFrom.Count == 0) return true;

            var reachableConnections = Ctx.Deps.GameControllers.Interlocking.GetPossibleDestinations(reachableFrom, false, true, true);

            foreach (var reachableConnection in reachableConnections) {
                setToRemoveFrom.Remove(reachableConnection);
                if (setToRemoveFrom.Count == 0) return true;
            }

            return false;
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState) {
            return savedState is SavedRoutingSensorState;
        }

        /// <summary>
        /// The reset comes first, so train types missing from the pasted state keep empty
        /// configurations while each saved type is replaced.
        /// </summary>
        public override void PasteConfig(ISavedNodeState savedState) {
            if (!IsConfigTransferable(savedState)) return;

            base.PasteConfig(savedState);

            ResetAllRoutingSettings();
            
            var loadedState = savedState as SavedRoutingSensorState;
            if (loadedState == null) return;
            BaseConfiguration = loadedState.SavedBaseConfiguration.Load();
            loadedState.SavedOverrideConfiguration.ForEach(trainTypeConfiguration => {
                OverrideConfiguration[trainTypeConfiguration.Key] = trainTypeConfiguration.Value.Load();
            });
        }
    }
}
