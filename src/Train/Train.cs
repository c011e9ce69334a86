/*
 * Simulates one train on the railroad graph and tracks its timetable. The schedule is kept in two
 * lists: the scheduled visits and the actual visits. ComputeNextVisits matches them in order to
 * derive the visits still ahead. Each frame, Move works through one pipeline: it reads the nodes
 * in a braking-distance lookahead and turns them into stop reasons. It then picks a target speed,
 * accelerates or brakes towards it, and pushes the head forward through MoveThroughNodes. That
 * call rebuilds the occupied segments and notifies the nodes the train enters or leaves. Move does
 * nothing until InitTrain or InitPreexistingTrain has set Initialized. StopReasons, HeadPosition,
 * HeadsTowards and the occupied segments are the state that movement, reversing and shunting
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Hud;
using Game.Schedule;
using Game.Time;
using Game.Railroad;
using Game.Topology;
using Utils;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using Debug = UnityEngine.Debug;


namespace Game.Train
{
    /// <summary>
    /// All units are SI: meters, seconds ...
    /// </summary>

    public class Train : ISerializationCallbackReceiver
    {

        /// <summary>
        /// Acceleration in m/s² used by StepLength, Move and BrakingDistance; a full frame at this
        /// rate adds TimeDelta m/s.
        /// </summary>
        public const float MaxAcceleration = 1.0f;
        /// <summary>
        /// Braking rate in m/s²; a stop from 20 m/s at this rate takes 20 * 20 / 1.61 / 2 ≈ 124 m.
        /// </summary>
        public const float MaxDeceleration = 1.61f;

        public bool IsPrototype;
        // Max speed in m/s
        public float MaxSpeed;

        /// <summary>
        /// Converts between km/h and the stored m/s; for example 100 km/h stores 27.78 m/s, and the
        /// getter rounds 27.78 * 3.6 back to 100.
        /// </summary>
        public int MaxSpeedKmph
        {
            get => (int) Math.Round(MaxSpeed * 3.6f);
            set => MaxSpeed = value / 3.6f;
        }

        /// <summary>
        /// Points to the same list as the private field below after construction and after every
        /// ScheduledVisitsUpdated call, so a list assigned here from outside is replaced by the
        /// private one on the next schedule edit.
        /// </summary>
        public List<StationVisit> ScheduledVisits;
        /// <summary>
        /// Every schedule editing method mutates this list; ComputeNextVisits reads the public
        /// field, so edits are seen there because both names refer to the same list.
        /// </summary>
        private readonly List<StationVisit> scheduledVisits;

        // scheduled visits reduced by what has already been visited
        public List<StationVisit> NextStationVisits { get; private set; }


        /* Actual visitation progress */

        private List<StationVisit> actualVisits;

        /// <summary>
        /// Assigning a new list recomputes NextStationVisits; changing the list in place bypasses
        /// this setter, which is why AddVisit calls ComputeNextVisits itself.
        /// </summary>
        public List<StationVisit> ActualVisits
        {
            get => actualVisits;
            set
            {
                actualVisits = value;
                ComputeNextVisits();
            }
        }

        /// <summary>
        /// When set, TrainType returns the locally stored trainType even if a contract is present;
        /// ContractRejected turns it on.
        /// </summary>
        public bool AdHoc;
        public BoardTrain BoardTrain;
        public Contract.Contract Contract;

        // Speed in m/s
        public float CurrentSpeed;

        /// <summary>
        /// Same conversion as MaxSpeedKmph, applied to the current speed.
        /// </summary>
        public int CurrentSpeedKmph
        {
            get => (int) Math.Round(CurrentSpeed * 3.6f);
            set => CurrentSpeed = value / 3.6f;
        }

        /// <summary>
        /// Incremented once for each visit passed to AddVisit.
        /// </summary>
        public int CurrentStopIndex;

        /* State */

        public string Destination;
        /// <summary>
        /// A disposed train is no longer OnBoard, so Move, Head, Tail and the reverse checks all
        /// treat it as absent.
        /// </summary>
        public bool Disposed;

        /* Position */

        // position of the Head from Head.From 
        public float HeadPosition;

        /// <summary>
        /// Scratch segment set used only by NodesAhead; the list NodesAhead returns comes from this
        /// shared instance and is recalculated on every call.
        /// </summary>
        private readonly Segments adHocSegments = new Segments();

        // heading towards the point
        public Point HeadsTowards;

        /* Additional controls */

        [NonSerialized] [IgnoreDataMember] public float LastMessageTime;

        /// <summary>
        /// Holds the game time of the first frame with speed below 0.01 m/s and keeps it while the
        /// train stays stopped; Move resets it to null once the train moves.
        /// </summary>
        public TimeSpan? NotMovingSince { get; set; }

        /// <summary>
        /// In Shunting mode station stop reasons are dropped in Move, speed is capped at
        /// Shunting.MaxSpeed and reversing is always allowed when CanReverseInAutoBlock passes.
        /// </summary>
        public OperationMode OperationMode;

        public int? OrdinalInContract;
        public string Origin;

        /// <summary>
        /// Nodes physically covered by the train, from head to tail; maintained only through
        /// RecalculateOccupiedNodes, ReverseNow and ClearOccupiedNodes.
        /// </summary>
        private readonly Segments occupiedSegments = new Segments();

        public TimeSpan? RemovalTime;

        public string ReportingNumber;
        /// <summary>
        /// Nodes ahead of the head, up to the current braking distance plus
        /// TrainMetrics.SafetyMargin; Move recalculates it at the start of every step.
        /// </summary>
        private readonly Segments segmentsInLookahead = new Segments();
        /// <summary>
        /// Together with a departed terminus visit, makes GoingToCoachYard true, which also
        /// silences IsAttentionNeeded.
        /// </summary>
        public bool StableAtTerminus;

        /* Stop reasons in the order of importance */
        [NonSerialized] [IgnoreDataMember] public HashSet<StopReason> StopReasons;

        /// <summary>
        /// HashSet is not serialized by Unity, so the stop reasons are copied into this list before
        /// serialization and rebuilt from it afterwards.
        /// </summary>
        public List<StopReason> StopReasonsSerialized;

        /// <summary>
        /// Reasons Move re-derives from the lookahead every frame: each is present in StopReasons
        /// exactly when this frame's scan found it. Other reasons, such as Station, Reversing or
        /// TrainToLong, persist until code removes them explicitly.
        /// </summary>
        private readonly StopReason[] temporalStopReasons =
        {
            StopReason.TrackEnd,
            StopReason.Semaphore,
            StopReason.AutoBlock,
            StopReason.IncompleteSchedule,
            StopReason.UnfinishedTrial,
            StopReason.DestinationCoachYard
        };

        /// <summary>
        /// Per-frame scratch set filled from the lookahead scan in Move; cleared at the start of
        /// every Move.
        /// </summary>
        private readonly HashSet<StopReason> newStopReasons = new HashSet<StopReason>();
        /// <summary>
        /// Snapshot of StopReasons taken mid-Move, used to detect whether the set changed and
        /// passed to the stop-reasons-changed event.
        /// </summary>
        private HashSet<StopReason> oldStopReasons = new HashSet<StopReason>();


        /* Assigned via class Contract. */
        private TrainType trainType;

        /// <summary>
        /// A null uuid given to the constructor is replaced by a new GUID string, so every
        /// constructed train has one.
        /// </summary>
        public string Uuid;

        /// <summary>
        /// The first vehicle is at the head; LocoPushing and CanDetachLocomotive inspect the ends
        /// of this list, and Length is its count times TrainMetrics.PieceLength.
        /// </summary>
        public List<Vehicle> Vehicles;

        public int? WaveOccurrenceFactor;


        public List<bool> WaveOnsetPhasePresence;

        /// <summary>
        /// Filled with Application.version at construction.
        /// </summary>
        public string gameVersion;

        /// <summary>
        /// The visits list is stored, not copied, in both schedule fields, so the caller's list
        /// becomes the train's schedule. ActualVisits is assigned after ScheduledVisits because its
        /// setter runs ComputeNextVisits, which reads the schedule. A null visits list throws; a
        /// null uuid gets a fresh GUID.
        /// </summary>
        public Train(string uuid, string reportingNumber, float maxSpeed, List<StationVisit> visits,
            List<Vehicle> vehicles, bool vehiclesInOriginalOrder, bool isPrototype, Contract.Contract contract,
            float distanceTravelled = 0f, int? waveOccurrenceFactor = null, bool initialized = false)
        {
            if (visits == null) throw new ArgumentNullException(nameof(visits));
            if (uuid == null) uuid = Guid.NewGuid().ToString();
            Uuid = uuid;

            ReportingNumber = reportingNumber;
            MaxSpeed = maxSpeed;
            scheduledVisits = visits;
            ScheduledVisits = visits;
            Vehicles = vehicles;
            VehiclesInOriginalOrder = vehiclesInOriginalOrder;
            IsPrototype = isPrototype;
            Contract = contract;
            DistanceTravelled = distanceTravelled;
            WaveOccurrenceFactor = waveOccurrenceFactor;
            Initialized = initialized;

            StopReasons = new HashSet<StopReason>();
            ActualVisits = new List<StationVisit>();

            gameVersion = Application.version;
        }

        /// <summary>
        /// True when no scheduled visit remains unmatched, which includes a train with an empty
        /// schedule.
        /// </summary>
        public bool FinishedSchedule => NextStationVisit() == null;

        /// <summary>
        /// An urban prototype may leave only once its contract is out of trial. Any other prototype
        /// may always leave, and a regular train may leave only after finishing its schedule.
        /// </summary>
        public bool CanExitBoard
        {
            get
            {
                if (TrainType == TrainType.URBAN && IsPrototype)
                    return Contract.Status != ContractStatus.TRIAL;
                return IsPrototype || FinishedSchedule;
            }
        }

        /// <summary>
        /// The semaphore recorded when the stop reasons last changed while a Semaphore reason was
        /// present. It feeds the "same semaphore" flag of the change event. It is cleared when the
        /// train passes that semaphore or reverses.
        /// </summary>
        private Semaphore previousStoppingAt;

        /// <summary>
        /// Null when no game controllers exist; StepLength treats that case as running without a
        /// clock.
        /// </summary>
        private Time.ITimeController timeController => Ctx.Deps.GameControllers?.TimeController;
        public TimeSpan EnteredTime { get; set; }

        private UnityEngine.Localization.Tables.TableReference UiTableReference =>
            Ctx.Deps.GameControllers.LocalizationController.UiTableReference;
        /// <summary>
        /// Increased in Move by each frame's step length; GetAverageSpeed divides it by running
        /// time.
        /// </summary>
        public float DistanceTravelled { get; private set; }

        // next scheduled visit (also including past visits)
        public StationVisit FirstScheduled => ScheduledVisits.FirstOrDefault();
        public StationVisit LastScheduled => ScheduledVisits.LastOrDefault();

        // last visit (not necessarily scheduled)
        public StationVisit FirstVisited => ActualVisits.FirstOrDefault();
        public StationVisit LastVisited => ActualVisits.LastOrDefault();

        /// <summary>
        /// One minute before the first scheduled arrival; with an empty schedule FirstScheduled is
        /// null and this throws.
        /// </summary>
        public TimeSpan PrepareTime => FirstScheduled.From.Subtract(TimeSpan.FromMinutes(1));

        // The locomotive is on the first in the list
        // changes in real time
        public bool LocoPushing => !Vehicles.First().HasControlPost;

        /// <summary>
        /// An ad hoc train or one without a contract uses the locally stored value; otherwise the
        /// contract decides.
        /// </summary>
        public TrainType TrainType
        {
            get => !AdHoc && Contract != null ? Contract.TrainType : trainType;
            set => trainType = value;
        }

        /// <summary>
        /// Without a contract, true when the first scheduled station is not a border station; with
        /// a contract, the contract's flag alone decides, because &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool IsReuseType => Contract == null && FirstScheduled?.Station.BorderStation == false ||
                                   (Contract?.IsReuseType ?? false);

        /// <summary>
        /// Same rule as IsReuseType but applied to the last scheduled station and the contract's
        /// keep flag.
        /// </summary>
        public bool IsKeepType => Contract == null && LastScheduled?.Station.BorderStation == false ||
                                  (Contract?.IsKeepType ?? false);

        /* Railroad level positioning. */
        public bool Initialized { get; private set; }

        /// <summary>
        /// returns List of occupied nodes.
        /// Order is from head to tail.
        /// </summary>
        /* Railroad level position. */
        public List<Node> OccupiedNodes => OccupiedSegments.Nodes;

        /// <summary>
        /// Read-only views of the two segment sets, so outside code cannot change them without
        /// going through the train's recalculation.
        /// </summary>
        public ReadonlySegments OccupiedSegments => occupiedSegments;
        public ReadonlySegments SegmentsInLookahead => segmentsInLookahead;
        /// <summary>
        /// Flipped by every ReverseVehicles call; CreateCopy uses it to decide how vehicles are
        /// copied.
        /// </summary>
        public bool VehiclesInOriginalOrder { get; private set; }

        /// <summary>
        /// Length of the train in meters, computed from the Vehicles, on demand. 
        /// </summary>
        public float Length => Vehicles.Count * TrainMetrics.PieceLength;

        // Target speed in m/s
        public float TargetSpeed { get; set; }

        /// <summary>
        /// Reset to true by InitTrain.
        /// </summary>
        public bool AllVisitsOnTime { get; set; }

        /// <summary>
        /// Below 0.05 m/s the train counts as stopped for reversal; TryReverseNow and CanReverse
        /// use this.
        /// </summary>
        private bool SpeedAllowsReversing => CurrentSpeed < 0.05;

        /// <summary>
        /// Both request flags are consumed by TryReverseNow at the start of the next Move once
        /// speed allows reversing. StopAndReverse additionally can put Reversing into StopReasons,
        /// which forces the train to brake.
        /// </summary>
        public bool ReverseOnceStopped { get; set; }

        public bool StopAndReverse { get; set; }

        public bool NoBrakingPenalization { get; set; }

        /// <summary>
        /// Copies the set into the serializable list; it must run before serialization or the saved
        /// reasons are stale.
        /// </summary>
        public void OnBeforeSerialize()
        {
            StopReasonsSerialized = new List<StopReason>(StopReasons.ToList());
        }

        /// <summary>
        /// Rebuilds the runtime set from the saved list.
        /// </summary>
        public void OnAfterDeserialize()
        {
            StopReasons = new HashSet<StopReason>(StopReasonsSerialized);
        }


        /// <summary>
        /// The first occupied node, which is null when the train is off board or the list is empty.
        /// It is also null when that node is not a Connection.
        /// </summary>
        [CanBeNull]
        public Connection Head => OnBoard && OccupiedNodes.Count != 0 ? OccupiedNodes[0] as Connection : null;

        /// <summary>
        /// The last occupied node, subject to the same null rules as Head.
        /// </summary>
        [CanBeNull]
        public Connection Tail => OnBoard && OccupiedNodes.Count != 0 ? OccupiedNodes.LastOrDefault() as Connection : null;

        /// <summary>
        /// The endpoint of the first occupied connection opposite HeadsTowards, that is, the end of
        /// the head connection the train is moving away from.
        /// </summary>
        [CanBeNull]
        public Point BacksFrom
        {
            get
            {
                if (!OnBoard) return null;
                foreach (var track in OccupiedNodes)
                {
                    if (track is Connection track1)
                        return track1.OppositePoint(HeadsTowards);
                }

                return null;
            }
        }

        /// <summary>
        /// ExitedPoint, StoppingAt, EnteredConnection and ExitedConnection describe only the latest
        /// frame. RecalculateOccupiedNodes or Move reset them on every call.
        /// </summary>
        [CanBeNull]
        public Point ExitedPoint { get; private set; }

        [CanBeNull]
        public Semaphore StoppingAt { get; private set; }

        [CanBeNull]
        public Connection EnteredConnection { get; private set; }

        [CanBeNull]
        public Connection ExitedConnection { get; private set; }


        /// <summary>
        /// Cleared on every RecalculateOccupiedNodes call.
        /// </summary>
        [CanBeNull]
        public AutoBlock ExitedAutoBlockEntranceSegment { get; set; }

        /// <summary>
        /// Direction of the head connection measured from BacksFrom; null when off board.
        /// </summary>
        [CanBeNull]
        [Obsolete("Use BoardTrain.Direction instead")]
        public RailroadDirection? Direction
        {
            get
            {
                if (!OnBoard) return null;

                foreach (var track in OccupiedNodes)
                {
                    if (track is Connection track1)
                        return track1.HeadingFrom(BacksFrom);
                }

                return null;
            }
        }

        /// <summary>
        /// Places the train centred on the track. With a 200 m track and a 100 m train, the head is
        /// at (200 + 100) / 2 = 150 and the tail at 50, leaving 50 m free on each side. A train
        /// longer than the track gets the track's end.
        /// </summary>
        private float CenteredStopHeadPosition(Connection track)
        {
            var trackLength = track.Length;
            if (Length > trackLength)
                return trackLength;

            return (trackLength + Length) / 2;
        }

        /// <summary>
        /// Places a new train by one of three cases: a sink, a coach yard, or a plain track. For a
        /// sink or coach yard, the head sits at the far end with HeadsTowards at the entry, and
        /// spawnPosition only feeds the spawn speed. For a track, the direction comes from routing
        /// between the first two scheduled stations, and the train is centred. Initialized is set
        /// only at the end, so a coach yard without a second connection returns early and leaves
        /// the train off board.
        /// </summary>
        public void InitTrain(Connection connection, BoardTrain boardTrain)
        {
            // expecting either sink, coach yards, or a track
            Connection spawnConnection;
            float spawnPosition;

            // SingleOrDefault throws when the connection has more than one sink entry.
            var sinkEntry = connection.EndPoints.OfType<SinkEntry>().SingleOrDefault();
            if (sinkEntry.NotNull())
            {
                var sink = sinkEntry.Sink;
                HeadsTowards = sinkEntry;
                HeadPosition = sink.Length;
                spawnConnection = sink;
                spawnPosition = CenteredStopHeadPosition(connection);
            }
            else if (connection is CoachYard yard)
            {
                var entry = yard.EndPoints.OfType<CoachYardEntry>().SingleOrDefault();
                var sink = yard;
                HeadsTowards = entry;
                HeadPosition = sink.Length;
                spawnConnection = sink;
                var nextConnection = entry.Connections.SingleOrDefault(c => c != yard);
                if (nextConnection == null)
                {
                    return;
                }
                
                spawnPosition = nextConnection.Length;
            }
            else
            {
                var track = connection;
                var initialDirection = RailroadDirection.East;
                if (ScheduledVisits.Count > 1)
                {
                    var startStation = FirstScheduled.Station;
                    var endStation = ScheduledVisits[1].Station;
                    var routingResult = Contract?.RoutingResult ??
                                        Ctx.Deps.GameBoard.DetermineNoShuntingRouting(startStation, null,
                                            endStation);
                    initialDirection = routingResult.InitialDirection;
                }

                // Single picks the endpoint from which the track heads opposite the initial
                // direction and throws unless exactly one endpoint matches.
                HeadsTowards = track.EndPoints.Single(point => track.HeadingFrom(point) == initialDirection.Opposite());

                HeadPosition = CenteredStopHeadPosition(track);
                spawnConnection = track;
                spawnPosition = TrainMetrics.SafetyMargin;
            }

            // start with a reasonable speed 
            CurrentSpeed = spawnConnection.TrainSpawnSpeed(this, spawnPosition);
            // The spawn speed is capped at the train's own MaxSpeed.
            CurrentSpeed = Math.Min(CurrentSpeed, MaxSpeed);

            // Configure physically occupied blocks
            var initOffset = spawnConnection.Length - HeadPosition;
            // Example: a track case with a 200 m track and a 100 m train gives HeadPosition 150,
            // so initOffset is 50 and 100 m are occupied. In the sink case HeadPosition equals the
            // sink length and initOffset is 0.
            var initDistance = Length;

            // The last segment does not matter
            RecalculateOccupiedNodes(spawnConnection, initOffset, initDistance,
                spawnConnection.OppositePoint(HeadsTowards), null);

            BoardTrain?.Refresh();

            AllVisitsOnTime = true;
            EnteredTime = timeController.CurrentTime;
            Initialized = true;
        }

        /// <summary>
        /// Marks an already positioned train as initialized without changing its position or speed,
        /// then refreshes its board view.
        /// </summary>
        public void InitPreexistingTrain(BoardTrain boardTrain)
        {
            Initialized = true;
            BoardTrain.Refresh();
        }

        /// <summary>
        /// Returns the next scheduled visit only when the node is a platform of exactly that
        /// station; platforms without a station and any other node give null.
        /// </summary>
        public StationVisit ScheduledUnvisited(Node node)
        {
            if (!(node is Platform platform)) return null;
            if (platform.Station == null) return null; // Platform without a station means it's track or yard
            var next = NextStationVisit();
            // Assume one station can be visited at most ones anyways, or it would most likely create an infinity loop
            if (!Equals(next?.Station, platform.Station)) return null;
            return next;
        }

        /// <summary>
        /// Detects an unscheduled station stop required by the contract. It applies only to a trial
        /// prototype whose contract stops at every station. The node must be a station platform.
        /// The station must be neither the next scheduled one nor the one the train is still
        /// visiting.
        /// </summary>
        public bool ImplicitUnvisited(Node node)
        {
            if (Contract == null) return false;
            if (!IsPrototype) return false;
            if (Contract.Status != ContractStatus.TRIAL) return false;
            if (!Contract.StopsAtEveryStation) return false;

            // Only central stations train can stop at are platforms
            if (!(node is Platform platform)) return false;
            if (platform.Station == null) return false;
            var station = platform.Station;

            // Check if the scheduled/compulsory station visit
            if (Equals(NextStationVisit()?.Station, station)) return false;

            // Check if the same station visit
            if (SameStationSameVisit(station)) return false;

            return true;
        }

        /// <summary>
        /// True while the last actual visit is at this station and has not been exited yet.
        /// </summary>
        public bool SameStationSameVisit(Station station)
        {
            return LastVisited != null && Equals(station, LastVisited.Station) && !LastVisited.Exited;
        }
        /// <summary>
        /// Distance covered in one time step. The speed changes at a constant rate until
        /// TargetSpeed is reached and then stays at TargetSpeed. Example with CurrentSpeed 10,
        /// TargetSpeed 20 and dt 1: the time accelerating is min(10 / 1, 1) = 1, giving 10 + 0.5 +
        /// 0 = 10.5 m. Braking from 10 to 0 gives 10 - 1.61 / 2 = 9.195 m. Without a time
        /// controller it returns CurrentSpeed, as if dt were one second.
        /// </summary>
        public float StepLength
        {
            get
            {
                if (timeController == null) // unit tests
                    return CurrentSpeed;

                var timeDelta1 = timeController.TimeDelta;
                if (TargetSpeed == CurrentSpeed)
                    return CurrentSpeed * timeDelta1;

                var acceleration = TargetSpeed > CurrentSpeed ? MaxAcceleration : -MaxDeceleration;
                
                // Compute how much time passes in regular acceleration (incl. deceleration) 
                // and in the V_t = V_t0 phase.
                var timeAccelerating = Math.Min((TargetSpeed - CurrentSpeed) / acceleration, timeDelta1);
                var lengthBeforeAccelerating = timeAccelerating * CurrentSpeed;
                var lengthAcceleration = acceleration * timeAccelerating * timeAccelerating / 2;
                var lengthAfterAccelerating = (timeDelta1 - timeAccelerating) * TargetSpeed;
                
                var length = lengthBeforeAccelerating + lengthAcceleration + lengthAfterAccelerating;
                
                return length;
            }
        }

        /// <summary>
        /// A train counts as on board only between initialization and disposal.
        /// </summary>
        public bool OnBoard => Initialized && !Disposed;

        /// <summary>
        /// Braking distance to a stop, including one more frame of acceleration as assumed by
        /// BrakingDistance.
        /// </summary>
        public float NecessaryLookahead => BrakingDistance(CurrentSpeed, 0);

        /// <summary>
        /// True for a non ad hoc train that stables at the terminus and has already departed a
        /// terminus visit.
        /// </summary>
        public bool GoingToCoachYard => !AdHoc && StableAtTerminus &&
                                        ActualVisits.Count > 0 && LastVisited.Terminus && LastVisited.Departed;

        /// <summary>
        /// Head is null off board, so this is false then.
        /// </summary>
        public bool GoingToSink => Head != null && Head is Sink;

        /// <summary>
        /// Train is likely to be visible to player 
        /// (not going to hide next segment from player; see lookahead)
        /// </summary>
        public bool HeadIsVisible => !GoingToSink && Head != null && !Head.Discontinuity;

        /// <summary>
        /// A train spanning several nodes counts as visible even when its head is hidden.
        /// </summary>
        public bool TrainIsVisible => HeadIsVisible || (OccupiedNodes.Count != 1);

        /// <summary>
        /// Also true for a train that is not on board.
        /// </summary>
        public bool InSink => !OnBoard || OccupiedNodes.Count == 1 && OccupiedNodes.First() is Sink;

        /// <summary>
        /// Holds the node list from the latest MoveThroughNodes call.
        /// </summary>
        private List<Node> nodesToMoveThrough = new List<Node>();
        // Currently independent on the headPosition
        public List<Node> NodesAhead(float distance)
        {
            // Recalculated from the current head and HeadPosition on each call; no fixed first
            // connection is given.
            adHocSegments.Recalculate(Head, HeadPosition, distance, HeadsTowards, null);
            return adHocSegments.Nodes;
        }

        /// <summary>
        /// The lookahead grows with speed, so faster trains check more nodes ahead for stop reasons
        /// and speed limits.
        /// </summary>
        private void RecalculateSegmentsInLookahead()
        {
            segmentsInLookahead.Recalculate(Head, HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin,
                HeadsTowards, null);
        }

        /// <summary>
        /// Matches scheduled visits against actual visits in order. Each scheduled station is
        /// searched only after the previous match, and matching stops at the first miss. With
        /// schedule A, B, C and visits A, X, B, both A and B match, leaving [C]. With visits A, C,
        /// B is missed, leaving [B, C]. With no visits, the whole schedule remains.
        /// </summary>
        private void ComputeNextVisits()
        {
            var nextScheduledVisits = new List<StationVisit>(ScheduledVisits);

            if (ScheduledVisits.Count == 0)
            {
                NextStationVisits = nextScheduledVisits;
                return;
            }

            var visitedStations = ActualVisits.Select(visit => visit.Station).ToList();

            var idx = -1;
            foreach (var scheduledVisit in ScheduledVisits)
            {
                // Stops as soon as no actual visit remains after the last matched index; with no
                // actual visits, 0 > -1 exits at once.
                if (idx + 1 > visitedStations.Count - 1) break;
                var nextIdx = visitedStations.IndexOf(scheduledVisit.Station, idx + 1);
                if (nextIdx == -1) break;
                nextScheduledVisits.Remove(scheduledVisit);
                idx = nextIdx;
            }

            NextStationVisits = nextScheduledVisits;
        }

        // can return null
        [CanBeNull]
        public StationVisit NextStationVisit()
        {
            // Null when nothing is left in the schedule.
            return NextStationVisits?.FirstOrDefault();
        }
        
        /// <summary>
        /// Before anything is visited, the first remaining visit is the origin, so the second is
        /// returned. With schedule A, B, C, the result is B both before and after A is visited.
        /// </summary>
        [CanBeNull]
        public StationVisit NextStationVisitForDispatching()
        {
            // If there are no scheduled visits, skip
            if (ScheduledVisits.Count == 0 || NextStationVisits.Count == 0) return null;

            // If train is before scheduled visits, just return them
            if (ScheduledVisits[0] == NextStationVisits[0]) 
                return NextStationVisits.Count > 1 ? NextStationVisits[1] : null;
            
            // Otherwise skip one for the ad hoc visits
            return NextStationVisits[0];
        }

        /// <summary>
        /// Finds the scheduled visit matching the current occurrence of the last visited station.
        /// With actual visits A, B, A, the current station A has been seen twice, so the second
        /// scheduled A is returned. The result is null if the schedule holds only one A.
        /// </summary>
        public StationVisit LastStationBySchedule()
        {
            if (ActualVisits.Count == 0) return null;
            var currentVisit = LastVisited;

            var currentVisits = ActualVisits.Count(visit => visit.Station.Equals(currentVisit.Station));
            var lastStationVisit = ScheduledVisits.Where(visit => visit.Station.Equals(currentVisit.Station))
                .Skip(currentVisits - 1).FirstOrDefault();

            return lastStationVisit;
        }

        /// <summary>
        /// Appends the visit, recomputes the remaining schedule, advances CurrentStopIndex and
        /// tells the board train.
        /// </summary>
        public void AddVisit(StationVisit stationVisit)
        {
            ActualVisits.Add(stationVisit);
            ComputeNextVisits();
            CurrentStopIndex++;

            if (BoardTrain != null) BoardTrain.TrainStoppedAtStation(stationVisit);
        }

        // Move the train in meters.
        // param stepLength = distance to travel 
        // Not only moves along a single track, but to a next track.
        // The passed distance will therefore never match the track length or already passed distance.
        public void Move(float? stepLength = null)
        {
            // The step is computed from the speed and target left by the previous frame, before
            // this frame updates them. It is capped at SafetyMargin so one frame never moves
            // farther than that margin.
            stepLength ??= StepLength;
            if (stepLength > TrainMetrics.SafetyMargin) stepLength = TrainMetrics.SafetyMargin;
            if (!OnBoard) return;

            // Reversal happens before the lookahead is rebuilt, so this frame's scan already looks
            // in the new direction.
            TryReverseNow();
            RecalculateSegmentsInLookahead();
            var nodesAhead = SegmentsInLookahead.Nodes;

            Node prior = null;
            newStopReasons.Clear();
            StoppingAt = null;
            foreach (var node in nodesAhead)
            {
                // Each node decides its own stop reason and receives the node before it in the
                // lookahead, null for the first.
                var stopReason = node.ShallTrainStopHere(this, prior);
                // Ignore incomplete station visit at next node, if airival is close
                if (stopReason == StopReason.IncompleteSchedule && NextStationVisits.Count < 2)
                {
                    // When at most one scheduled visit remains and a track of that station is
                    // already in the lookahead, the train is allowed to approach it.
                    var nextStationVisit = NextStationVisit();
                    var nextStation = nextStationVisit?.Station;

                    if (nodesAhead.OfType<Track>().Any(track => Equals(track.Station, nextStation)))
                    {
                        stopReason = StopReason.NoStop;
                    }
                }

                if (stopReason != StopReason.NoStop) newStopReasons.Add(stopReason);
                // The last semaphore in the lookahead that reports a Semaphore reason becomes
                // StoppingAt.
                if (stopReason == StopReason.Semaphore && node is Semaphore)
                    StoppingAt = (Semaphore) node;
                prior = node;
            }

            // These checks apply only when the head is on a station track. If the train is at
            // least as long as that track, the Station reason is dropped. TrainToLong is added
            // instead when the train is held by a free semaphore or heads into a sink entry. If
            // the train nearly fills the track (within two pieces), the Semaphore reason and
            // StoppingAt are dropped instead.
            if (newStopReasons.Contains(StopReason.Station))
            {
                if (Head is Track headTrack && headTrack.Station != null)
                {
                    if (Length >= Head.Length)
                    {
                        newStopReasons.Remove(StopReason.Station);
                        // Precedence groups this as (Semaphore held and semaphore free) or heading
                        // into a sink entry.
                        if (newStopReasons.Contains(StopReason.Semaphore) &&
                            StoppingAt.AllocationState == Node.State.Free ||
                            HeadsTowards is SinkEntry)
                        {
                            // The alert is shown only on the first frame of the condition, when
                            // neither TrainToLong nor Semaphore was present in the previous
                            // snapshot.
                            if (!oldStopReasons.Contains(StopReason.TrainToLong) &&
                                !oldStopReasons.Contains(StopReason.Semaphore))
                            {
                                Debug.Log("Train to long for platform");
                                var msg = new CachedLocalizedString(UiTableReference, "train_to_long")
                                    .GetLocalizedString();
                                ScrollText.ShowText(
                                    Ctx.Deps.GameControllers.ScrollTextPrefab, msg, Head.GetBoardNode().GetPosition(),
                                    ScrollText.Type.Alert);
                            }

                            newStopReasons.Add(StopReason.TrainToLong);
                            StopReasons.Add(StopReason.TrainToLong);
                        }
                    }
                    else if (newStopReasons.Contains(StopReason.Semaphore) &&
                             Length >= Head.Length - 2 * TrainMetrics.PieceLength)
                    {
                        newStopReasons.Remove(StopReason.Semaphore);
                        StoppingAt = null;
                    }
                }
            }

            // TrainToLong stays only while re-derived this frame or while heading into a sink
            // entry.
            if (!newStopReasons.Contains(StopReason.TrainToLong) && !(HeadsTowards is SinkEntry))
            {
                StopReasons.Remove(StopReason.TrainToLong);
            }

            // Shunting trains never stop for stations, so the reason is removed from both the
            // persistent and this frame's sets.
            if (OperationMode == OperationMode.Shunting)
            {
                StopReasons.Remove(StopReason.Station);
                newStopReasons.Remove(StopReason.Station);
            }

            // The snapshot is taken after the removals above, so those removals alone do not count
            // as a change.
            oldStopReasons.Clear();
            foreach (var stopReason in StopReasons)
            {
                oldStopReasons.Add(stopReason);
            }
            
            // Remove old temporal stop reasons
            foreach (var stopReason in temporalStopReasons)
            {
                // Each temporal reason is copied from this frame's scan and then taken out of
                // newStopReasons. The loop below therefore only adds non-temporal reasons, and
                // those stay until removed elsewhere.
                if (newStopReasons.Contains(stopReason))
                    StopReasons.Add(stopReason);
                else
                    StopReasons.Remove(stopReason);

                newStopReasons.Remove(stopReason);
            }

            // Add the stop reasons
            foreach (var stopReason in newStopReasons)
            {
                StopReasons.Add(stopReason);
            }

            // Dirty fix for temporaly switch-stop then pass through
            if (Math.Abs(CurrentSpeed) < 0.01 && StopReasons.Contains(StopReason.Station))
            {
                // While standing still, a Station reason is dropped when the head track has no
                // station or the train spans more than one connection.
                if (Head is Track track && track.Station == null)
                    StopReasons.Remove(StopReason.Station);

                if (Head != Tail)
                    StopReasons.Remove(StopReason.Station);
            }

            // NONE clears the Train reason and BRAKING adds it. COLISION adds it and also sets the
            // speed to zero at once.
            var shallStopBesideTrain = ShallStopBesideTrain();
            switch (shallStopBesideTrain)
            {
                case Shunting.StopMode.NONE:
                    StopReasons.Remove(StopReason.Train);
                    break;
                case Shunting.StopMode.BRAKING:
                    StopReasons.Add(StopReason.Train);
                    break;
                case Shunting.StopMode.COLISION:
                    StopReasons.Add(StopReason.Train);
                    CurrentSpeed = 0; // skip the braking
                    break;
            }

            // The flag ends up true only when both sets have the same count and every old reason
            // is still present, that is, when the set did not change. The event below fires in the
            // other case.
            var stopReasonsChanged = false;
            if (oldStopReasons.Count == StopReasons.Count)
            {
                stopReasonsChanged = true;
                foreach (var reason in oldStopReasons)
                {
                    if (!StopReasons.Contains(reason))
                    {
                        stopReasonsChanged = false;
                        break;
                    }
                }
            }

            if (!stopReasonsChanged)
            {
                // The flag tells listeners whether the train still stops at the same semaphore as
                // when reasons last changed.
                var at = StoppingAt == previousStoppingAt;
                if (StopReasons.Contains(StopReason.Semaphore)) previousStoppingAt = StoppingAt;
                Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(this, oldStopReasons, at);
            }

            // The speed moves towards the target by at most one frame of acceleration or braking.
            // Example: braking from 10 m/s to 0 with dt 0.5 gives max(10 - 0.805, 0) = 9.195.
            TargetSpeed = ComputeTargetSpeed();
            var prevSpeed = CurrentSpeed;
            if (CurrentSpeed < TargetSpeed)
                CurrentSpeed = Math.Min(CurrentSpeed + Ctx.Deps.GameControllers.TimeController.TimeDelta * MaxAcceleration,
                    TargetSpeed);
            if (CurrentSpeed > TargetSpeed)
                CurrentSpeed = Math.Max(CurrentSpeed - Ctx.Deps.GameControllers.TimeController.TimeDelta * MaxDeceleration,
                    TargetSpeed);
            // Runs only on the frame the train comes to rest. A semaphore stop outside a station
            // reports the first non-allocated semaphore facing the train. Every stop then notifies
            // the head node and raises TrainStopped.
            if (Math.Abs(CurrentSpeed) < 0.01 && prevSpeed > 0.01)
            {
                if (StopReasons.Contains(StopReason.Semaphore) && !StopReasons.Contains(StopReason.Station))
                {
                    Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.TrainStoppedAtSemaphore, this,
                        SemaphoresAhead(nodesAhead)
                            .First(node => node.AllocationState != Node.State.Allocated));
                }

                OccupiedNodes.First()?.AfterTrainStopped(this);
                Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.TrainStopped, this, OccupiedNodes.First());
            }

            // Mark as stopped
            NotMovingSince = Math.Abs(CurrentSpeed) < 0.01 ? NotMovingSince ?? Ctx.Deps.GameControllers.TimeController.CurrentTime : default(TimeSpan?);

            // The head advances by the step computed at entry, and the same amount is added to
            // DistanceTravelled.
            MoveThroughNodes(stepLength.Value);
            DistanceTravelled += stepLength.Value;

            foreach (var node in OccupiedNodes)
            {
                // Every auto block under the train, after the move, is told where the train now
                // is.
                if (node is AutoBlock autoBlock) autoBlock.UpdateTrainPosition(this, true);
            }
        }

        /// <summary>
        /// Both pending reverse requests and the Reversing stop reason are cleared together once
        /// the train is slow enough.
        /// </summary>
        private void TryReverseNow()
        {
            if ((ReverseOnceStopped || StopAndReverse) && SpeedAllowsReversing)
            {
                ReverseNow();
                StopReasons.Remove(StopReason.Reversing);
                ReverseOnceStopped = false;
                StopAndReverse = false;
            }
        }

        // stepLength = distance that will be passed
        public void MoveThroughNodes(float stepLength)
        {
            // The previous head is kept because the carry-over onto the next connection is
            // measured from its length.
            var previousHeadTrack = Head;
            Switch runThroughSwitch = null;
            
            // retrieve the only ahead heading onto a different node. 
            nodesToMoveThrough = NodesAhead(stepLength);

            // An empty list, for example with no head, leaves the train where it is.
            if (nodesToMoveThrough.Count == 0) return;

            
            // check the nodes we should pass
            var nodeAtEnd = nodesToMoveThrough.Last();
            var nextConnection = nodeAtEnd as Connection;
            var lastPortal = nodeAtEnd as TunnelPortal; 
            
            var trackCount = 0;
            foreach (var node in nodesToMoveThrough)
            {
                if (node is Track) trackCount++;
                if (node is Switch sw) runThroughSwitch = sw;
            }

            // A step crossing more than two tracks is not applied at all; HeadPosition and the
            // occupied nodes stay unchanged for this frame.
            if (trackCount > 2)
            {
                Debug.Log("Frame step too long - skipped");
                return;
            }

            // A single node means the whole step stays on the current connection.
            if (nodesToMoveThrough.Count == 1)
            {
                // we're staying on the track we're on
                HeadPosition += stepLength;
            }
            else
            {
                // we'll be running through a switch
                if (runThroughSwitch != null) runThroughSwitch.HandleRunThrough(this);

                // transition to the next track
                HeadPosition = stepLength - (previousHeadTrack.Length - HeadPosition);
                // The head's new position on the next connection is the step minus what was left
                // of the old one. Example: old track 100 m, HeadPosition 95, step 8 gives 8 - 5 =
                // 3.
                previousHeadTrack = nextConnection!;
                
                // determine the new direction in which we're heading
                if (nextConnection != null)
                {
                    // The node before the last must be a Point, otherwise the cast throws; the
                    // next connection gives the endpoint to head towards after it.
                    HeadsTowards = nextConnection.GetNextInPath((Point) nodesToMoveThrough[nodesToMoveThrough.Count-2]);
                }
                else if (lastPortal != null)
                {
                    HeadsTowards = lastPortal;
                }
                else throw new NotImplementedException(previousHeadTrack.GetType().Name);
            }
            
            // When the step ends in a tunnel portal, nextConnection is null, so the occupied nodes
            // are left unchanged by this call.
            RecalculateOccupiedNodes(nextConnection, false);
            if (BoardTrain == null) return;
            BoardTrain.Refresh();
        }
        
		
        /// <summary>
        ///     Default move constructor. For use of Head is needed.
        /// </summary>
        /// <param name="head">Head of this occupied metrics.</param>
        /// <param name="afterLoad">Update existing list instead of calling
        /// enter and exit methods of intersections</param>
        public void RecalculateOccupiedNodes(Connection head, bool afterLoad = false)
        {
            // With no head connection there is nothing to rebuild.
            if (head == null) return;

            // Example: a 100 m head connection with HeadPosition 30 gives offset 70; the walk
            // starts towards the end opposite HeadsTowards and covers Length metres.
            var offset = head.Length - HeadPosition;
            var towards = head.OppositePoint(HeadsTowards);

            RecalculateOccupiedNodes(head, offset, Length, towards, null, afterLoad);
        }
        
        /// <summary>
        ///     Move constructor. For cases where neither last segment head or inititialization
        ///     position are available.
        /// </summary>
        /// 
        /// <param name="from">
        /// From which connection is it computed from.
        /// </param>
        /// <param name="offset">
        /// How far is the first ((Train.OccupiedNodes[0])) element from head of that 
        /// connection. Train uses HeadPosition
        /// </param>
        /// <param name="distance">
        /// How long is the occupied stack.
        /// </param>
        /// <param name="towards">
        /// Where does head of this stack heads to.
        /// </param>
        /// <param name="afterLoad">
        /// Update existing list instead of calling enter and exit methods of intersections
        /// </param>
        public void RecalculateOccupiedNodes(Connection from, float offset, float distance, Point towards,
            Connection first, bool afterLoad = false)
        {
            // Update occupiedSegments by adding/removing nodes
            occupiedSegments.Recalculate(from, offset, distance, towards, first);

            // Update consequences of occupiedSegments changes
            occupiedSegments.UpdateDiff();

            // Add train and run consequences of occupiedSegments additions
            foreach (var node in occupiedSegments.AddedNodes)
            {
                // Added nodes get the train first; the entry callbacks are suppressed after
                // loading so restoring a save does not repeat entry effects.
                node.AddTrain(this);
                if (!afterLoad) node.AfterTrainEntered(this);
            }

            // reset occupancy
            ExitedAutoBlockEntranceSegment = null;
            // Reset on every call, so these fields describe only the nodes left by this
            // recalculation.
            ExitedPoint = null;
            EnteredConnection = null;
            ExitedConnection = null;
            
            // Remove train and run consequences of occupiedSegments removals
            foreach (var node in occupiedSegments.RemovedNodes)
            {
                // Exit callbacks are skipped after loading, like the entry callbacks above.
                node.RemoveTrain(this);
                if (!afterLoad) node.AfterTrainExited(this);

                if (node is Semaphore semaphore)
                {
                    ExitedPoint = semaphore;
                    // Leaving the semaphore the train last waited at forgets it, so a later stop
                    // there counts as new.
                    if (previousStoppingAt == semaphore) previousStoppingAt = null;
                }
                else if (node is Point switch1)
                {
                    ExitedPoint = switch1;
                }
                else if (node is Connection connection)
                {
                    ExitedConnection = connection;
                }
                
                // Set to the current tail whenever at least one node was removed.
                EnteredConnection = Tail;
            }
        }

        /// <summary>
        /// Gives km/h: metres / 1000 over moving hours, where moving time excludes the actual stop
        /// minutes. Example: 30000 m in 40 minutes with 10 minutes stopped gives 30 / 0.5 = 60. A
        /// finished train measures up to its last visit's departure, any other up to now.
        /// </summary>
        public double GetAverageSpeed()
        {
            var timeSinceFirstSpawn = (FinishedSchedule ? LastVisited.To : timeController.CurrentTime) - EnteredTime;
            return DistanceTravelled / 1000 / ((timeSinceFirstSpawn.TotalMinutes - ActualStopsDurations()) / 60);
        }
        
        /// <summary>
        /// Uses the contract's expected average when the scheduled moving time is shorter than one
        /// minute per prototype visit. Otherwise it divides the routing distance by moving hours,
        /// for example 60 over (90 - 30) / 60 = 1 gives 60. Negative, infinite or too high results
        /// become the last entry of Connection.Speeds.
        /// </summary>
        public double GetAverageSpeedBySchedule()
        {
            double computed;
            if (ScheduleDuration().TotalMinutes - ScheduledStopsDurations() < Contract.Prototype.scheduledVisits.Count)
                computed = Contract.ExpectedAverageSpeed.Value;
            else
                computed = 1f * Contract.RoutingResult.Distance /
                           ((ScheduleDuration().TotalMinutes - ScheduledStopsDurations()) / 60);

            var maxSpeed = Connection.Speeds.Last();
            if (computed < 0 || double.IsInfinity(computed) || computed > maxSpeed) return maxSpeed;
            
            return computed;
        }

        public TimeSpan ScheduleDuration()
        {
            // Time from the first scheduled arrival to the last scheduled departure.
            return LastScheduled.To - FirstScheduled.From;
        }

        // in minutes
        private double ActualStopsDurations()
        {
            // Non-stop visits count zero, departed ones their full dwell, the current one the time
            // since arrival, and future ones zero.
            return ActualVisits.Sum(stop =>
            {
                if (stop.NonStop) return 0;
                if (stop.Departed)
                    return (stop.To - stop.From).TotalMinutes;
                
                if (timeController.CurrentTime > stop.From)
                    return (timeController.CurrentTime - stop.From).TotalMinutes;
                return 0;
            });
        }

        /// <summary>
        /// Note that these could exceed the schedule duration
        /// </summary>
        /// <returns></returns>
        public double ScheduledStopsDurations()
        {
            // Sums the dwell minutes of every scheduled visit.
            return ScheduledVisits.Sum(stop => (stop.To - stop.From).TotalMinutes);
        }
        
        /* Movement. */
        // Currently stupid not-psychological model which considers only the next signal or current speed
        private float ComputeTargetSpeed()
        {
            // An unpowered train, or any stop reason at all, gives target zero. Otherwise the
            // target is the lowest of several caps. These are MaxSpeed, every occupied node's
            // limit, 8.33 m/s (about 30 km/h) when pushing, the shunting limit, and any lookahead
            // limit the train could not reach by braking in time.
            var isPowered = false;
            foreach (var vehicle in Vehicles)
                if (vehicle is Locomotive) isPowered = true;
            if (!isPowered) return 0;

            if (StopReasons.Count > 0) return 0;

            var minSpeed = MaxSpeed;
            
            void MinSpeedOrLesser(float nodeSpeed) => minSpeed = Math.Min(minSpeed, nodeSpeed);

            // Speeds from occupied nodes
            foreach (var node in OccupiedNodes) MinSpeedOrLesser(node.MaxSpeed);

            // Speed from pushed vehicles or shunting operation mode
            if (LocoPushing) MinSpeedOrLesser(8.33f);
            if (OperationMode == OperationMode.Shunting) MinSpeedOrLesser(Shunting.MaxSpeed);

            // Speeds from the lookahead
            {
                var distanceUntilThatNode = 0f;
                // distanceUntilThatNode is the distance from the head to the start of node i.
                // Example: at 30 m/s with a tiny dt, reaching a 10 m/s limit takes about 900 /
                // 3.22 - 100 / 3.22 ≈ 248 m. That limit applies when the node is 200 m ahead but
                // not when it is 300 m ahead.
                for (var i = 0; i < segmentsInLookahead.Count; i++)
                {
                    var nodeSpeed = segmentsInLookahead.Nodes[i].MaxSpeed;
                    if (segmentsInLookahead.Nodes[i] is Connection connection &&
                        connection.AllocationState == Node.State.Shunting)
                        nodeSpeed = Math.Min(nodeSpeed, Shunting.MaxSpeed);

                    if (BrakingDistance(CurrentSpeed, nodeSpeed) > distanceUntilThatNode)
                        MinSpeedOrLesser(nodeSpeed);

                    distanceUntilThatNode += segmentsInLookahead.Length(i);
                }
            }

            return minSpeed;
        }

        /// <summary>
        /// Pessimistic: assumes one more frame of acceleration before braking starts. Example with
        /// dt 0.1 from 20 m/s to 0: 20.1² / 1.61 / 2 ≈ 125.5 m. A target at or above that future
        /// speed needs no braking and gives 0.
        /// </summary>
        private static float BrakingDistance(float speed1, float speed2)
        {

            var speed1Future = speed1 + Ctx.Deps.GameControllers.TimeController.TimeDelta * MaxAcceleration;
            if (speed2 >= speed1Future) return 0;

            var length1 = speed1Future * speed1Future / MaxDeceleration / 2;
            var length2 = speed2 * speed2 / MaxDeceleration / 2;

            return length1 - length2;
        }

        private Shunting.StopMode ShallStopBesideTrain()
        {
            // Only a head track allocated for shunting and carrying a Shunting object can make the
            // train stop beside another train.
            if (!(Head is Track)) return Shunting.StopMode.NONE;
            if (Head.AllocationState != Node.State.Shunting || ((Track) Head).Shunting == null) return Shunting.StopMode.NONE;
            return ((Track) Head).Shunting.ShallStopBesideTrain(this);
        }
        
        /// <summary>
        /// Only checks for a station at next unoccupied track, so has a meaning in shunting mode as well.
        /// </summary>
        private bool ShallStopInStation(List<Node> nodesAhead)
        {
            // Each node is asked with no prior node; any Station answer returns true.
            foreach (var node in nodesAhead)
                if (node.ShallTrainStopHere(this, null) == StopReason.Station)
                    return true;
            return false;
        }

        /// <summary>
        /// Reverses train on stop. Ignores to reverse in auto block or shunting.
        /// </summary>
        public void ReverseAsap(bool stopToReverse = false)
        {
            // A stop-to-reverse request adds Reversing, so ComputeTargetSpeed returns zero and the
            // train brakes until TryReverseNow reverses it. Otherwise only a flag is set, and
            // reversal waits for the speed to drop below 0.05 m/s.
            if (stopToReverse)
            {
                StopReasons.Add(StopReason.Reversing);
                StopAndReverse = true;
                return;
            }

            ReverseOnceStopped = true;
        }
        
        /// <summary>
        /// Reverses train on stop. CanReverse not honored
        /// </summary>
        public void ToggleReverse(bool state)
        {
            // Shunting trains always use the stop-and-reverse path. Otherwise the request is
            // ignored if unchanged or not allowed, and it is applied at once while game time is
            // paused.
            if (OperationMode == OperationMode.Shunting)
            {
                ToggleStopAndReverse(state);
                return;
            }
            
            if (state == ReverseOnceStopped) return;
            if (!CanReverse(false)) return;

            ReverseOnceStopped = state;
            if (!Ctx.Deps.GameControllers.TimeController.IsTimeRunning()) TryReverseNow();
        }
        
        /// <summary>
        /// Reverses train on stop. CanReverse not honored
        /// </summary>
        public void ToggleStopAndReverse(bool state)
        {
            // Without shunting mode or the StopAndReverse research, the flag is set without a
            // Reversing reason, so the train is not braked by it. Turning it on cancels a pending
            // ReverseOnceStopped request.
            if (state == StopAndReverse) return;
            if (!CanReverse(true)) return;

            StopAndReverse = state;

            if (OperationMode == OperationMode.Shunting || Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.StopAndReverse))
            {
                if (StopAndReverse) StopReasons.Add(StopReason.Reversing);
                else StopReasons.Remove(StopReason.Reversing);
            }

            if (StopAndReverse)
            {
                ReverseOnceStopped = false;
            }
        }
        
        public void ForceReverse4Test()
        {
            ReverseNow();
        }

        /// <summary>
        /// Returns semaphores after the first node that act from the node just before them in the
        /// list, that is, facing the train, and are not allocated.
        /// </summary>
        private static IEnumerable<Semaphore> SemaphoresAhead(List<Node> nodesAhead)
        {
            return nodesAhead.Where((node, i) =>
            {
                // Do not count the first one, since we have it behind
                if (i == 0) return false;

                if (!(node is Semaphore semaphore)) return false;
                if (semaphore.ActingFrom != nodesAhead[i - 1]) return false;
                return semaphore.AllocationState != Node.State.Allocated;
            }).OfType<Semaphore>();
        }

        /// <summary>
        /// Moves the head reference to the old tail. On one node: Length + track - HeadPosition, so
        /// 100 + 200 - 150 = 150 puts the new head where the tail was. Across nodes the new
        /// HeadPosition is the length on the old tail connection: 100 - 40 (inner nodes) - 30 = 30.
        /// Vehicles and segments are then reversed, and HeadsTowards is recomputed.
        /// </summary>
        private void ReverseNow()
        {
            var previousNode = Head;
            var previousTowards = HeadsTowards;

            if (OccupiedNodes.Count == 1)
                HeadPosition = Length + Head.Length - HeadPosition;
            else
            {
                var remainingLength = OccupiedNodes.Where((node, i) => i != 0 && i != OccupiedNodes.Count - 1)
                    .Sum(track => track.Length);

                HeadPosition = Length - remainingLength - HeadPosition;
            }

            ReverseVehicles();

            // (2) Reverse the occupied list
            occupiedSegments.Reverse();

            // (3) Update Head and HeadsTowards
            if (OccupiedNodes.Count > 0)
            {
                var firstConnection = OccupiedNodes.OfType<Connection>().First();

                // On a single segment the head simply faces the other end; otherwise it faces away
                // from the first point in the reversed list.
                if (OccupiedSegments.Count == 1)
                    HeadsTowards = firstConnection.OppositePoint(HeadsTowards);
                else
                {
                    var firstPoint = OccupiedNodes.OfType<Point>().First();
                    HeadsTowards = firstConnection.OppositePoint(firstPoint);
                }

                BoardTrain?.Refresh();
            }

            // Reset the previous depart

            previousStoppingAt = null;
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.TrainDirectionChanged, this, previousNode,
                previousTowards);
        }

        /// <summary>
        /// Reverses the list in place; LocoPushing changes with it because it looks at the new
        /// first vehicle.
        /// </summary>
        public void ReverseVehicles()
        {
            // changes order of wagons
            Vehicles.Reverse();
            VehiclesInOriginalOrder = !VehiclesInOriginalOrder;
        }

        /// <summary>
        /// Same as ForceReverse4Test: reverses immediately, without speed or auto block checks.
        /// </summary>
        [DebugMethod]
        public void ReverseDebug()
        {
            ReverseNow();
        }

        /// <summary>
        /// The auto block check applies in every mode. Shunting then always allows reversal.
        /// Otherwise the matching research allows the request at any speed. Without research the
        /// train must already be slower than 0.05 m/s.
        /// </summary>
        public bool CanReverse(bool stopToReverse)
        {
            if (!OnBoard) return false;
            if (!CanReverseInAutoBlock()) return false;

            if (OperationMode == OperationMode.Shunting) return true;

            if (!stopToReverse && Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.ReverseOnceStopped))
            {
                return true;
            }
            
            if (stopToReverse && Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.StopAndReverse))
            {
                return true;
            }
            
            return SpeedAllowsReversing;
        }

        /// <summary>
        /// With several trains in the head auto block, an allocated block forbids reversal.
        /// Otherwise only the train with the lowest key may reverse, and only while running
        /// StartToEnd. The train with the highest key may reverse only while running EndToStart.
        /// </summary>
        private bool CanReverseInAutoBlock()
        {
            if (!(Head is AutoBlock autoBlock)) return true;
            if (autoBlock.Trains.Count <= 1) return true;
            if (autoBlock.AllocationState == Node.State.Allocated) return false;

            var firstTrain = autoBlock.TrainInBlock
                .OrderBy(p => p.Key)
                .First(p => p.Value != null).Value;
            if (firstTrain == this)
            {
                return autoBlock.TrainDirection(firstTrain) == Connection.Direction.StartToEnd;
            }

            var secondTrain = autoBlock.TrainInBlock
                .OrderBy(p => -p.Key)
                .First(p => p.Value != null).Value;
            return secondTrain == this && autoBlock.TrainDirection(secondTrain) == Connection.Direction.EndToStart;
        }

        // Will ensure that loco is always first, so there is no ambiguiousity
        public bool CanDetachLocomotive()
        {
            // Requires a stopped train of at least two vehicles on a single non auto block
            // connection, with a locomotive at either end.
            if (!OnBoard) return false;
            if (CurrentSpeed > 0) return false;
            if (Vehicles.Count < 2) return false;
            if (Head != Tail) return false;
            if (Head is AutoBlock) return false;
            if (Vehicles.First() is Locomotive) return true;
            if (Vehicles.Last() is Locomotive) return true;

            return false;
        }

        /// <summary>
        /// Only a stopped train standing on exactly one node may change operation mode.
        /// </summary>
        public bool CanToggleShunting()
        {
            if (!OnBoard) return false;
            if (CurrentSpeed > 0) return false;
            if (OccupiedNodes.Count != 1) return false;

            return true;
        }

        /// <summary>
        /// Going to shunting during an unfinished station visit asks first; confirming drops that
        /// visit, and cancelling changes nothing and skips the redraw. Going back to regular while
        /// held by a semaphore with a station stop ahead requests reversal and sets a small speed.
        /// </summary>
        public void ToggleShunting()
        {
            if (!CanToggleShunting()) return;

            if (OperationMode == OperationMode.Regular)
            {
                if (ActualVisits.Count > 0 && !LastVisited.Departed)
                {
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(UiTableReference, "shunting_ongoing_stop_title")
                        .WithText(UiTableReference, "shunting_ongoing_stop_text")
                        .WithButton(UiTableReference, "shunting_ongoing_stop_okay", () =>
                        {
                            ActualVisits.Remove(LastVisited);
                            OperationMode = OperationMode.Shunting;
                        })
                        .WithButton(UiTableReference, "modal_button_cancel")
                        .Show();
                    return;
                }
                else
                {
                    OperationMode = OperationMode.Shunting;
                }
            }
            else
            {
                OperationMode = OperationMode.Regular;
                if (StopReasons.Contains(StopReason.Semaphore) && ShallStopInStation(SegmentsInLookahead.Nodes))
                {
                    ReverseAsap(); // For now, this assumes that the train is stopped physically
                    // 0 would lead to all ovehead semaphores being unlocked without entering the both blocks that the wide semaphore covers
                    CurrentSpeed = 0.1f;
                }

            }

            BoardTrain.ForceRedraw();
        }

        // argument: the time, for which the train should arrive to the next sheduled station (wall clock time)
        public void ChangeArrivalTimes(TimeSpan newTime)
        {
            // The shift is measured from the first scheduled arrival, not the next unvisited one,
            // and every dwell is kept. Example: first arrival 10:00 and newTime 10:15 move a 10:30
            // to 10:32 stop to 10:45 to 10:47, with one event per stop.
            if (ScheduledVisits.Count == 0) return;
            var nextStation = newTime;
            var firstStationTime = FirstScheduled.From;
            var delta = nextStation.Subtract(firstStationTime);
            foreach (var stop in ScheduledVisits)
            {
                var stopDuration = stop.StopDuration;
                stop.From = stop.From.Add(delta);
                stop.To = stop.From.Add(stopDuration);
                Ctx.Deps.EventManager.TriggerTrainScheduleChanged(this, stop);
            }
        }

        public override string ToString()
        {
            // Combines reporting number and uuid, so trains sharing a reporting number stay
            // distinguishable in logs.
            return $"Train#{ReportingNumber}:{Uuid}";
        }

        /// The count of the station visit with the same station before
        /// @param stationVisit station visit in question
        /// @returns -1 when stationVisit is outside contract, index w.r.t. visits to the same station otherwise
        public int SameStationVisitOrdinalNumber(StationVisit stationVisit)
        {
            // Counts earlier visits to the same station. With actual visits A, B, A, the second A
            // yields 1 + 1 = 2; a visit not in ActualVisits gives -1.
            if (!ActualVisits.Contains(stationVisit)) return -1;
            return 1 + ActualVisits.TakeWhile(visit => !visit.Equals(stationVisit))
                       .Count(visit => visit.Station == stationVisit.Station);
        }

        /// <summary>
        /// This method itself makes no RemoveTrain or exit callback calls on the cleared nodes.
        /// </summary>
        public void ClearOccupiedNodes()
        {
            occupiedSegments.Clear();
        }

        /// <summary>
        /// Stores only the uuid and resolves the train through the train repository on demand, so a
        /// save can refer to a train without embedding it.
        /// </summary>
        [Serializable]
        public class SavedTrainReference
        {
            private readonly string uuid;

            private SavedTrainReference()
            {
            }

            public SavedTrainReference(Train train)
            {
                uuid = train.Uuid;
            }

            public string Uuid => uuid;

            public Train Load()
            {
                return Ctx.Deps.TrainRepository.GetTrainByUuid(uuid);
            }

            /// <summary>
            /// Runs the action at once when the train is already loaded and also registers it with
            /// the repository to run once after loading.
            /// </summary>
            public void LoadAsync(Action<Train> action)
            {
                var train = Load();

                if (train != null)
                {
                    action.Invoke(train);
                }

                Ctx.Deps.TrainRepository.InvokeOnceAfterLoad(uuid, action);
            }
        }

        /// <summary>
        /// Appends to the schedule and recomputes the remaining visits.
        /// </summary>
        public void AddScheduledVisit(StationVisit stationVisit)
        {
            scheduledVisits.Add(stationVisit);
            ScheduledVisitsUpdated();
        }

        /// <summary>
        /// Swaps the visit with its neighbour: moving B up in [A, B, C] gives [B, A, C]. Moves past
        /// either end and schedules of one visit are ignored.
        /// </summary>
        public void ChangeScheduledVisitsOrder(StationVisit stationVisitToMove, bool hasToMoveUp)
        {
            if (scheduledVisits.Count <= 1) return;

            var index = scheduledVisits.IndexOf(stationVisitToMove);

            if (hasToMoveUp)
            {
                if (index == 0) return;
                scheduledVisits.Remove(stationVisitToMove);
                scheduledVisits.Insert(index - 1, stationVisitToMove);
            }
            else
            {
                if (index == scheduledVisits.Count - 1) return;
                scheduledVisits.Remove(stationVisitToMove);
                scheduledVisits.Insert(index + 1, stationVisitToMove);
            }

            ComputeNextVisits();
        }

        public void RemoveScheduledVisit(StationVisit stationVisit)
        {
            scheduledVisits.Remove(stationVisit);
            ScheduledVisitsUpdated();
        }

        /// <summary>
        /// Keeps the position of the replaced visit and does nothing when the old visit is absent.
        /// </summary>
        public void ReplaceScheduledVisit(StationVisit stationVisit, StationVisit newVisit)
        {
            var index = scheduledVisits.IndexOf(stationVisit);
            if (index == -1) return;

            scheduledVisits[index] = newVisit;
            ComputeNextVisits();
        }

        /// <summary>
        /// Rebuilds the schedule from a prototype run with times rounded up to whole minutes;
        /// non-stop visits are created without a departure time or terminus flag. The schedule is
        /// refreshed after each added visit.
        /// </summary>
        public void CreateScheduleFromRun(List<StationVisit> prototypeActualVisits)
        {
            scheduledVisits.Clear();
            foreach (var prototypeActualVisit in prototypeActualVisits)
            {
                if (prototypeActualVisit.NonStop)
                    scheduledVisits.Add(
                        new StationVisit(
                            prototypeActualVisit.From.CeilToNextMinute(),
                            prototypeActualVisit.Station,
                            prototypeActualVisit.Platform));
                else
                    scheduledVisits.Add(
                        new StationVisit(
                            prototypeActualVisit.From.CeilToNextMinute(),
                            prototypeActualVisit.To.CeilToNextMinute(),
                            prototypeActualVisit.Station,
                            prototypeActualVisit.Platform,
                            prototypeActualVisit.Terminus));

                ScheduledVisitsUpdated();
            }
        }

        /// <summary>
        /// Points the public field back at the edited list before recomputing, so readers of
        /// ScheduledVisits see the change.
        /// </summary>
        private void ScheduledVisitsUpdated()
        {
            ScheduledVisits = scheduledVisits;
            ComputeNextVisits();
        }

        /// <summary>
        /// Returns -1 when the visit is not in the schedule.
        /// </summary>
        public int ScheduledVisitOrdinal(StationVisit stationVisit)
        {
            return scheduledVisits.IndexOf(stationVisit);
        }

        /// <summary>
        /// AdHoc is set and the contract's train type copied before Contract is nulled, so
        /// TrainType keeps the same value afterwards. Then both visit lists, the stop reasons and
        /// the prototype flag are cleared.
        /// </summary>
        public void ContractRejected()
        {
            AdHoc = true;
            trainType = Contract.TrainType;
            Contract = null;
            actualVisits.Clear();
            scheduledVisits.Clear();
            ScheduledVisitsUpdated();
            IsPrototype = false;
            StopReasons.Clear();
        }

        /// <summary>
        /// Only the first reason the set enumerates is examined. Being off board, Auto block,
        /// Train, IncompleteSchedule, UnfinishedTrial and DestinationCoachYard always need
        /// attention. A semaphore needs attention without a queued auto route. A station needs it
        /// when departure is near and the way ahead is not allocated.
        /// </summary>
        public bool IsAttentionNeeded()
        {
            if (!OnBoard) return true;

            if (StopReasons.Count == 0) return false;
            if (GoingToCoachYard) return false;

            var stopReason = StopReasons.First();
            switch (stopReason)
            {
                case StopReason.Semaphore:
                    if (StoppingAt == null || StoppingAt.AutoRouteQueue.Count == 0) return true;
                    break;
                case StopReason.AutoBlock:
                    return true;
                case StopReason.Station:
                    var visit = LastVisited;
                    if (visit == null) return false;
                    if (FinishedSchedule) return false;
                    // Try to resolve departure in time
                    var minutesUntilDeparture = (visit.To - Ctx.Deps.GameControllers.TimeController.CurrentTime).TotalMinutes;
                    if (!visit.Departed && minutesUntilDeparture <= TrainMetrics.MinutesToHardAlert && HeadsTowards.AllocationState != Node.State.Allocated)
                        return true;
                    break;
                case StopReason.Train:
                    return true;
                case StopReason.IncompleteSchedule:
                    return true;
                case StopReason.UnfinishedTrial:
                    return true;
                case StopReason.DestinationCoachYard:
                    return true;
            }

            return false; // of unknown reason
        }

        /// <summary>
        /// The copy gets a new uuid, rounded and offset visit times and deep-copied vehicles
        /// flagged as in original order. It is not a prototype and shares the same contract.
        /// Destination, origin and terminus stabling are copied, while runtime state is not.
        /// </summary>
        public Train CreateCopy(string reportingNumber, TimeSpan offset)
        {
            var visits = ScheduledVisits.Select(visit => new StationVisit(visit.From.CeilToNextMinute(offset),
                    visit.To.CeilToNextMinute(offset), visit.Station, visit.Platform, visit.Terminus)
                {RelativeTimes = visit.RelativeTimes})
                .ToList();

            var train = new Train(null, reportingNumber, MaxSpeed, visits,
                Vehicle.DeepCopy(Vehicles, !VehiclesInOriginalOrder),
                true,
                false, Contract)
            {
                Destination = Destination,
                Origin = Origin,
                StableAtTerminus = StableAtTerminus
            };

            return train;
        }
    }
}
