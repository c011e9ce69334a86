/*
 * Keeps every live train in memory, keyed by its Uuid, and answers lookups by Uuid, reporting
 * number, type and number, contract, and station time window. Adding, removing or clearing trains,
 * and any TrainScheduleChanged event, mark a private timetable cache as stale; the cache rebuilds
 * lazily on the next station query. Callbacks can be queued against a Uuid before that train
 * exists and run once when it arrives through AddLoadedTrain. SavedTrainRepository and
 * SavedTrainFull turn the repository into a serializable snapshot and back. On load, the
 * repository is cleared, each train is rebuilt, on-board trains are spawned, and then each train
 * is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using SavedVehicle = Game.Train.Vehicle.SavedVehicle;

namespace Game
{
    /// <summary>
    /// Unity component that also serves as the ITrainRepository; its event subscription follows the
    /// component's enabled state.
    /// </summary>
    public class TrainRepository : MonoBehaviour, ITrainRepository
    {
        /// <summary>
        /// Primary store keyed by train Uuid, so a Uuid can appear at most once.
        /// </summary>
        private readonly Dictionary<string, Train.Train> trains = new();
        /// <summary>
        /// Pending callbacks per Uuid, waiting for a train that has not been loaded yet; they are
        /// consumed by AddLoadedTrain.
        /// </summary>
        private readonly Dictionary<string, HashSet<Action<Train.Train>>> afterLoadActions = new();

        private readonly TimetableCache timetableCache = new();

        /// <summary>
        /// Assigned in the Unity inspector; GetTrainPrefab hands it out.
        /// </summary>
        public BoardTrain TrainPrefab;
        /// <summary>
        /// Null until Start runs, so it must not be read during Awake or OnEnable.
        /// </summary>
        public GameBoard GameBoard { get; private set; }
        public ICollection<Train.Train> Trains => trains.Values;

        private void Start()
        {
            GameBoard = FindObjectOfType<GameBoard>();
        }

        private void OnEnable()
        {
            // Unsubscribed again in OnDisable, so a disabled repository no longer invalidates its
            // cache.
            Ctx.Deps.EventManager.TrainScheduleChanged +=
                OnTrainScheduleChanged;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.TrainScheduleChanged -=
                OnTrainScheduleChanged;
        }

        /// <summary>
        /// Only the cache is reset here; which train or visit changed is ignored, and the next
        /// station query rebuilds everything.
        /// </summary>
        private void OnTrainScheduleChanged(Train.Train train, StationVisit stationVisit)
        {
            timetableCache.Invalidate();
        }

        /// <summary>
        /// A missing Uuid logs a warning and returns null; callers must handle null.
        /// </summary>
        [CanBeNull]
        public Train.Train GetTrainByUuid(string uuid)
        {
            if (!trains.ContainsKey(uuid))
            {
                Debug.LogWarning($"Train.Train #{uuid} not found in TrainRepository.");
                return null;
            }

            return trains[uuid];
        }

        [CanBeNull]
        public Train.Train GetTrainByReportingNumber(string reportingNumber)
        {
            // Returns the first exact match in dictionary enumeration order, or null when nothing
            // matches.
            return trains.Values.FirstOrDefault(train => train.ReportingNumber == reportingNumber);
        }

        /// <summary>
        /// Matches on a suffix of the reporting number, so number 5 matches a train numbered 15 or
        /// 105 of the same type; the first such train in enumeration order wins, and the result is
        /// null when none matches.
        /// </summary>
        public Train.Train GetTrainByTypeAndNumber(TrainType trainType, int number)
        {
            return trains.Values.FirstOrDefault(train =>
                train.TrainType == trainType
                && train.ReportingNumber.EndsWith(number.ToString()));
        }

        public IEnumerable<Train.Train> GetTrainsByContract(Contract.Contract contract)
        {
            // The static Equals also handles a null contract, so passing null returns trains that
            // have no contract. The query is deferred, so it reads the dictionary only when it is
            // enumerated.
            return trains.Values.Where(train => Equals(train.Contract, contract));
        }

        public IEnumerable<Train.Train> GetTrainsByStationAndRange(Station station, TimeSpan from, TimeSpan to)
        {
            // Served from the timetable cache, which may rebuild itself from all trains during
            // this call.
            return timetableCache.Get(station, from, to);
        }

        public void AddTrain(Train.Train train)
        {
            // A duplicate Uuid is logged and ignored: the cache is not invalidated and TrainAdded
            // does not fire.
            if (trains.ContainsKey(train.Uuid))
            {
                Debug.LogWarning($"{train} + already in the repository.");
                return;
            }

            trains.Add(train.Uuid, train);
            timetableCache.Invalidate();
            // Fires only after the train is stored, so listeners can already find it through the
            // lookups.
            Ctx.Deps.EventManager.TriggerTrainAdded(train);
        }

        /// <summary>
        /// Pending callbacks run even when AddTrain ignored the train as a duplicate; they receive
        /// obj, not the stored instance.
        /// </summary>
        public void AddLoadedTrain(Train.Train obj)
        {
            AddTrain(obj);
            if (!afterLoadActions.ContainsKey(obj.Uuid))
            {
                return;
            }

            foreach (var action in afterLoadActions[obj.Uuid])
            {
                action(obj);
            }

            // Each callback runs once: the whole set for this Uuid is dropped after the loop.
            afterLoadActions.Remove(obj.Uuid);
        }

        public void RemoveAll(IEnumerable<Train.Train> toRemove)
        {
            // Uuids that are not present are skipped silently. No event fires, and the cache is
            // invalidated once for the whole batch.
            toRemove.ForEach(train => { trains.Remove(train.Uuid); });
            timetableCache.Invalidate();
        }

        public void Remove(Train.Train train)
        {
            trains.Remove(train.Uuid);
            timetableCache.Invalidate();
        }

        /// <summary>
        /// The set holds each delegate instance once, so registering the same delegate twice for a
        /// Uuid still runs it only once.
        /// </summary>
        public void InvokeOnceAfterLoad(string uuid, Action<Train.Train> action)
        {
            if (!afterLoadActions.ContainsKey(uuid))
            {
                afterLoadActions[uuid] = new HashSet<Action<Train.Train>>();
            }

            afterLoadActions[uuid].Add(action);
        }

        public void Clear()
        {
            // Board objects are cleared before the dictionary is emptied, while the trains are
            // still reachable. Pending after-load callbacks are kept.
            trains.Values.Where(train => train.OnBoard).ForEach(train => { train.BoardTrain.Clear(); });
            trains.Clear();
            timetableCache.Invalidate();
        }

        public BoardTrain GetTrainPrefab()
        {
            return TrainPrefab;
        }

        /// <summary>
        /// Maps each station to the set of trains with a scheduled visit there inside a cached time
        /// window. Get then filters that set against the exact requested range.
        /// </summary>
        private class TimetableCache
        {
            /// <summary>
            /// Margin added to both ends of a rebuild window, so a slightly wider repeat query can
            /// still be served from the cache.
            /// </summary>
            private static readonly TimeSpan oneMinute = TimeSpan.FromMinutes(1);
            private readonly Dictionary<Station, ISet<Train.Train>> trainsByStation = new();
            /// <summary>
            /// Starts as true, so the first query always triggers a rebuild.
            /// </summary>
            private bool invalid = true;

            private TimeSpan cachedFrom;
            private TimeSpan cachedTo;

            public void Invalidate()
            {
                invalid = true;
            }

            private void Rebuild(TimeSpan from, TimeSpan to)
            {
                // Sets are emptied but station keys are kept, so a station with no matches
                // afterwards yields an empty result rather than missing the key.
                foreach (var set in trainsByStation.Values)
                {
                    set.Clear();
                }

                cachedFrom = from;
                cachedTo = to;
                // Reads trains through Ctx.Deps.TrainRepository rather than the enclosing
                // instance.
                foreach (var train in Ctx.Deps.TrainRepository.Trains)
                {
                    foreach (var visit in
                             train.ScheduledVisits)
                    {
                        // Visits without a station are skipped, since they cannot be indexed.
                        if (visit.Station == null ||
                            !visit.MatchesRangeSearch(visit.Station, cachedFrom, cachedTo)) continue;

                        if (!trainsByStation.ContainsKey(visit.Station))
                        {
                            trainsByStation[visit.Station] = new HashSet<Train.Train>();
                        }

                        trainsByStation[visit.Station].Add(train);
                    }
                }

                invalid = false;
            }

            public IEnumerable<Train.Train> Get(Station station, TimeSpan from, TimeSpan to)
            {
                // Rebuilds when the cache is stale or the request reaches outside the cached
                // window. For example, a first call for 10:00–10:30 caches 09:59–10:31; a later
                // call for 10:00–10:31 reuses it, while one for 10:00–10:32 rebuilds.
                if (invalid || from < cachedFrom || to > cachedTo)
                {
                    Rebuild(from - oneMinute, to + oneMinute);
                }

                // A new list is built on every call, so callers may modify it freely.
                List<Train.Train> trains = new();

                if (!trainsByStation.ContainsKey(station))
                {
                    return trains;
                }

                var hashSet = trainsByStation[station];
                foreach (var train in hashSet)
                {
                    // Each visit that matches the exact range adds the train again, so a train
                    // with two matching visits at this station appears twice.
                    foreach (var visit in
                             train.ScheduledVisits)
                    {
                        if (!visit.MatchesRangeSearch(station, from, to)) continue;
                        trains.Add(train);
                    }
                }

                return trains;
            }
        }

        /// <summary>
        /// Snapshot of one train's schedule, motion, occupancy and vehicles, taken by the
        /// constructor and turned back into a train by Load.
        /// </summary>
        [Serializable]
        public class SavedTrainFull
        {
            private readonly string uuid;
            private readonly string reportingNumber;
            private readonly float maxSpeed;
            private readonly string origin;
            private readonly string destination;
            private readonly List<StationVisit.SavedStationVisit> scheduledVisits;
            private readonly bool prototype;
            private readonly TrainType? trainType;
            private readonly Contract.Contract.SavedContractReference contract;
            private readonly int? ordinalInContract;
            private readonly bool stableAtTerminus;
            private readonly int? waveOccurrenceFactor;
            private readonly bool initialized;
            private readonly TimeSpan? removalTime;
            private readonly bool disposed;
            private readonly List<StationVisit.SavedStationVisit> actualVisits;
            private readonly float targetSpeed;
            private readonly SavedNodeReference headsTowards;
            private readonly float headPosition;
            private readonly float currentSpeed;
            private readonly TimeSpan? notMovingSince;
            private readonly List<StopReason> stopReasons;
            private readonly bool reverseOnceStopped;
            private readonly bool stopAndReverse;
            private readonly int currentStopIndex;
            private readonly List<SavedNodeReference> occupiedNodes;
            private readonly List<SavedVehicle> savedVehicles;
            private readonly bool vehiclesInOriginalOrder;
            private readonly bool adHoc;
            private readonly bool noBrakingPenalization;
            private readonly Train.OperationMode operationMode;
            private readonly bool allVisitsOnTime;
            private readonly float distanceTravelled;
            private readonly TimeSpan enteredTime;
            private readonly string gameVersion;
            /// <summary>
            /// Excluded from serialization, so this reference exists only on snapshots built from a
            /// live train, not on ones read back from storage.
            /// </summary>
            [NonSerialized] [IgnoreDataMember] private readonly Train.Train original;

            private SavedTrainFull()
            {
            }

            public SavedTrainFull(Train.Train train)
            {
                uuid = train.Uuid;
                reportingNumber = train.ReportingNumber;
                maxSpeed = train.MaxSpeed;
                origin = train.Origin;
                destination = train.Destination;
                // ReSharper disable once RedundantEnumerableCastCall
                scheduledVisits = train.ScheduledVisits.Select(visit => new StationVisit.SavedStationVisit(visit))
                    .ToList();
                prototype = train.IsPrototype;
                trainType = train.TrainType;
                // Stays null for trains without a contract; Load then skips contract lookup.
                if (train.Contract != null) contract = new Contract.Contract.SavedContractReference(train.Contract);
                ordinalInContract = train.OrdinalInContract;
                stableAtTerminus = train.StableAtTerminus;
                waveOccurrenceFactor = train.WaveOccurrenceFactor;
                initialized = train.Initialized;
                removalTime = train.RemovalTime;
                disposed = train.Disposed;
                // Nodes are saved as name references and resolved back to nodes on load.
                headsTowards = train.HeadsTowards == null
                    ? null
                    : new SavedNodeNameReference(train.HeadsTowards);
                headPosition = train.HeadPosition;
                targetSpeed = train.TargetSpeed;
                stopReasons = new List<StopReason>(train.StopReasons);
                reverseOnceStopped = train.ReverseOnceStopped;
                stopAndReverse = train.StopAndReverse;
                currentStopIndex = train.CurrentStopIndex;
                // ReSharper disable once RedundantEnumerableCastCall
                actualVisits = train.ActualVisits.Select(stop => new StationVisit.SavedStationVisit(stop)).ToList();
                currentSpeed = train.CurrentSpeed;
                notMovingSince = train.NotMovingSince;
                occupiedNodes = train.OccupiedNodes.Select(node => new SavedNodeNameReference(node))
                    .OfType<SavedNodeReference>().ToList();
                savedVehicles = train.Vehicles.Select(vehicle => new SavedVehicle(vehicle)).ToList();
                vehiclesInOriginalOrder = train.VehiclesInOriginalOrder;
                adHoc = train.AdHoc;
                operationMode = train.OperationMode;
                allVisitsOnTime = train.AllVisitsOnTime;
                original = train;
                distanceTravelled = train.DistanceTravelled;
                enteredTime = train.EnteredTime;
                noBrakingPenalization = train.NoBrakingPenalization;
                gameVersion = train.gameVersion;
            }

            /// <summary>
            /// A train counts as on the board only if it was initialized and not disposed;
            /// SavedTrainRepository spawns only these.
            /// </summary>
            public bool OnBoard => initialized && !disposed;

            public Train.Train Load()
            {
                // ReSharper disable once RedundantEnumerableCastCall
                var visits = scheduledVisits.Select(savedVisit => savedVisit.Load()).ToList();
                var loadedVehicles = savedVehicles.Select(savedVehicle => savedVehicle.Load()).ToList();
                // Resolves the contract through the ContractController, so contracts must be
                // loaded before trains.
                var loadedContract = contract?.Load(Ctx.Deps.GameControllers.ContractController);
                var loadedHeadsTowards = headsTowards?.GetNode();
                // A track accessory that belongs to a TrackAccessoryContainer is replaced by its
                // container, so the train heads towards the container itself.
                if (loadedHeadsTowards is TrackAccessory
                    {
                        BelongsTo: TrackAccessoryContainer bumper
                    })
                {
                    loadedHeadsTowards = bumper;
                }

                // Worked out before construction, because the initializer sets TrainType from it.
                var newTrainType = DetermineTrainType(loadedContract);

                var train = new Train.Train(
                    uuid,
                    reportingNumber,
                    maxSpeed,
                    visits,
                    loadedVehicles,
                    vehiclesInOriginalOrder,
                    prototype,
                    loadedContract,
                    distanceTravelled,
                    waveOccurrenceFactor,
                    initialized)
                {
                    Origin = origin,
                    Destination = destination,
                    AdHoc = adHoc,
                    Contract = loadedContract,
                    TrainType = newTrainType,
                    OrdinalInContract = ordinalInContract,
                    Disposed = disposed,
                    StableAtTerminus = stableAtTerminus,
                    RemovalTime = removalTime,
                    Uuid = uuid,
                    HeadsTowards = (Point) loadedHeadsTowards,
                    HeadPosition = headPosition,
                    TargetSpeed = targetSpeed,
                    StopReasons = new HashSet<StopReason>(stopReasons),
                    ReverseOnceStopped = reverseOnceStopped,
                    StopAndReverse = stopAndReverse,
                    CurrentStopIndex = currentStopIndex,
                    ActualVisits = actualVisits.Select(stop => stop.Load()).ToList(),
                    CurrentSpeed = currentSpeed,
                    NotMovingSince = notMovingSince,
                    OperationMode = operationMode,
                    AllVisitsOnTime = allVisitsOnTime,
                    EnteredTime = enteredTime,
                    NoBrakingPenalization = noBrakingPenalization,
                    WaveOccurrenceFactor = waveOccurrenceFactor,
                    gameVersion = gameVersion,
                };

                // A saved EnteredTime of zero, on a train that has visits, falls back to the start
                // of the first scheduled visit.
                if (train.EnteredTime == TimeSpan.Zero && train.ScheduledVisits.Count > 0)
                {
                    train.EnteredTime = train.FirstScheduled.From;
                }

                // Only the first saved occupied node is used. The rest of the occupied span is
                // derived from it by the recalculation, which fires no enter events after a load.
                if (occupiedNodes.Count > 0)
                {
                    // The `as` cast yields null when the resolved node is not a Connection.
                    var recalculateFirstNode = occupiedNodes.First().GetNode() as Connection;
                    train.RecalculateOccupiedNodes(recalculateFirstNode, afterLoad: true);
                }

                return train;
            }

            /// <summary>
            /// Priority order: the saved type first, then the contract's type, then the first enum
            /// value whose configured prefix starts the reporting number, and COMMUTER as the last
            /// resort.
            /// </summary>
            private TrainType DetermineTrainType(Contract.Contract loadedContract)
            {
                if (trainType != null)
                {
                    return (TrainType) trainType;
                }

                if (loadedContract != null)
                {
                    return loadedContract.TrainType;
                }

                // Enum.GetValues returns the values sorted by their underlying numbers, so when
                // several prefixes match, the lowest value wins.
                var values = (TrainType[]) Enum.GetValues(typeof(TrainType));
                if (values.Any(HasPrefixOf))
                {
                    return values.First(HasPrefixOf);
                }

                return TrainType.COMMUTER;
            }

            /// <summary>
            /// Uses culture-sensitive string.StartsWith, since no StringComparison is given.
            /// </summary>
            private bool HasPrefixOf(TrainType trainType1)
            {
                return reportingNumber.StartsWith(TrainTypeConfig.Prefix(trainType1));
            }
        }

        /// <summary>
        /// Serializable wrapper that holds one SavedTrainFull per train in the repository.
        /// </summary>
        [Serializable]
        public class SavedTrainRepository
        {
            private readonly List<SavedTrainFull> savedTrains;

            private SavedTrainRepository()
            {
            }

            public SavedTrainRepository(ITrainRepository trainRepository)
            {
                savedTrains = trainRepository.Trains.Select(train => new SavedTrainFull(train)).ToList();
            }

            public void Load(ITrainRepository trainRepository, ITrainSpawnController gameControllerTrainSpawnController)
            {
                // Clearing first also clears the board objects of the trains currently in the
                // repository, before the saved ones are rebuilt.
                trainRepository.Clear();
                // The Select is deferred, so no train is loaded until ForEach walks the sequence.
                savedTrains.Select(savedTrain =>
                    {
                        var train = savedTrain.Load();
                        // Spawning happens before AddLoadedTrain, so after-load callbacks and
                        // TrainAdded listeners see a train that is already on the board.
                        if (savedTrain.OnBoard)
                        {
                            gameControllerTrainSpawnController.SpawnLoadedTrain(train);
                        }

                        return train;
                    }).Where(Utils.ObjectUtils.NotNull)
                    .ForEach(trainRepository.AddLoadedTrain);
            }
        }
    }
}
