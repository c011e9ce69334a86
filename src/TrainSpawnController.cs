/*
 * Puts trains onto the board from the timetable, from contracts, from coach yards and by manual
 * acceptance, and takes them off again. Each automatic entry point tries SpawnIfPossible first; a
 * train that cannot be placed is announced as waiting and kept in WaitingToSpawnList, which
 * mirrors it into its first scheduled station's WaitingTrains until SpawnWaiting or a manual or
 * coach-yard dispatch places it. Every placement ends in SpawnTrain, which builds the board
 * object, records the train in trainsOnBoard and removes it from the timetable. Disposal detaches
 * a train at once but only drops it from trainsOnBoard in LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Controller;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game
{
    public class TrainSpawnController : AbstractController, ITrainSpawnController
    {
        /// <summary>
        /// Holds trains that could not be placed yet; adding and removing also updates the
        /// WaitingTrains list of each train's first scheduled station, so both views stay in step.
        /// </summary>
        public class WaitingToSpawnList
        {
            public readonly List<Train.Train> Trains = new List<Train.Train>();

            public void Remove(Train.Train train)
            {
                Trains.Remove(train);
                // The null-conditional lets a train whose first stop has no station leave the list
                // without a station update.
                train.FirstScheduled.Station?.WaitingTrains.Remove(train);
            }

            public IEnumerable<Train.Train> RemoveWaitingByContract(Contract.Contract contract)
            {
                // Matches are copied with ToList first, so RemoveAll and the station updates work
                // on a fixed set rather than a query over the list being changed; Equals also
                // copes with a null contract.
                List<Train.Train> removed = Trains.Where(t => Equals(t.Contract, contract)).ToList();
                Trains.RemoveAll(removed.Contains);
                removed.ForEach((train) => train.FirstScheduled.Station.WaitingTrains.Remove(train));
                return removed;
            }

            public void Add(Train.Train train)
            {
                Trains.Add(train);
                train.FirstScheduled.Station.WaitingTrains.Add(train);
            }

            public void Add(IEnumerable<Train.Train> toAdd)
            {
                Trains.AddRange(toAdd);

                Trains
                    .GroupBy(train => (train.FirstScheduled.Station))
                    .ForEach((trainsByStation) => trainsByStation.Key.WaitingTrains.AddRange(trainsByStation));
            }

            public void Clear()
            {
                // Stations are reached only through the trains, so their lists must be emptied
                // before Trains is cleared; afterwards nothing would lead to them.
                Trains.Select(train => train.FirstScheduled.Station)
                    .Distinct()
                    .ForEach((station) => station.WaitingTrains.Clear());
                Trains.Clear();
            }
            
            /// <summary>
            /// Having a public GetEnumerator is enough for foreach to iterate this class, as
            /// SpawnWaiting does, without implementing IEnumerable.
            /// </summary>
            public IEnumerator<Train.Train> GetEnumerator()
            {
                return Trains.GetEnumerator();
            }
        }
        
        public Board.BoardTrain TrainPrefab;
        public ScrollText ScrollTextPrefab;
        /// <summary>
        /// Shown at the yard entry when the outlet is not free.
        /// </summary>
        public CachedLocalizedString LsCoachYardOutletOccupied;
        /// <summary>
        /// Shown at the yard entry when the yard stores no train of the requested type.
        /// </summary>
        public CachedLocalizedString LsCannotDispatch;
        /// <summary>
        /// Returns the live list, not a copy, so callers see and can change the controller's own
        /// state.
        /// </summary>
        public List<Train.Train> TrainsOnBoard => trainsOnBoard;
        public List<Train.Train> WaitingTrains => waitingToSpawn.Trains;
        public WaitingToSpawnList WaitingToSpawn => waitingToSpawn;

        private readonly List<Train.Train> trainsOnBoard = new List<Train.Train>();
        private readonly WaitingToSpawnList waitingToSpawn = new WaitingToSpawnList();
        /// <summary>
        /// Trains disposed this frame; trainsOnBoard is left unchanged until LateUpdate, so
        /// DisposeTrain may be called while something enumerates trainsOnBoard.
        /// </summary>
        private readonly List<Train.Train> toDispose = new List<Train.Train>();

        /// <summary>
        /// Per train type, the coach yards that AutoDispatchFromCoachYard still considers; a yard
        /// is dropped from its type's set once it declines a train of that type.
        /// </summary>
        private Dictionary<TrainType, HashSet<CoachYard>> inspectedCoachYardsByTrainType =
            new Dictionary<TrainType, HashSet<CoachYard>>();

        /// <summary>
        /// Filled together with the sets above and used to find the yard serving a train's first
        /// scheduled station.
        /// </summary>
        private Dictionary<Station, CoachYard> stationToCoachYard = new Dictionary<Station, CoachYard>();

        protected override void Awake()
        {
            base.Awake();

            // Only these three types get a set, so AutoDispatchFromCoachYard skips trains of any
            // other type at its ContainsKey check.
            inspectedCoachYardsByTrainType[TrainType.COMMUTER] = new HashSet<CoachYard>();
            inspectedCoachYardsByTrainType[TrainType.URBAN] = new HashSet<CoachYard>();
            inspectedCoachYardsByTrainType[TrainType.IC] = new HashSet<CoachYard>();
        }

        /// <summary>
        /// Station WaitingTrains are emptied through waitingToSpawn.Clear; trains queued in
        /// toDispose are not touched.
        /// </summary>
        public void Clear()
        {
            waitingToSpawn.Clear();
            trainsOnBoard.Clear();
        }
        
        void LateUpdate()
        {
            foreach (Train.Train train in toDispose)
            {
                trainsOnBoard.Remove(train);
            }

            toDispose.Clear();
        }

        public void SpawnFromTimetable()
        {
            // Takes at most one train per call; null means nothing is due at the current time.
            Train.Train newTrain = Deps.Timetable.RetrieveAndRemoveNextTrainToPrepare(
                Deps.GameControllers.TimeController.CurrentTime);
            if (newTrain == null)
            {
                return;
            }

            // Starts the train's idle time now, whether it is placed at once or has to wait.
            newTrain.NotMovingSince = Deps.GameControllers.TimeController.CurrentTime;
            if (SpawnIfPossible(newTrain))
            {
                return;
            }

            Deps.EventManager.TriggerTrainWaiting(newTrain);
            waitingToSpawn.Add(newTrain);
        }

        /// <summary>
        /// Dispatches at most one train per call, walking the scheduled trains from the last index
        /// to the first (Count 5 gives 4, 3, 2, 1, 0). For each yard answer: null leaves everything
        /// as is, true spawns the train and ends the call, false removes that yard from the train
        /// type's set, and the loop stops as soon as AreCoachYardsToInspect reports false for the
        /// sets.
        /// </summary>
        public void AutoDispatchFromCoachYard()
        {
            // Must run before the loop so the sets and station map reflect the current yards.
            CoachYard.FillInspectedCoachYards(Deps.NodeRepository.GetCoachYards(), inspectedCoachYardsByTrainType,
                stationToCoachYard);
            List<Train.Train> scheduledTrains = Deps.Timetable.GetScheduledTrainsNoCopy();

            TimeSpan now = Deps.GameControllers.TimeController.CurrentTime;
            for (int i = scheduledTrains.Count - 1; i >= 0; i--)
            {
                if (!CoachYard.AreCoachYardsToInspect(inspectedCoachYardsByTrainType))
                {
                    return;
                }

                Train.Train train = scheduledTrains[i];
                Station station = train.FirstScheduled.Station;
                if (!stationToCoachYard.ContainsKey(station))
                {
                    continue;
                }

                CoachYard coachYard = stationToCoachYard[station];
                // A yard whose entry has one connection or fewer cannot let a train out, so this
                // train is skipped and the next one is tried.
                if (coachYard.Entry.Connections.Count <= 1)
                {
                    continue;
                }

                bool? dispatchResult = coachYard.IsTrainToDispatch(train, now);
                if (dispatchResult != null)
                {
                    if (dispatchResult.Value)
                    {
                        SpawnTrainInCoachYard(train, coachYard, false);
                        return;
                    }

                    if (!inspectedCoachYardsByTrainType.ContainsKey(train.TrainType))
                    {
                        continue;
                    }

                    inspectedCoachYardsByTrainType[train.TrainType].Remove(coachYard);
                }
            }
        }

        /// <summary>
        /// Contract trains of reuse type may only leave their station's coach yard, and need the
        /// yard to answer exactly true, since null and false both fail the != true test. Any other
        /// train, including one with no contract, needs its station to auto-accept and its
        /// scheduled platform to accept a train.
        /// </summary>
        private bool SpawnIfPossible(Train.Train newTrain)
        {
            if (newTrain.Contract?.IsReuseType ?? false)
            {
                CoachYard coachYard = newTrain.FirstScheduled.Station.CoachYard;
                if (coachYard == null || coachYard.Entry.Connections.Count <= 1)
                {
                    return false;
                }

                if (coachYard.IsTrainToDispatch(newTrain, MainControllerHolder.Current.GetCurrentTime()) != true)
                {
                    return false;
                }

                SpawnTrainInCoachYard(newTrain, coachYard, false);
                return true;
            }

            Station scheduledStation = newTrain.FirstScheduled.Station;
            // The as cast yields null both when no platform is scheduled and when its connection
            // is not a PlatformConnection, and either case fails the check below.
            var scheduledTrack = newTrain.FirstScheduled.Platform?.Connection as PlatformConnection;
            if (!scheduledStation.AutoAccept || scheduledTrack == null || !scheduledTrack.CanAcceptTrain())
            {
                return false;
            }

            SpawnTrain(newTrain, scheduledTrack);
            return true;
        }

        public void TrainFromContract(Contract.Contract contract)
        {
            // The prototype is registered in the train repository before any placement attempt, so
            // it is known there even if it only waits.
            Deps.TrainRepository.AddTrain(contract.Prototype);
            contract.Prototype.NotMovingSince = Deps.GameControllers.TimeController.CurrentTime;
            if (SpawnIfPossible(contract.Prototype))
            {
                return;
            }

            Deps.EventManager.TriggerTrainWaiting(contract.Prototype);
            waitingToSpawn.Add(contract.Prototype);
        }

        /// <summary>
        /// trackNr indexes the first scheduled station's Tracks; if that track is not Free nothing
        /// happens and the train stays waiting.
        /// </summary>
        public void SpawnManuallyAcceptedTrainInStation(Train.Train train, int trackNr)
        {
            Track assignedTrack = train.FirstScheduled.Station.Tracks[trackNr];
            if (assignedTrack.AllocationState != Node.State.Free)
            {
                return;
            }

            waitingToSpawn.Remove(train);
            Deps.EventManager.TriggerManuallyAcceptedTrainInStation(train);
            SpawnTrain(train, assignedTrack);
        }

        /// <summary>
        /// Checks run in order: entry connections, a free outlet, then at least one stored train of
        /// the type, and the last two show a scroll text at the entry point on failure. Ad-hoc
        /// trains stay out of the waiting list handling; others are removed from it before
        /// SpawnTrain.
        /// </summary>
        public void SpawnTrainInCoachYard(Train.Train train, CoachYard coachYard, bool pushing)
        {
            if (coachYard.Entry.Connections.Count <= 1)
            {
                return;
            }

            if (coachYard.Outlet.AllocationState != Node.State.Free)
            {
                ScrollText.ShowText(ScrollTextPrefab, LsCoachYardOutletOccupied, coachYard.Entry.GridPoint);
                return;
            }

            if (coachYard.StoredTrainsCount[train.TrainType] < 1)
            {
                ScrollText.ShowText(ScrollTextPrefab, LsCannotDispatch, coachYard.Entry.GridPoint);
                return;
            }

            // Reversing changes the vehicle order in place, so it happens only after the checks
            // above have passed.
            if (pushing && !train.LocoPushing)
            {
                // Reverses the vehicle order only when a pushing dispatch is asked for and the
                // loco is not already pushing.
                train.Vehicles.Reverse();
            }

            if (!train.AdHoc)
            {
                waitingToSpawn.Remove(train);
            }

            SpawnTrain(train, coachYard);
        }

        public void SpawnWaiting()
        {
            if (waitingToSpawn == null)
            {
                return;
            }

            Train.Train foundTrain = null;
            // Places at most one waiting train per call, the first in list order that
            // SpawnIfPossible accepts.
            foreach (Train.Train train in waitingToSpawn)
            {
                if (SpawnIfPossible(train))
                {
                    foundTrain = train;
                    break;
                }
            }

            if (foundTrain != null)
            {
                // The removal waits until after the loop because changing a List while foreach
                // runs over it throws.
                waitingToSpawn.Remove(foundTrain);
            }
        }

        public void DisposeTrain(Train.Train train)
        {
            // Nodes are detached before the occupied list is cleared; clearing first would leave
            // no nodes to detach from.
            train.OccupiedNodes.ForEach((node) => node.RemoveTrain(train));
            train.ClearOccupiedNodes();
            train.Disposed = true;
            toDispose.Add(train);
            if (train.BoardTrain != null)
            {
                // Unity destroys the board object at the end of the frame, while the train itself
                // stays in trainsOnBoard until LateUpdate.
                UnityEngine.Object.Destroy(train.BoardTrain.gameObject);
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainDisposed, train);
        }

        private static bool CanSpawnTrainOn(Connection track)
        {
            return track != null && track.Active && track.AllocationState == Node.State.Free;
        }

        /// <summary>
        /// The board object is built and bound before InitTrain, the train is recorded and dropped
        /// from the timetable, then moved by 0.001 before TrainSpawned is raised with the track it
        /// was put on.
        /// </summary>
        public void SpawnTrain(Train.Train train, Connection trackToPut)
        {
            Board.BoardTrain boardTrain = CreateBoardTrain(train);
            train.InitTrain(trackToPut, boardTrain);
            trainsOnBoard.Add(train);
            Deps.Timetable.RemoveSpawnedTrain(train);
            train.Move(0.001f);
            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainSpawned, train, trackToPut);
        }

        /// <summary>
        /// For a train whose position already exists: it gets a board object and joins
        /// trainsOnBoard, without timetable removal, movement or a spawn event.
        /// </summary>
        public void SpawnLoadedTrain(Train.Train train)
        {
            Board.BoardTrain boardTrain = CreateBoardTrain(train);
            train.InitPreexistingTrain(boardTrain);
            trainsOnBoard.Add(train);
        }

        public Board.BoardTrain CreateBoardTrain(Train.Train train)
        {
            // Created as a child of the game board with worldPositionStays false, so the prefab
            // keeps its local placement.
            Board.BoardTrain boardTrain =
                Instantiate(TrainPrefab, Deps.GameBoard.Transform, false);
            // Reporting number 123 gives the object name Train:123.
            boardTrain.name = "Train:" + train.ReportingNumber;
            boardTrain.Train = train;
            boardTrain.TrackOverlay.BoardTrain = boardTrain;
            train.BoardTrain = boardTrain;
            boardTrain.GetComponentInChildren<BoardTrainSounds>().Train = train;
            return boardTrain;
        }

        public IEnumerable<Train.Train> RemoveWaitingByContract(Contract.Contract contract)
        {
            // The returned trains are already removed, because the list method materializes them.
            return waitingToSpawn.RemoveWaitingByContract(contract);
        }

        public Train.Train SpawnFreeLocomotive(Track nextTo, RailroadDirection inDirection)
        {
            // Going East the signal is at the far end, EndPoints[1]; otherwise it is at
            // EndPoints[0].
            var semaphore = (inDirection == RailroadDirection.East ? nextTo.EndPoints[1] : nextTo.EndPoints[0]) as Semaphore;
            if (semaphore == null)
            {
                return null;
            }

            // From the signal, the interlocking's possible destinations are filtered to tracks;
            // the first one with shunting signals at both ends is taken.
            Track multiTrack = Deps.GameControllers.Interlocking.GetPossibleDestinations(semaphore, false, false, false)
                .OfType<Track>()
                .FirstOrDefault((t) =>
                {
                    // A track fails if either end point is not a semaphore or is a semaphore of
                    // another type.
                    var ss = t.EndPoints[0] as Semaphore;
                    if (ss == null || ss.Type != Semaphore.SemaphoreType.Shunting)
                    {
                        return false;
                    }

                    var se = t.EndPoints[1] as Semaphore;
                    if (se == null || se.Type != Semaphore.SemaphoreType.Shunting)
                    {
                        return false;
                    }

                    return true;
                });
            if (multiTrack == null)
            {
                Debug.Log("Unable to find unique shunting track for " + nextTo);
                return null;
            }

            // Returns whatever the train controller gives for that track; both earlier failures
            // return null instead.
            return Deps.GameControllers.TrainController.SpawnFreeLocomotive(multiTrack);
        }
    }
}
