/*
 * Runs every train on the board once per physics step while game time runs. For each train on the
 * board it first logs station arrivals, then releases trains whose stop has ended, then disposes
 * trains whose head node asks for it. After that, the spawn controller spawns and dispatches new
 * trains, and all trains move, merge on shunting tracks and raise not-moving reassurance events.
 * LogVisit and Depart share the train's LastVisited visit: LogVisit appends a visit with a
 * departure time, and Depart marks it departed once that time has passed. It also builds ad hoc
 * locomotive-only and typed trains, splits a locomotive off a train, and saves the waiting queue
 * and the locomotive counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Achievements;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.Railroad;
using Game.Contract;
using Game.Schedule;
using Game.Time;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game
{

    public class TrainController : AbstractController
    {

        /// <summary>
        /// Departure floor for a non-prototype train at a timed stop, so that a late arrival still
        /// dwells at least 30 seconds.
        /// </summary>
        public static readonly TimeSpan ShortestPossibleStop = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Fixed dwell for implicit stops, and the departure floor for prototype trains at timed
        /// stops.
        /// </summary>
        public static readonly TimeSpan DefaultStopDuration = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Source of the "Lo" reporting numbers; it is post-incremented by CreateLocomotiveTrain,
        /// reset by Clear and carried through SavedTrainController.
        /// </summary>
        private int locomotiveNumber;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // While time is paused nothing is logged, departed, spawned or moved, so schedules
            // cannot advance.
            if (!Deps.GameControllers.TimeController.IsTimeRunning())
            {
                return;
            }
            Tick();
        }

        private void Tick()
        {
            // Bookkeeping runs on positions from the previous step's MoveTrains, because movement
            // happens only later in this tick.
            foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
            {
                LogVisits(train);
                Depart(train);
                Dispose(train);
            }
            // Spawning comes after the per-train loop, so a train spawned here is not logged,
            // departed or disposed before the next tick.
            Deps.GameControllers.TrainSpawnController.SpawnWaiting();
            Deps.GameControllers.TrainSpawnController.AutoDispatchFromCoachYard();
            Deps.GameControllers.TrainSpawnController.SpawnFromTimetable();

            MoveTrains();
            MergeTrains();
            NotifyTrainsNotMoving();
        }

        public void Clear()
        {
            // Restarts locomotive numbering at Lo0.
            locomotiveNumber = 0;
            Deps.GameControllers.TrainSpawnController.Clear();
        }


        /// <summary>
        /// Uses two passes so that TrainPassedPoint listeners only fire after every train has
        /// already taken its step.
        /// </summary>
        private void MoveTrains()
        {
            foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
            {
                train.Move();
            }

            foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
            {
                if (train.ExitedPoint != null)
                {
                    Deps.EventManager.TriggerEvent(Deps.EventManager.TrainPassedPoint, train, train.ExitedPoint);
                }
            }
        }

        /// <summary>
        /// Decides whether the head counts as arriving at a station and then hands over to
        /// LogVisit.
        /// </summary>
        private void LogVisits(Train.Train train)
        {
            if (train.Head == null || train.Tail == null)
            {
                return;
            }

            // When head and tail differ, logging proceeds only if the head is a station Track no
            // longer than the train. Example: a 120-long train on a 100-long station track
            // proceeds, while an 80-long train spanning nodes returns.
            if (train.Head != train.Tail &&
                (!(train.Head is Track trackHead) || trackHead.Station == null || !(train.Length >= trackHead.Length)))
            {
                return;
            } // No logging until head is towing the entire train or is still inside a station

            // At least one of these must be pending: a scheduled unvisited stop for the head, or
            // an implicit one.
            StationVisit toBeVisitedNext = train.ScheduledUnvisited(train.Head);
            bool isImplicit = train.ImplicitUnvisited(train.Head);
            if (!isImplicit && toBeVisitedNext == null)
            {
                return;
            }

            // Train might be waiting at station - Schedule.NextStop==BoardTrain.SpawnPlatform) - from one of the AddVisit calls down below.
            // Head.enter event might fire again on the next Fixed Update, this is not intended behavior, because
            // we would like only the first entering within the FixedUpdate scope to be visually logged - i.e. animated.
            if (train.SameStationSameVisit(toBeVisitedNext?.Station))
            {
                return;
            }

            // When a visit is pending, the head is expected to be a Platform, and the cast relies
            // on that.
            LogVisit(train, (Platform)train.Head);
        }

        /// <summary>
        /// Builds a StationVisit for the platform's station, appends it to the train and raises
        /// StationVisitLogged. It uses the train's next scheduled visit only when that visit
        /// targets this same station.
        /// </summary>
        public void LogVisit(Train.Train train, Platform platform)
        {
            if (train.OperationMode == OperationMode.Shunting) return; // Cowardly avoiding station visits in shunting state.

            Station station = platform.Station;
            StationVisit toBeVisitedNext = train.NextStationVisit()?.Station == station ? train.NextStationVisit() : null;
            // The implicit check uses the platform's Connection, whereas LogVisits checks the head
            // node.
            bool isImplicit = train.ImplicitUnvisited(platform.Connection);
            if (toBeVisitedNext == null && !isImplicit)
            {
                Debug.Log("Destination not found in train schedule");
                return;
            }

            // A moving train is logged only for a scheduled non-stop visit. Stopping and implicit
            // visits wait until the speed reaches zero, so this method returns early on every tick
            // until the train halts.
            if (train.CurrentSpeed != 0)
            {
                // Log the visit only if scheduled as non-stop (requires halting until logging)
                if (isImplicit || !toBeVisitedNext.NonStop)
                {
                    return;
                }
            }

            // Prototype trains have their arrival passed through CeilToNextMinute with a zero
            // offset, while other trains record the exact current time.
            TimeSpan arrival = train.IsPrototype
                ? TimeController.CeilToNextMinute(Deps.GameControllers.TimeController.CurrentTime, TimeSpan.Zero)
                : Deps.GameControllers.TimeController.CurrentTime;
            StationVisit stationVisit;
            if (isImplicit)
            {
                // An implicit stop always gets a one-minute dwell and is never marked as a
                // terminus.
                TimeSpan departure = arrival + DefaultStopDuration;
                stationVisit = new StationVisit(arrival, departure, station, platform, false);
            }
            else if (toBeVisitedNext.NonStop)
            {
                // A non-stop visit records only the arrival time.
                stationVisit = new StationVisit(arrival, station, platform);
            }
            else if (toBeVisitedNext.RelativeTimes)
            {
                // Relative schedules count the dwell from the actual arrival. Example: arrival
                // 10:03:20 with a two-minute StopDuration gives a departure of 10:05:20.
                TimeSpan departure = arrival.Add(toBeVisitedNext.StopDuration);
                stationVisit = new StationVisit(arrival, departure, station, platform, toBeVisitedNext.Terminus);
            }
            else
            {
                TimeSpan actualDeparture = toBeVisitedNext.To;
                // Example for a non-prototype train scheduled to leave at 10:05. Arriving at
                // 10:04:50 gives a floor of 10:05:20, so it leaves at 10:05:20. Arriving at 10:02
                // gives a floor of 10:02:30, so it waits until 10:05.
                TimeSpan minDeparture = arrival.Add(train.IsPrototype ? DefaultStopDuration : ShortestPossibleStop);
                // Might have arrived sooner and has to wait till scheduled departure, otherwise departs ASAP.
                actualDeparture = actualDeparture.CompareTo(minDeparture) > 0 ? actualDeparture : minDeparture;
                stationVisit = new StationVisit(arrival, actualDeparture, station, platform, toBeVisitedNext.Terminus);
            }
            train.AddVisit(stationVisit);
            Deps.EventManager.TriggerEvent(Deps.EventManager.StationVisitLogged, train, platform);
        }

        /// <summary>
        /// By &amp;&amp; precedence, a stopping visit waits while its To is at or after the current
        /// time, while a non-stop visit departs on the tick after it is logged. Example: with To at
        /// 10:05, a train still holds at exactly 10:05 and leaves on the first tick after.
        /// </summary>
        private void Depart(Train.Train train)
        {
            if (train.LastVisited == null || train.LastVisited.Departed
                                          || train.LastVisited.To.CompareTo(Deps.GameControllers.TimeController.CurrentTime) >= 0 &&
                                          !train.LastVisited.NonStop)
            {
                return;
            }

            // Achievement stats are counted once, at departure from the final visit. The on-time
            // stat is skipped on Waves levels.
            if (train.FinishedSchedule)
            {
                Deps.EventManager.TriggerEvent(Deps.EventManager.TrainScheduleFinished, train);

                if (train.AllVisitsOnTime &&
                    Deps.LevelController.CurrentLevel.LevelDefinition.LevelCategory != LevelCategory.Waves)
                {
                    Deps.AchievementController.IncreaseStat<IntStatVal>(
                        AchievementController.StatIdentifier.StatDispatchTrainsOnTime, IntStatVal.Of(1));
                }
                if (train.Contract is not null && train.Contract.ContractType.Equals(ContractType.OneOff))
                {
                    Deps.AchievementController.IncreaseStat<IntStatVal>(
                        AchievementController.StatIdentifier.StatDispatchOneOffTrains, IntStatVal.Of(1));
                }
                if (train.IsReuseType)
                {
                    Deps.AchievementController.IncreaseStat<IntStatVal>(
                        AchievementController.StatIdentifier.StatDispatchTrainsFromCoachyard, IntStatVal.Of(1));
                }

                if (train.TrainType.Equals(TrainType.URBAN))
                {
                    Deps.AchievementController.IncreaseStat<IntStatVal>(
                        AchievementController.StatIdentifier.StatDispatchUrbanTrains, IntStatVal.Of(1));
                }
                else if (train.TrainType.Equals(TrainType.IC))
                {
                    Deps.AchievementController.IncreaseStat<IntStatVal>(
                        AchievementController.StatIdentifier.StatDispatchIntercityTrains, IntStatVal.Of(1));
                }
            }
            // Setting Departed keeps this block from running again for the same visit. Removing
            // the Station stop reason lets the train move again.
            train.LastVisited.Departed = true;
            train.StopReasons.Remove(StopReason.Station);

            // Lets the station automate follow-up handling when the departing train's head stands
            // on one of its platforms.
            if (train.Head is Platform platform && platform.Station != null)
            {
                platform.Station.AutomateTrainDeparture(train, fromDeparture: true);
            }
        }

        private void Dispose(Train.Train train)
        {
            // The head node decides disposal; a train with no head is kept.
            if (train.Head?.ShallDisposeTrain(train) ?? false)
            {
                Deps.GameControllers.TrainSpawnController.DisposeTrain(train);
            }
        }

        [DebugMethod]
        public void SpawnDebugTrain(Connection trackToPut)
        {
            // Random.Range with int bounds excludes the upper bound, so numbers fall from 1000 to
            // 1999.
            int trainNumber = UnityEngine.Random.Range(1000, 2000);
            // Stations sorted by LevelChar: the first one becomes the stop and the last one the
            // terminus. First throws InvalidOperationException when there are no stations.
            List<Station> stations = Deps.StationRepository.GetStations().OrderBy(station => station.LevelChar)
                .ToList();

            Train.Train train = new TrainBuilder("Com" + trainNumber, Deps.GameControllers.TimeController.CurrentTime)
                .HavingMaxSpeed(200)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .HavingLocomotive()
                .WithStop(stations.First(), 1, TimeSpan.FromMinutes(1))
                .WithTransit(TimeSpan.FromSeconds(30))
                .WithTerminus(stations.Last(), 1)
                .Build();

            Deps.GameControllers.TrainSpawnController.SpawnTrain(train, trackToPut);
            Deps.TrainRepository.AddTrain(train);
        }

        /// <summary>
        /// Splits one end locomotive off into a new ad hoc train. When both ends are locomotives,
        /// the rear one is taken. Without an end locomotive nothing happens.
        /// </summary>
        public void DetachLocomotive(Train.Train originalTrain)
        {
            RailroadDirection locoSeparationDirection;
            RailroadDirection trainDirection = (RailroadDirection) originalTrain.BoardTrain.Direction!;
            if (originalTrain.Vehicles.First() is Locomotive && originalTrain.Vehicles.Last() is Locomotive)
            {
                locoSeparationDirection = trainDirection.Opposite();
            }
            else if (originalTrain.Vehicles.First() is Locomotive)
            {
                locoSeparationDirection = trainDirection;
            }
            else if (originalTrain.Vehicles.Last() is Locomotive)
            {
                locoSeparationDirection = trainDirection.Opposite();
            }
            else
            {
                return;
            }

            // Separating in the travel direction takes the first vehicle; otherwise the last
            // vehicle is taken.
            Vehicle locomotive = locoSeparationDirection == originalTrain.BoardTrain.Direction
                ? originalTrain.Vehicles.First()
                : originalTrain.Vehicles.Last();
            float locomotiveHeadPosition;
            float originalTrainHeadPosition;
            if (locoSeparationDirection == originalTrain.BoardTrain.Direction)
            {
                // Front split: the locomotive keeps the current head position and the remaining
                // train's head moves back one PieceLength.
                locomotiveHeadPosition = originalTrain.HeadPosition;
                originalTrainHeadPosition = originalTrain.HeadPosition - TrainMetrics.PieceLength;
            }
            else if (originalTrain.Head != originalTrain.Tail)
            {
                return;
            } // Not in a single board piece, so can't position the locomotive between pieces someone else is using.
            else
            {
                // Rear split, allowed only inside one node: the locomotive faces the other way, so
                // its head is measured from the opposite end. Example: node length 100,
                // HeadPosition 80 and train length 50 give a tail at 30, so the locomotive's head
                // is at 70.
                float tailPosition = originalTrain.HeadPosition - originalTrain.Length;
                locomotiveHeadPosition = originalTrain.Head.Length - tailPosition;
                originalTrainHeadPosition = originalTrain.HeadPosition;
            }

            // Marks the node as Shunting, which is the state MergeTrains looks for when it couples
            // trains.
            originalTrain.Head.AllocationState = Node.State.Shunting;

            Train.Train locoTrain = CreateLocomotiveTrain();
            // Fresh stop reasons and visits, so the locomotive carries none of the original
            // train's schedule state.
            locoTrain.StopReasons = new HashSet<StopReason>();
            locoTrain.HeadsTowards =
                locoSeparationDirection == (RailroadDirection) originalTrain.BoardTrain.Direction
                    ? originalTrain.HeadsTowards
                    : originalTrain.BacksFrom;
            locoTrain.ActualVisits = new List<StationVisit>();
            locoTrain.Vehicles = new List<Vehicle> {locomotive};
            locoTrain.HeadPosition = locomotiveHeadPosition;
            locoTrain.CurrentSpeed = originalTrain.CurrentSpeed;
            locoTrain.AdHoc = true;

            // The original's head position is set and its locomotive removed before its occupancy
            // is recalculated, so the new occupancy reflects the shorter train.
            originalTrain.HeadPosition = originalTrainHeadPosition;
            locoTrain.RecalculateOccupiedNodes(originalTrain.Head, false);
            originalTrain.Vehicles.Remove(locomotive);
            originalTrain.RecalculateOccupiedNodes(originalTrain.Head, false);

            originalTrain.BoardTrain.Refresh();

            Deps.GameControllers.TrainSpawnController.SpawnLoadedTrain(locoTrain);

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainDetached, originalTrain, locoTrain);
        }

        public Train.Train SpawnFreeLocomotive(Track shuntingTrack)
        {
            Train.Train train = CreateLocomotiveTrain();
            Deps.GameControllers.TrainSpawnController.SpawnTrain(train, shuntingTrack);
            // Callers get back a train that is already spawned on the given track.
            train.AdHoc = true;
            return train;
        }

        private Train.Train CreateLocomotiveTrain()
        {
            // Reporting numbers run Lo0, Lo1 and so on. The train is registered in TrainRepository
            // before any caller spawns it.
            Train.Train train = new Train.Train(null, $"Lo{locomotiveNumber++}", 55.555557f, new List<StationVisit>(),
                new List<Vehicle> {new Locomotive()}, true, false, null, 0, null, false);
            train.AdHoc = true;

            Deps.TrainRepository.AddTrain(train);
            return train;
        }

        public Train.Train CreateECSTrain(TrainType trainType)
        {
            string prefix = TrainTypeConfig.Prefix(trainType);
            string trainNumber = null;
            // Takes the highest free suffix, counting down from 999. Example: if prefix+"999"
            // exists, prefix+"998" is tried next. If all 1000 names are taken, the loop ends on
            // suffix 0.
            for (int suffix = 999; suffix >= 0; suffix--)
            {
                trainNumber = $"{prefix}{suffix}";
                if (Deps.TrainRepository.GetTrainByReportingNumber(trainNumber) == null)
                {
                    break;
                }
            }

            Train.Train train = new TrainBuilder(
                    trainNumber,
                    spawnTime: Deps.GameControllers.TimeController.CurrentTime)
                .HavingVehicles(TrainBuilder.ConstructVehicles(trainType))
                .Build();

            train.AdHoc = true;
            train.TrainType = trainType;
            Deps.TrainRepository.AddTrain(train);
            return train;
        }

        /// <summary>
        /// For each shunting Track a train occupies, asks that track's Shunting object for a pair
        /// to couple. A null pair means there is nothing to merge there.
        /// </summary>
        private void MergeTrains()
        {
            foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
            {
                if (train.BoardTrain == null) continue; // Not initialized yet
                foreach (Node node in train.OccupiedNodes)
                {
                    if (!(node is Track track) || track.AllocationState != Node.State.Shunting)
                    {
                        continue;
                    }

                    Train.Train[] trainsToTreat = track.Shunting.TrainsToMerge();
                    if (trainsToTreat == null)
                    {
                        continue; // Nothing to merge
                    }

                    Train.Train trainA = trainsToTreat[0];
                    Train.Train trainB = trainsToTreat[1];

                    // Merge two ad hoc trains into one.
                    if (!trainA.AdHoc && !trainB.AdHoc)
                    {
                        // Coupling is only supported when at least one of the two trains is ad
                        // hoc.
                        throw new NotImplementedException("if both trains not being ad hoc, merging does not work yet");
                    }
                    // When both trains are ad hoc, trainB is kept.
                    Train.Train trainToKeep = trainA.AdHoc ? trainB : trainA; // Keep the no-adhoc train if possible.
                    Train.Train trainToDispose = trainToKeep == trainA ? trainB : trainA;
                    // With matching directions, the disposed train's vehicles are appended;
                    // otherwise they are prepended.
                    if (trainToKeep.BoardTrain.Direction == trainToDispose.BoardTrain.Direction)
                    {
                        trainToKeep.Vehicles.AddRange(trainToDispose.Vehicles);
                    }
                    else
                    {
                        trainToKeep.Vehicles.InsertRange(0, trainToDispose.Vehicles);
                    }
                    // Moves the head forward by the absorbed length when the kept train's head
                    // leads the combined consist. That is the case when it is trainA heading East
                    // or trainB heading West.
                    if (trainToKeep.BoardTrain.Direction == RailroadDirection.East && trainToKeep == trainA
                        || trainToKeep.BoardTrain.Direction == RailroadDirection.West && trainToKeep == trainB)
                    {
                        trainToKeep.HeadPosition += trainToDispose.Length;
                    }

                    // With matching directions the kept train is reversed; otherwise only its
                    // board representation is refreshed.
                    if (trainToKeep.BoardTrain.Direction == trainToDispose.BoardTrain.Direction)
                    {
                        trainToKeep.ReverseAsap(false);
                    }
                    else
                    {
                        trainToKeep.BoardTrain.Refresh();
                    }

                    Deps.EventManager.TriggerEvent(Deps.EventManager.TrainAttached, trainToKeep);
                    Deps.GameControllers.TrainSpawnController.DisposeTrain(trainToDispose);
                }
            }
        }

        private void NotifyTrainsNotMoving()
        {
            // Computed once and shared by every CheckAndNotify call in this step.
            TimeSpan deltaTime = TimeSpan.FromSeconds(Deps.GameControllers.TimeController.TimeDelta);
            foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
            {
                CheckAndNotify(train);
            }
            foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.WaitingTrains)
            {
                CheckAndNotify(train);
            }

            // Checks if notMovingSince is divisible by whole minutes and before was not. Otherwise false delays/reassurance would be triggered because of lag.
            void CheckAndNotify(Train.Train train)
            {
                if (!train.NotMovingSince.HasValue)
                {
                    return;
                }

                TimeSpan diffToNotMovingSince = Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince.Value;
                TimeSpan diffToNotMovingSinceBeforeTimeProgressed = diffToNotMovingSince - deltaTime;

                // Fires only when the minutes component changes within this step. Example: stopped
                // since 10:00:00, now 10:02:00.5 with a one-second delta, so the differences are
                // 2:00.5 and 1:59.5; the minutes go from 1 to 2 and the event fires.
                if (diffToNotMovingSince.Minutes == diffToNotMovingSinceBeforeTimeProgressed.Minutes)
                {
                    return;
                }
                Deps.EventManager.TriggerTrainNotMovingReassured(train);
            }
        }

        /*==============================================================
         *                  Save & Load Structures
         =============================================================*/

        [Serializable]
        public class SavedTrainController
        {
            /// <summary>
            /// Serializable references to the trains still waiting to spawn.
            /// </summary>
            private readonly List<Train.Train.SavedTrainReference> waitingToSpawn;
            private readonly int locomotiveNumber;

            private SavedTrainController()
            {
                // Prevents default instance creation
            }

            public SavedTrainController(TrainController trainController)
            {
                // Captures both the waiting trains and the locomotive counter, so that loading
                // resumes Lo numbering where it stopped.
                waitingToSpawn = trainController.Deps.GameControllers.TrainSpawnController.WaitingTrains.Select(
                    train => new Train.Train.SavedTrainReference(train)).ToList();
                locomotiveNumber = trainController.locomotiveNumber;
            }

            public void Load(TrainController trainController)
            {
                // References that fail to load are filtered out, and the remaining trains are
                // added to WaitingToSpawn as one list.
                trainController.Deps.GameControllers.TrainSpawnController.WaitingToSpawn.Add(waitingToSpawn.Select(
                        train => train.Load())
                    .Where(ObjectUtils.NotNull).ToList());
                trainController.locomotiveNumber = locomotiveNumber;
            }
        }
    }
}
