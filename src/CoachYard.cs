/*
 * Models a coach yard attached to a station, where trains are parked and later sent out again. It
 * tracks a signed count of stored trains per train type, along with per-type auto-dispatch
 * switches and lead times. Arrival and departure callbacks adjust the counts and refresh the board
 * view. The dispatch queries combine those counts and settings with the station's waiting reuse
 * trains and the state of the outlet track. SavedCoachYardState captures the counts and settings
 * and restores them onto a yard. When restoring, it also fills in missing entries and re-links the
 * yard with its station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game
{
    public class CoachYard : Connection, IConnectionBoundToStation, IConfigTransferable
    {
        /// <summary>
        /// Exposed through MaxDistanceFromStation, which is the member the bound-to-station
        /// interface reads.
        /// </summary>
        public const int MaxDistFromStation = 6;
        
        /// <summary>
        /// Lower bound applied to loaded AutoDispatchingAdvance values in SavedCoachYardState.Load.
        /// </summary>
        public static readonly TimeSpan MinimalAdvance = TimeSpan.FromMinutes(1);
        
        public BoardCoachYard BoardCoachYard;
        
        // TrainType -> Count
        // can be negative
        public Dictionary<TrainType, int> StoredTrainsCount = new Dictionary<TrainType, int>();

        /// <summary>
        /// Only the three dispatchable types have entries, so indexing with any other TrainType
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<TrainType, bool> AutoDispatchingEnabled = new Dictionary<TrainType, bool>
        {
            {TrainType.COMMUTER, false},
            {TrainType.URBAN, false},
            {TrainType.IC, false},
        };

        /// <summary>
        /// How long before a train's first scheduled departure it may be auto-dispatched; with the
        /// default 5 minutes, a train due at 08:00 qualifies from 07:55.
        /// </summary>
        public Dictionary<TrainType, TimeSpan> AutoDispatchingAdvance = new Dictionary<TrainType, TimeSpan>
        {
            {TrainType.COMMUTER, TimeSpan.FromMinutes(5)},
            {TrainType.URBAN, TimeSpan.FromMinutes(5)},
            {TrainType.IC, TimeSpan.FromMinutes(5)},
        };

        public override float Length => 1200f;

        /// <summary>
        /// Derived by adding 20000 to each coordinate of the board grid point, so (3, 4) yields
        /// (20003, 20004); this is the second entry of EndPointGridPoints.
        /// </summary>
        public Vector2 TrackEndGridPoint => new Vector2(20000 + BoardCoachYard.GridPoint.x, 20000 + BoardCoachYard.GridPoint.y);
        public override bool Discontinuity => true;
        
        public int MaxDistanceFromStation => MaxDistFromStation;
        
        private Station station;

        /// <summary>
        /// The setter also points the new station back at this yard, but it leaves a previous
        /// station's CoachYard untouched; SavedCoachYardState.Load clears that link itself.
        /// </summary>
        public Station Station
        {
            get => station;
            set
            {
                if (value != null)
                {
                    value.CoachYard = this;
                }
                station = value;
            }
        }

        /// <summary>
        /// Single throws unless the entry has exactly one Track among its connections.
        /// </summary>
        public Track Outlet => Entry.Connections.OfType<Track>().Single();

        public CoachYardEntry entry;

        /// <summary>
        /// Found lazily on first access and cached; Destroy resets the cache. FindEntry's
        /// SingleOrDefault gives null when no endpoint is a CoachYardEntry and throws when there
        /// are several.
        /// </summary>
        public CoachYardEntry Entry
        {
            get
            {
                if (entry == null)
                {
                    entry = FindEntry();
                }
                return entry;
            }
        }

        private CoachYardEntry FindEntry()
        {
            return EndPoints.OfType<CoachYardEntry>().SingleOrDefault();
        }

        /// <summary>
        /// Because counts can go negative, a yard holding -1 of a type is not Empty.
        /// </summary>
        public bool Empty => StoredTrainsCount.All(pair => pair.Value == 0);

        public override string GetNamePrefix()
        {
            return "Coach Yard";
        }


        private Vector2[] endPointGridPoints;

        public override Vector2[] EndPointGridPoints => endPointGridPoints;

        public override BoardConnection BoardConnection => BoardCoachYard;


        public CoachYard(BoardCoachYard boardCoachYard)
        {
            BoardCoachYard = boardCoachYard;
            boardCoachYard.CoachYard = this;
            endPointGridPoints = new[] {boardCoachYard.GridPoint, TrackEndGridPoint};
            // Speeds itself is not defined here; this selects its last index.
            MaxSpeedIdx = Speeds.Count - 1;
            // Seeds a zero count for every TrainType value, including types that have no
            // auto-dispatch entries.
            foreach (var trainType in (TrainType[]) Enum.GetValues(typeof(TrainType)))
            {
                StoredTrainsCount[trainType] = 0;
            }
        }
        
        /// <summary>
        /// Checks run in order: with no station, or with balanced stabling, the result is BALANCED.
        /// If commuter stabling is negative while at most one commuter is stored, the result is
        /// CRITICALLY_IMBALANCED, and the same holds for IC. Every other case, including an
        /// urban-only shortfall, is IMBALANCED.
        /// </summary>
        public Balance Balance
        {
            get
            {
                if (Station == null)
                {
                    return Balance.BALANCED;
                }
                if (Station.ContractBalances.IsStablingBalanced)
                {
                    return Balance.BALANCED;
                }
                // commuter is imbalanced from the start
                if ((Station.ContractBalances.Stabling[TrainType.COMMUTER] < 0) && (StoredTrainsCount[TrainType.COMMUTER] <= 1))
                {
                    return Balance.CRITICALLY_IMBALANCED;
                }
                // IC can get either by creating a logistics contract (one removes one created, two creates two, ...), or by using the coach yard default storage from the start
                if ((Station.ContractBalances.Stabling[TrainType.IC] < 0) && StoredTrainsCount[TrainType.IC] <= 1)
                {
                    return Balance.CRITICALLY_IMBALANCED;
                }
                return Balance.IMBALANCED;
            }
        }

        public void WholeTrainArrived(Train.Train train)
        {
            // Skips the increment only when the contract is URBAN and REJECTED; a train without a
            // contract yields null for both checks, so it is counted. The count is keyed by the
            // train's own TrainType rather than the contract's.
            if ((train.Contract?.TrainType != TrainType.URBAN) || (train.Contract?.Status != ContractStatus.REJECTED)) {
                StoredTrainsCount[train.TrainType]++;
            }

            // Without game controllers there is no board UI to refresh; the count change above has
            // already been applied.
            if (Ctx.Deps.GameControllers == null)
            {
                // we don't need UI refresh (probably, we are in unit-test environment)
                return;
            }
            BoardCoachYard.Refresh();
        }

        public void TrainHeadDeparted(Train.Train train)
        {
            // No lower bound is enforced here, so departures beyond the stored number drive the
            // count negative.
            StoredTrainsCount[train.TrainType]--;
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }
            BoardCoachYard.Refresh();
        }


        public override ISavedNodeState GetSavedState()
        {
            return new SavedCoachYardState(this);
        }

        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            // Stop reasons from the base class take precedence over the yard-specific rules below.
            var baseResult = base.ShallTrainStopHere(train, previousNode);
            if (baseResult != StopReason.NoStop)
            {
                return baseResult;
            }
            if (train.Tail is CoachYard)
            {
                // the train is already stored here
                return StopReason.NoStop;
            }

            bool prototypeTrain = train.IsPrototype;
            // When the train can exit the board, commuters stop at the track end and every other
            // type passes through. When it cannot, prototypes report an unfinished trial and the
            // others report an incomplete schedule.
            bool tailEmpty = train.CanExitBoard;
            return tailEmpty switch
            {
                true => train.TrainType switch
                {
                    TrainType.COMMUTER => StopReason.TrackEnd,
                    TrainType.IC => StopReason.NoStop,
                    _ => StopReason.NoStop
                },
                false when prototypeTrain => StopReason.UnfinishedTrial,
                false when !prototypeTrain => StopReason.IncompleteSchedule
            };
        }

        /// <summary>
        /// Disposal requires the whole train to be inside this yard (head and tail both here) and
        /// its heading to be away from the entry; a train heading back to the entry is about to
        /// leave and is kept.
        /// </summary>
        public override bool ShallDisposeTrain(Train.Train train)
        {
            if (train.Head != this)
            {
                return false;
            }
            if (train.Head != train.Tail)
            {
                return false;
            }
            if (train.HeadsTowards is CoachYardEntry)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first train in Station.ReuseWaitingTrains whose type is enabled, has a
        /// stored count above zero and has reached its advance window. Returns null if no train
        /// qualifies or if every type is disabled.
        /// </summary>
        public Train.Train TrainToAutoDispatch(TimeSpan currentTime)
        {
            // Returns null when the train is of another type, so only a non-null answer counts as
            // a verdict for dispatchedType.
            bool? ShallDispatch(Train.Train train, TrainType dispatchedType)
            {
                if (train.TrainType != dispatchedType)
                {
                    return null;
                }
                if (!AutoDispatchingEnabled[dispatchedType])
                {
                    return false;
                }
                if (StoredTrainsCount[dispatchedType] <= 0)
                {
                    return false;
                }

                TimeSpan advance = AutoDispatchingAdvance[dispatchedType];
                // For example, with From at 10:00 and a 5-minute advance, the train is due once
                // currentTime reaches 09:55.
                return train.FirstScheduled.From - advance <= currentTime;
            }
            
            if (!AutoDispatchingEnabled[TrainType.COMMUTER] &&
                !AutoDispatchingEnabled[TrainType.URBAN] &&
                !AutoDispatchingEnabled[TrainType.IC])
            {
                return null;
            }

            // Each flag is cleared once a train of that type gets a negative verdict. When all
            // three are cleared, the loop stops early even if later trains remain unexamined.
            bool commuterIteration = true;
            bool urbanIteration = true;
            bool icIteration = true;
            
            foreach (Train.Train waitingTrain in Station.ReuseWaitingTrains)
            {
                var shallTrainDispatchCommuter = ShallDispatch(waitingTrain, TrainType.COMMUTER);
                if (shallTrainDispatchCommuter == true)
                {
                    return waitingTrain;
                }
                if (shallTrainDispatchCommuter != null)
                {
                    commuterIteration = false;
                }

                var shallTrainDispatchUrban = ShallDispatch(waitingTrain, TrainType.URBAN);
                if (shallTrainDispatchUrban == true)
                {
                    return waitingTrain;
                }
                if (shallTrainDispatchUrban != null)
                {
                    urbanIteration = false;
                }
                
                var shallTrainDispatchFreight = ShallDispatch(waitingTrain, TrainType.IC);
                if (shallTrainDispatchFreight == true)
                {
                    return waitingTrain;
                }
                if (shallTrainDispatchFreight != null)
                {
                    icIteration = false;
                }

                if (!commuterIteration && !urbanIteration && !icIteration)
                {
                    return null;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Shared by the dispatch checks and FillInspectedCoachYards: a type is eligible only when
        /// it is enabled and at least one train of it is stored.
        /// </summary>
        private bool IsAutoDispatchingPossible(TrainType trainType)
        {
            if (!AutoDispatchingEnabled[trainType])
            {
                return false;
            }
            if (StoredTrainsCount[trainType] <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The train might not be stored here at the moment. Then returns false.
        /// </summary>
        public bool? IsTrainToDispatch(Train.Train train, TimeSpan currentTime)
        {
            bool IsTrainToDispatchByType(TrainType trainType)
            {
                if (trainType != train.TrainType)
                {
                    return false;
                }
                if (!IsAutoDispatchingPossible(trainType))
                {
                    return false;
                }
                if (train.FirstScheduled.From > currentTime + AutoDispatchingAdvance[trainType])
                {
                    return false;
                }
                // Unlike TrainToAutoDispatch, this also requires the outlet track to be
                // unallocated.
                return Outlet.AllocationState == State.Free;
            }

            if (train.Contract?.IsReuseType != true)
            {
                // Scenario CoachYard support is not now solved
                return null;
            }
            if ((train.TrainType != TrainType.COMMUTER) && (train.TrainType != TrainType.URBAN) && (train.TrainType != TrainType.IC))
            {
                return null;
            }
            if (train.IsPrototype)
            {
                return null;
            }

            // At most one of these three checks can match, because each first compares its type
            // with the train's type.
            if (IsTrainToDispatchByType(TrainType.COMMUTER))
            {
                return true;
            }
            if (IsTrainToDispatchByType(TrainType.URBAN))
            {
                return true;
            }
            if (IsTrainToDispatchByType(TrainType.IC))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Rebuilds both output collections from scratch. inspectedCoachYardsByTrainType must
        /// already hold sets for all three types. A yard appears in every set whose type it could
        /// auto-dispatch, and stationToCoachYard keeps the last yard seen for each station.
        /// </summary>
        public static void FillInspectedCoachYards(IEnumerable<CoachYard> sourceCoachYards,
            Dictionary<TrainType, HashSet<CoachYard>> inspectedCoachYardsByTrainType,
            Dictionary<Station, CoachYard> stationToCoachYard)
        {
            inspectedCoachYardsByTrainType[TrainType.COMMUTER].Clear();
            inspectedCoachYardsByTrainType[TrainType.URBAN].Clear();
            inspectedCoachYardsByTrainType[TrainType.IC].Clear();
            stationToCoachYard.Clear();
            foreach (CoachYard coachYard in sourceCoachYards)
            {
                if (coachYard.IsAutoDispatchingPossible(TrainType.COMMUTER))
                {
                    inspectedCoachYardsByTrainType[TrainType.COMMUTER].Add(coachYard);
                    stationToCoachYard[coachYard.Station] = coachYard;
                }
                if (coachYard.IsAutoDispatchingPossible(TrainType.URBAN))
                {
                    inspectedCoachYardsByTrainType[TrainType.URBAN].Add(coachYard);
                    stationToCoachYard[coachYard.Station] = coachYard;
                }
                if (coachYard.IsAutoDispatchingPossible(TrainType.IC))
                {
                    inspectedCoachYardsByTrainType[TrainType.IC].Add(coachYard);
                    stationToCoachYard[coachYard.Station] = coachYard;
                }
            }
        }
        
        public static bool AreCoachYardsToInspect(Dictionary<TrainType, HashSet<CoachYard>> coachYardsByTrainType)
        {
            return coachYardsByTrainType[TrainType.COMMUTER].Count > 0
                   || coachYardsByTrainType[TrainType.URBAN].Count > 0
                   || coachYardsByTrainType[TrainType.IC].Count > 0;
        }

        /// <summary>
        /// Ordered by instant, then by change; at equal instants a -1 sorts before a +1, so a
        /// departure is counted before a simultaneous arrival.
        /// </summary>
        private class TrainNumberChange : IComparable<TrainNumberChange>
        {
            private readonly TimeSpan instant;
            public readonly int change;

            public TrainNumberChange(TimeSpan instant, int change)
            {
                this.instant = instant;
                this.change = change;
            }

            public int CompareTo(TrainNumberChange other)
            {
                if (ReferenceEquals(this, other))
                {
                    return 0;
                }

                if (ReferenceEquals(null, other))
                {
                    return 1;
                }

                var instantComparison = instant.CompareTo(other.instant);
                if (instantComparison != 0)
                {
                    return instantComparison;
                }
                
                return change.CompareTo(other.change);
            }
        }

        /// <summary>
        /// Sets each type's stored count to the largest shortage the schedule would cause if the
        /// yard started empty and every train ran on time. Departures from this station remove one
        /// train, and arrivals add one a minute after their last stop ends.
        /// </summary>
        public void InitEnoughTrains(IEnumerable<Train.Train> trains)
        {
            TimeSpan extraAdvance = TimeSpan.FromMinutes(1);   // we need the instant when enough train is there
            // (we count with everything arrive "on time", hence "enough" lowers if there are trains with delay)
            var trainNumberChanges = new Dictionary<TrainType, List<TrainNumberChange>>()
            {
                {TrainType.COMMUTER, new List<TrainNumberChange>()},
                {TrainType.URBAN, new List<TrainNumberChange>()},
                {TrainType.IC, new List<TrainNumberChange>()},
            };

            foreach (var train in trains)
            {
                // Types outside COMMUTER, URBAN and IC are left with their current stored count.
                if (!trainNumberChanges.ContainsKey(train.TrainType))
                {
                    continue;
                }

                List<TrainNumberChange> trainChangesOfType = trainNumberChanges[train.TrainType];

                // A train whose first and last stops are both this station contributes both a -1
                // and a +1.
                if (Station.Equals(train.FirstScheduled?.Station))
                {
                    trainChangesOfType.Add(new TrainNumberChange(train.FirstScheduled.From, -1));
                }

                if (Station.Equals(train.LastScheduled?.Station))
                {
                    trainChangesOfType.Add(new TrainNumberChange(train.LastScheduled.To + extraAdvance, +1));
                }
            }

            foreach (KeyValuePair<TrainType,List<TrainNumberChange>> trainNumberChangeByType in trainNumberChanges)
            {
                TrainType trainType = trainNumberChangeByType.Key;
                List<TrainNumberChange> trainNumberChangesOfType = trainNumberChangeByType.Value;
                trainNumberChangesOfType.Sort();
                int currentNumber = 0;
                int min = 0;
                // Example: departures at 08:00 and 09:00 and an arrival ending at 08:30 (recorded
                // at 08:31) give running totals -1, 0, -1. The minimum is -1, so one train is
                // stored.
                foreach (TrainNumberChange trainChange in trainNumberChangesOfType)
                {
                    currentNumber += trainChange.change;
                    min = Math.Min(currentNumber, min);   // want to find the max "shortage"
                }
                StoredTrainsCount[trainType] = -min;
            }
        }


        /// <summary>
        /// Copies only the dispatch settings; stored counts and the station link remain with the
        /// target yard. The savedState must be a SavedCoachYardState, otherwise the cast throws.
        /// </summary>
        public void PasteConfig(ISavedNodeState savedState)
        {
            var coachYardState = ((SavedCoachYardState) savedState);
            // deep copy dictionaries
            AutoDispatchingEnabled = new Dictionary<TrainType, bool>(coachYardState.AutoDispatchingEnabled);
            AutoDispatchingAdvance = new Dictionary<TrainType, TimeSpan>(coachYardState.AutoDispatchingAdvance);
        }

        public bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedCoachYardState;
        }

        public IEnumerable<IConfigTransferable> NeighboursForConfigPaste()
        {
            // no neighbours change on config change
            return null;
        }


        public override void Destroy()
        {
            base.Destroy();
            // Clears the cached entry so that a later Entry access searches the endpoints again.
            entry = null;
        }
    }
    
    
    [Serializable]
    public class SavedCoachYardState : SavedConnectionState
    {
        public Dictionary<TrainType, int> StoredTrainsCount;

        public Dictionary<TrainType, bool> AutoDispatchingEnabled;

        public Dictionary<TrainType, TimeSpan> AutoDispatchingAdvance;

        public SavedStationReference Station;

        // serialization constructor
        private SavedCoachYardState()
        {
        }

        /// <summary>
        /// Stores references to the yard's own dictionaries rather than copies, so later changes to
        /// the yard show up in this state until it is serialized.
        /// </summary>
        public SavedCoachYardState(CoachYard coachYard) : base(coachYard)
        {
            StoredTrainsCount = coachYard.StoredTrainsCount;
            AutoDispatchingEnabled = coachYard.AutoDispatchingEnabled;
            AutoDispatchingAdvance = coachYard.AutoDispatchingAdvance;
            Station = new SavedStationReference(coachYard.Station);
        }
        
        /// <summary>
        /// A null StoredTrainsCount means no yard data was saved, so only the base state is
        /// applied. Otherwise the saved dictionaries replace the yard's own. Advances below
        /// MinimalAdvance are raised to it, and missing URBAN entries get defaults of 0, disabled,
        /// and 5 minutes.
        /// </summary>
        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);
            if (toNode is not CoachYard coachYard)
            {
                return;
            }
            
            if (StoredTrainsCount == null) // see RealizeScenarioTest.TestStartingSimulationFromScenario()
            {
                // no state saved
                return;
            }
            coachYard.StoredTrainsCount = StoredTrainsCount;
            coachYard.AutoDispatchingEnabled = AutoDispatchingEnabled;
            coachYard.AutoDispatchingAdvance = AutoDispatchingAdvance;
            // ToList materializes the matches first so the dictionary can be modified inside the
            // loop.
            foreach (KeyValuePair<TrainType,TimeSpan> kvp in coachYard.AutoDispatchingAdvance.Where(kvp => kvp.Value < CoachYard.MinimalAdvance).ToList())
            {
                // "upgrade" old saved minimum from 30 seconds to one minute
                coachYard.AutoDispatchingAdvance[kvp.Key] = CoachYard.MinimalAdvance;
            }
            if (!coachYard.StoredTrainsCount.ContainsKey(TrainType.URBAN))
            {
                // "upgrade" -- new train type must be inserted into old saved dictionaries
                coachYard.StoredTrainsCount[TrainType.URBAN] = 0;
            }
            if (!coachYard.AutoDispatchingEnabled.ContainsKey(TrainType.URBAN))
            {
                coachYard.AutoDispatchingEnabled[TrainType.URBAN] = false;
            }
            if (!coachYard.AutoDispatchingAdvance.ContainsKey(TrainType.URBAN))
            {
                coachYard.AutoDispatchingAdvance[TrainType.URBAN] = TimeSpan.FromMinutes(5);
            }
            
            if (Station == null) // see RealizeScenarioTest.TestStartingSimulationFNotInLastStationFromScenario
            {
                return;
            }
            // If the loaded station matches the current one, only its back-reference is
            // reasserted. Otherwise the yard is moved to the new station, and the old station is
            // unlinked if it still pointed at this yard.
            Station oldStation = coachYard.Station;
            Station newStation = Station.Load();
            if (oldStation != null && Equals(newStation, oldStation))
            {
                oldStation.CoachYard = coachYard;
            }
            else
            {
                coachYard.Station = newStation;
                if (Equals(oldStation?.CoachYard, coachYard))
                {
                    oldStation.CoachYard = null;
                }
            }
        }
    }
}
