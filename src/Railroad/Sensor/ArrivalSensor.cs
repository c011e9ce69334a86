/*
 * Decides, when a train passes, whether to set a route from the sensor's auto semaphore into a
 * platform of its station, and keeps the per-platform routing list behind that choice.
 * TriggerAutomation runs the signal, reachability and train checks, then resolves a target
 * platform from the train's next station visit and AdvancedConfiguration. It then asks the routing
 * controller for a path. AdvancedConfiguration is shared state: in advanced mode it is a
 * priority-ordered list of platforms with flags, otherwise its first entry serves as a single
 * default platform. Changing Station or the advanced flag rebuilds the list through
 * ResetConfiguration, while PasteConfig rebuilds it from a saved state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Sensor;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Railroad.Sensor
{
    public class ArrivalSensor : AutoSignalSensor
    {
        /// <summary>
        /// Board node paired with this sensor; the constructor registers the sensor on it when it
        /// is not null, and GetBoardNode returns it.
        /// </summary>
        public readonly BoardArrivalSensor BoardAutoBlockArrivalSensor;


        private Station station = null;
        /// <summary>
        /// Assigning a different station discards the current platform list through
        /// ResetConfiguration; assigning the same station keeps it.
        /// </summary>
        public Station Station { get => station; 
            set
            {
                if (station == value)
                {
                    return;
                }

                station = value;
                ResetConfiguration();
            }
        }

        /// <summary>
        /// Raw user choice; the public property reports advanced mode only while the
        /// AdvancedArrivalSensor research is done, so this can be true while the sensor still
        /// behaves as simple. GetSavedState stores this raw value.
        /// </summary>
        protected bool usingAdvancedConfig = false;
        public bool UsingAdvancedConfig => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedArrivalSensor) &&
                                           usingAdvancedConfig;

        /// <summary>
        /// One routing-list entry: RouteAnyTrains lets a train whose visit names no platform be
        /// sent to Platform, and a non-stop train of that kind additionally needs
        /// RoutePassTroughTrains.
        /// </summary>
        public class AdvancedArrivalSensorConfig
        {
            public bool RouteAnyTrains;
            public bool RoutePassTroughTrains;
            public Track Platform;

            public AdvancedArrivalSensorConfig(bool routeAnyTrains, bool routePassTroughTrains, Track platform)
            {
                RouteAnyTrains = routeAnyTrains;
                RoutePassTroughTrains = routePassTroughTrains;
                Platform = platform;
            }
        }

        /// <summary>
        /// Order is priority, and lower indices are tried first when looking for a free platform.
        /// In simple mode only index 0 is read, as the default platform.
        /// </summary>
        public List<AdvancedArrivalSensorConfig> AdvancedConfiguration = new List<AdvancedArrivalSensorConfig>();


        public ArrivalSensor(Vector2 gridPoint, BoardArrivalSensor boardAutoBlockArrivalSensor) : base(AccessoryType.ArrivalSensor, gridPoint)
        {
            BoardAutoBlockArrivalSensor = boardAutoBlockArrivalSensor;
            boardAutoBlockArrivalSensor?.SetTrackAccessory(this);
        }

        /// <summary>
        /// Needs a semaphore and a station; in the editor that is enough, otherwise at least one
        /// destination the interlocking reports from the semaphore must be one of the station's
        /// tracks.
        /// </summary>
        public bool IsStationReachable()
        {
            if (Semaphore == null || Station == null)
            {
                return false;
            }

            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                return true;
            }

            var possibleDestinations = Ctx.Deps.GameControllers.Interlocking.GetPossibleDestinations(Semaphore, false, true, true);
            foreach (var destination in possibleDestinations)
            {
                if (destination is Track track && station.Tracks.ContainsValue(track))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps each possible path from the semaphore to the station track key it ends on, giving
        /// the platform numbers routable from here. FirstOrDefault yields a default pair with a
        /// null Value when a destination is not a station track, and the Where drops it. Distinct
        /// merges paths to one platform, so paths ending on tracks 2, 2 and 3 give 2 and 3.
        /// </summary>
        public IEnumerable<int> GetPlatforms()
        {
            return Ctx.Deps.GameControllers.Interlocking
                .GetPossiblePaths(Semaphore, false, true, true)
                .Select((path) => path.Destination)
                .Select((connection) => Station.Tracks.FirstOrDefault((pair) => pair.Value.Equals(connection)))
                .Where((pair) => pair.Value != null)
                .Select((pair) => pair.Key)
                .Distinct();
        }

        public override BoardNode GetBoardNode()
        {
            return BoardAutoBlockArrivalSensor;
        }

        /// <summary>
        /// Returns true only after a path was requested from the semaphore to the chosen platform;
        /// each rejected check returns false and creates nothing.
        /// </summary>
        public override bool TriggerAutomation(Train.Train train)
        {
            if (!IsSignalOk())
            {
                return false;
            }

            if (!IsStationReachable())
            {
                return false;
            }

            if (!IsTrainEligible(train))
            {
                return false;
            }
                
            StationVisit nextStationVisit = train.NextStationVisit();
            // Check prototype train that can't go somewhere (opposite direction)
            if (nextStationVisit == null || !nextStationVisit.Station.Equals(Station))
            {
                return false;
            }

            // Starts as the platform named by the schedule, which is null when the visit leaves
            // the platform open.
            Platform targetPlatform = nextStationVisit.Platform;
            // In advanced mode an empty list refuses every train, and the null check at the end
            // refuses a train when no entry matches.
            if (UsingAdvancedConfig)
            {
                if (AdvancedConfiguration.Count == 0)
                {
                    return false;
                }

                if (targetPlatform == null && nextStationVisit.NonStop)
                {
                    // If no target platform is defined, but the train is supposed to be passing through non-stop,
                    // choose the first platform in the prioritized list that is free.
                    // If no such platform exists it isn't free, choose the first with routePassTroughTrains option anyway.
                    for (int i = 0; i < AdvancedConfiguration.Count; i++)
                    {
                        // A non-stop train needs both flags. Example: entries P1 (both flags,
                        // occupied), P2 (RouteAnyTrains only, free), P3 (both flags, free) give P3
                        // at i = 2; if P3 were occupied too, the last iteration falls back to P1,
                        // the first entry with both flags, even though it is not free.
                        if (AdvancedConfiguration[i].RouteAnyTrains && AdvancedConfiguration[i].RoutePassTroughTrains)
                        {
                            if (AdvancedConfiguration[i].Platform?.AllocationState == State.Free)
                            {
                                targetPlatform = AdvancedConfiguration[i].Platform;
                                break;
                            }
                        }

                        // Reached on the last iteration only when no free match broke the loop
                        // earlier; a free match at the last index breaks first, so it wins over
                        // the fallback.
                        if (i == AdvancedConfiguration.Count - 1)
                        {
                            targetPlatform = AdvancedConfiguration.FirstOrDefault(platformConfig =>
                                platformConfig.RouteAnyTrains && platformConfig.RoutePassTroughTrains)?.Platform;
                        }
                    }
                }
                else if (targetPlatform == null) // only RouteAnyTrain
                {
                    // If no target platform is defined, choose the first platform in the prioritized list that is free.
                    // If no such platform exists it isn't free, choose the first with routeAnyTrains option anyway.
                    for (int i = 0; i < AdvancedConfiguration.Count; i++)
                    {
                        // A stopping train needs only RouteAnyTrains; the free-first search and
                        // the last-iteration fallback work as in the non-stop branch.
                        if (AdvancedConfiguration[i].RouteAnyTrains)
                        {
                            if (AdvancedConfiguration[i].Platform?.AllocationState == State.Free)
                            {
                                targetPlatform = AdvancedConfiguration[i].Platform;
                                break;
                            }
                        }

                        if (i == AdvancedConfiguration.Count - 1)
                        {
                            targetPlatform = AdvancedConfiguration.FirstOrDefault(platformConfig =>
                                platformConfig.RouteAnyTrains)?.Platform;
                        }
                    }
                }
                else // Target platform defined, change targetPlatform object from station to this actual arrivalSensor station platform
                {
                    // Reference comparison: the schedule's platform must be the very object stored
                    // in an entry, and the entry's flags are not consulted. A defined platform
                    // missing from the list yields null, and the train is refused.
                    targetPlatform = AdvancedConfiguration.FirstOrDefault(platformConfig =>
                        (object)platformConfig.Platform == (object)targetPlatform)?.Platform;
                }

                if (targetPlatform == null)
                {
                    return false;
                }
            }
            else if (targetPlatform == null)
            {
                // If the station visit contains no platform, it's an unspecified one, so creating a path to it is impossible
                // However, if train needs to stop at the station, find the platform that is defined for the arrival sensor
                if (AdvancedConfiguration.Count == 0 || !AdvancedConfiguration[0].RouteAnyTrains)
                {
                    return false;
                }

                // Entry 0 is the simple-mode default platform; it is used without checking its
                // allocation state, while a visit that names a platform skips this branch and is
                // routed to that platform directly.
                targetPlatform = AdvancedConfiguration[0].Platform;
            }

            Ctx.Deps.GameControllers.RoutingController.CreatePath(Semaphore, targetPlatform.Connection, false, false);
            return true;
        }

        public override string GetNamePrefix()
        {
            return "Arrival sensor";
        }

        /// <summary>
        /// Saves the raw usingAdvancedConfig field rather than UsingAdvancedConfig, so the choice
        /// is kept even while the research is not done.
        /// </summary>
        public override ISavedNodeState GetSavedState()
        {
            return new SavedArrivalSensorState(this, usingAdvancedConfig);
        }

        /// <summary>
        /// A valid sensor needs an auto semaphore and a station, and the editor skips every further
        /// check.
        /// </summary>
        public override bool IsConfigurationValid()
        {
            if (!IsSignalOk() || Station == null)
            {
                return false;
            }

            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                return true;
            }
            
            if (AdvancedConfiguration == null)
            {
                return false;
            }

            if (UsingAdvancedConfig)
            {
                if (!AdvancedConfiguration.Any())
                {
                    return false;
                }

                IEnumerable<Connection> possibleDestinations =
                    Ctx.Deps.GameControllers.Interlocking.GetPossibleDestinations(Semaphore, false, true, true);

                // Advanced mode needs a non-empty list, and All fails as soon as one entry's
                // platform is not among the semaphore's destinations, so a single unreachable
                // platform invalidates the whole list.
                return AdvancedConfiguration.All(routableConfig => possibleDestinations.Contains(routableConfig.Platform));
            }
            
            if (AdvancedConfiguration.Count > 0)
            {
                // Simple mode with a default needs that entry's StationNumber to be a key of the
                // station's tracks and its platform to be reachable; without a default, reaching
                // any station track is enough.
                if (!station.Tracks.ContainsKey(AdvancedConfiguration[0].Platform.StationNumber))
                {
                    return false;
                }
                
                IEnumerable<Connection> possibleDestinations = Ctx.Deps.GameControllers.Interlocking.GetPossibleDestinations(Semaphore, false, true, true);
                return possibleDestinations.Contains(AdvancedConfiguration[0].Platform);
            }

            return IsStationReachable();
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedArrivalSensorState;
        }

        /// <summary>
        /// Copies the semaphore through the base class. If the saved state names a station, sets
        /// the station field directly, so the Station setter does not reset the list, and rebuilds
        /// AdvancedConfiguration from the saved entries. With no station name, station and list
        /// stay unchanged; a name that does not resolve, or an empty saved list, leaves the list
        /// empty.
        /// </summary>
        public override void PasteConfig(ISavedNodeState savedState)
        {
            if (!IsConfigTransferable(savedState))
            {
                return;
            }

            base.PasteConfig(savedState);

            SavedArrivalSensorState savedArrivalSensorState = savedState as SavedArrivalSensorState;

            if (savedArrivalSensorState == null || string.IsNullOrEmpty(savedArrivalSensorState.StationName))
            {
                return;
            }

            station = Ctx.Deps.StationRepository.GetStationByName(savedArrivalSensorState.StationName);
            usingAdvancedConfig = savedArrivalSensorState.UsingAdvancedConfig;
            AdvancedConfiguration = new List<AdvancedArrivalSensorConfig>();

            if (savedArrivalSensorState.SavedSensorConfiguration != null)
            {
                if (savedArrivalSensorState.SavedSensorConfiguration.Any() && station != null) 
                {
                    savedArrivalSensorState.SavedSensorConfiguration.ForEach(config =>
                    {
                        AdvancedConfiguration.Add(config.Load(station));
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds the list even when the flag does not change, so any custom order or flags are
        /// lost.
        /// </summary>
        public void SetUsingAdvancedConfiguration(bool enabled)
        {
            usingAdvancedConfig = enabled;
            ResetConfiguration();
        }

        /// <summary>
        /// In advanced mode with a station, fills the list with every station track in the order
        /// Station.Tracks.Values yields them, both flags on; otherwise leaves it empty.
        /// CheckConfiguration runs after either case.
        /// </summary>
        public void ResetConfiguration()
        {
            AdvancedConfiguration.Clear();
            if (usingAdvancedConfig && Station != null)
            {
                Station.Tracks.Values.ForEach(track => { AdvancedConfiguration.Add(new AdvancedArrivalSensorConfig(true, true, track));});
            }

            CheckConfiguration();
        }

        /// <summary>
        /// direction -1 moves the entry one step toward index 0, which is higher priority, and 1
        /// moves it one step toward the end; with [A, B, C], moving B by -1 gives [B, A, C]. Moves
        /// past either end, and lists with fewer than two entries, are ignored; any other direction
        /// throws.
        /// </summary>
        public void ChangePlatformPriority(AdvancedArrivalSensorConfig platformConfigurationItem, int direction)
        {
            if (AdvancedConfiguration.Count <= 1)
            {
                return;
            }
            
            int index = AdvancedConfiguration.IndexOf(platformConfigurationItem);
            switch (direction)
            {
                case -1:
                    if (index == 0)
                    {
                        // FIRST ITEM UP
                        return;
                    }

                    AdvancedConfiguration.Remove(platformConfigurationItem);
                    AdvancedConfiguration.Insert(index - 1, platformConfigurationItem);
                    break;
                case 1:
                    if (index != AdvancedConfiguration.Count - 1)
                    {
                        AdvancedConfiguration.Remove(platformConfigurationItem);
                        AdvancedConfiguration.Insert(index + 1, platformConfigurationItem);
                        break;
                    }

                    //Last item down
                    return;
                default:
                    throw new Exception("Received invalid direction");
            }
        }

        /// <summary>
        /// Simple-mode setter: 0 clears the default, and any other value must be a key of
        /// Station.Tracks, which needs a station, and becomes the only entry, with both flags on.
        /// </summary>
        public void SetDefaultPlatform(int defaultPlatform)
        {
            AdvancedConfiguration.Clear();
            if (defaultPlatform == 0)
            {
                return;
            }

            AdvancedConfiguration.Add(new AdvancedArrivalSensorConfig(true, true, Station.Tracks[defaultPlatform]));
        }

        /// <summary>
        /// The item must be an entry of the list; IndexOf finds it by reference, since the config
        /// class does not override equality.
        /// </summary>
        public void SetPlatformRouteAny(AdvancedArrivalSensorConfig platformConfigurationItem, bool routeAny)
        {
            int index = AdvancedConfiguration.IndexOf(platformConfigurationItem);
            AdvancedConfiguration[index].RouteAnyTrains = routeAny;
        }

        /// <summary>
        /// Same lookup as SetPlatformRouteAny; this flag is read only for non-stop trains whose
        /// visit names no platform, in advanced mode.
        /// </summary>
        public void SetPlatformRoutePassing(AdvancedArrivalSensorConfig platformConfigurationItem, bool routePassing)
        {
            int index = AdvancedConfiguration.IndexOf(platformConfigurationItem);
            AdvancedConfiguration[index].RoutePassTroughTrains = routePassing;
        }
    }
}
