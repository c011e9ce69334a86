/*
 * Builds and edits the railway layout shown on the board. Create methods instantiate a board
 * prefab under this object's transform, wrap it in a model node, register the node in the shared
 * node repository and wire it to neighbours with Node.Connect. Edit methods such as SplitTrack,
 * JoinTracks and the Remove family rebuild tracks rather than change them in place, copying speed,
 * visual state and station slot onto the new tracks. Where removing a node leaves a single track
 * with an open end, that end gets a new TrackEnd. Walls, station-sign cell marking, highlighting,
 * route lookup in the distance matrices and grid-to-world scaling are handled here as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Sensor;
using Game.Controller;
using Game.LevelStorage;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Score;
using Game.Topology;
using UnityEngine;
using Utils;

namespace Game.Board
{
    /// <summary>
    /// Works as a Unity component. Nearly every node-creating method reaches the node repository
    /// through Context.Ctx.Deps, so that repository must exist before tracks or points are built.
    /// </summary>
    public class GameBoard : AbstractController, IGameBoard
    {
        public TopologyGraph<Station, AutoBlock> StationsTopology { get; set; }
        /// <summary>
        /// Consulted by DetermineBidirectionalRouting; the matrix below it is consulted by
        /// DetermineNoShuntingRouting.
        /// </summary>
        public readonly DistanceMatrix<Station, AutoBlock> BidirectionalDistances = new DistanceMatrix<Station, AutoBlock>();
        public readonly DistanceMatrix<Station, AutoBlock> DoReverseDistances = new DistanceMatrix<Station, AutoBlock>();
        public readonly DistanceMatrix<Station, AutoBlock> NoReverseDistances = new DistanceMatrix<Station, AutoBlock>();
        public IDictionary<Connection, ISet<AutoBlock>> ReachableAutoBlocks { get; set; }

        /// <summary>
        /// World units per grid unit on each axis, used by ScalePoint and ScalePoint2D. For
        /// example, grid point (2, 3) becomes world (192, 288).
        /// </summary>
        public const float ScaleRatioX = 96f;
        public const float ScaleRatioY = 96f;

        public BoardTrack TrackPrefab;
        public BoardSemaphore SemaphorePrefab;
        public BoardAutoBlock AutoBlockPrefab;
        public BoardSwitch SwitchPrefab;
        public StationSign StationSignPrefab;
        public BoardSinkEntry SinkEntryPrefab;
        public BoardSink SinkPrefab;
        public BoardTunnelPortal TunnelPortalPrefab;
        public BoardTunnel TunnelPrefab;
        public BoardWall WallPrefab;
        public GameObject Diamonds;

        /// <summary>
        /// Chosen by CreateTrackAccessory according to accessory type. The autoblock arrival prefab
        /// has the same component type as the plain arrival prefab but is a separate asset.
        /// </summary>
        [Header("Sensors")] [SerializeField] private BoardRoutingSensor RoutingSensorPrefab;
        [SerializeField] private BoardArrivalSensor ArrivalSensorPrefab;
        [SerializeField] private BoardDepartureSensor DepartureSensorPrefab;
        [SerializeField] private BoardAutoBlockRoutingSensor AutoBlockRoutingSensorPrefab;
        [SerializeField] private BoardArrivalSensor AutoBlockArrivalSensorPrefab;

        public Wallet Wallet;
        public PathDecoration PathDecoration;

        public BoardFreightPlatformEntry FreightPlatformEntryPrefab;
        public BoardCoachYardEntry CoachYardEntryPrefab;
        public BoardFreightPlatform FreightPlatformPrefab;
        public BoardCoachYard CoachYardPrefab;

        public Colors Colors;

        /// <summary>
        /// Exposes the component's transform through a property, so callers can reach the board's
        /// transform without depending on the Unity component type.
        /// </summary>
        public Transform Transform => transform;

        /// <summary>
        /// Static so that the static raycast helper can read it. It holds a valid layer only after
        /// some instance has run Awake.
        /// </summary>
        private static int tracksLayerNum;

        /// <summary>
        /// Calls base.Awake first, then reads the colour set from Deps and caches the index of the
        /// "Tracks" layer for CheckIfThereIsTrackBetweenTwoPoints.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            Colors = Deps.Colors;
            var button = GetComponent<UnityEngine.UI.Button>();
            tracksLayerNum = LayerMask.NameToLayer("Tracks");
        }

        /// <summary>
        /// Tears down the whole layout. The order matters: each node's board object is cleared
        /// while the repository can still list the nodes, and only after that is the repository
        /// emptied. When Deps has no node repository, both repository steps are skipped.
        /// </summary>
        public void ClearBoard()
        {
            Debug.Log("Clearing the board!");
            
            Deps.NodeRepository?.GetNodes().ForEach(delegate(Node node)
            {
                if (node.GetBoardNode() != null)
                {
                    node.GetBoardNode().Clear();
                }
            });


            foreach (var station in Context.Ctx.Deps.StationRepository.GetStations())
            {
                if (station.StationSign == null)
                {
                    continue;
                }

                // Signs are cleared before they are destroyed, and stations without a sign are
                // skipped.
                station.StationSign.Clear();
                Destroy(station.StationSign);
            }

            // Unity's Destroy is deferred to the end of the frame, so destroying children while
            // iterating this transform does not disturb the loop. Every prefab built by the Create
            // methods is parented here.
            foreach (Transform trackPart in transform)
            {
                Destroy(trackPart.gameObject);
            }

            // The diamonds container itself is kept; only its children are destroyed.
            if (Diamonds != null)
                foreach (Transform diamond in Diamonds.transform)
                {
                    Destroy(diamond.gameObject);
                }

            Deps.NodeRepository?.Clear();
            
        }

        /// <summary>
        /// Only stations that already own a sign are touched. ClearHighlightStationSigns undoes
        /// this.
        /// </summary>
        public void HighlightStationSigns()
        {
            foreach (var station in Context.Ctx.Deps.StationRepository.GetStations())
            {
                if (station.StationSign == null)
                {
                    continue;
                }

                station.StationSign.Highlight();
            }
        }

        public void ClearHighlightStationSigns()
        {
            foreach (var station in Context.Ctx.Deps.StationRepository.GetStations())
            {
                if (station.StationSign == null)
                {
                    continue;
                }

                station.StationSign.ClearHighlight();
            }
        }

        /// <summary>
        /// Marks only semaphores of the requested type, and only those with a board object, as
        /// possible routing targets. ClearHighlightSemaphores deselects every semaphore whatever
        /// its type.
        /// </summary>
        public void HighlightSemaphores(Semaphore.SemaphoreType type)
        {
            foreach (var semaphore in Context.Ctx.Deps.NodeRepository.GetSemaphores())
            {
                if (semaphore.Type == type && semaphore.GetBoardNode() != null)
                {
                    semaphore.GetBoardNode().PossibleToRouteTo();
                }
            }
        }

        public void ClearHighlightSemaphores()
        {
            foreach (var semaphore in Context.Ctx.Deps.NodeRepository.GetSemaphores())
            {
                if (semaphore.GetBoardNode() != null)
                {
                    semaphore.GetBoardNode().Deselect();
                }
            }
        }

        /// <summary>
        /// Classifies a character for a level reader; the decision is made by StationRepository, as
        /// the next method's is by Codec.
        /// </summary>
        public bool IsStationIndication(char nextChar)
        {
            return StationRepository.IsStationChar(nextChar);
        }

        public bool IsPlatformNumberIndication(char nextChar)
        {
            return Codec.IsPlatformNumber(nextChar);
        }

        /// <summary>
        /// Initialises the board object with the bendpoints before the model Track is built around
        /// it. The visual Refresh runs only after the track is registered in the repository.
        /// </summary>
        public Track CreateTrack(List<Vector2> bendpoints)
        {
            var boardTrack = Instantiate(TrackPrefab, transform);
            boardTrack.InitTrack(bendpoints);
            boardTrack.gameObject.isStatic = true;
            var track = new Track(boardTrack, bendpoints);
            Context.Ctx.Deps.NodeRepository.AddNode(track);
            boardTrack.Refresh();
            return track;
        }

        /// <summary>
        /// The two track halves produced by the split are discarded; only the new switch is
        /// returned.
        /// </summary>
        public Switch SplitTrackWithSwitch(Vector2 point, BoardTrack boardTrack)
        {
            return (Switch) SplitTrack(point, boardTrack, CreateSwitch, out var _, out var _);
        }

        /// <summary>
        /// The lambda captures track1, which SplitTrack fills through its out parameter before it
        /// calls createAction. The semaphore's facing is therefore worked out from the new first
        /// half's angle at the split point, falling back to the old track's angle when no first
        /// half was built, and then turned to the opposite direction.
        /// </summary>
        public Semaphore SplitTrackWithSemaphore(Vector2 point, BoardTrack boardTrack, Semaphore.SemaphoreType type)
        {
            Track track1 = null;
            Track track2 = null;
            return (Semaphore) SplitTrack(point, boardTrack,
                (vector) =>
                {
                    var semaphoreFacing = Build.GridDirection
                        .AzimuthToDirection(track1 != null ? track1.Angle(point) :
                            track2 != null ? track2.Angle(point) : boardTrack.Track.Angle(point))
                        .Opposite();
                    return CreateSemaphore(vector, type, semaphoreFacing);
                },
                out track1,
                out var _);
        }

        /// <summary>
        /// Replaces one track with up to two tracks that meet at a new node made by createAction.
        /// It frees the old track's endpoints, creates the halves, builds the node and reconnects
        /// the old endpoints to the halves. It throws ArgumentException when the point does not lie
        /// on any segment of the track.
        /// </summary>
        public Node SplitTrack(Vector2 point, BoardTrack boardTrack, Func<Vector2, Point> createAction,
            out Track track1, out Track track2)
        {
            var indexOf = GetTrackPointIndex(boardTrack, point);
            var track = boardTrack.Track;

            if (indexOf == -1)
            {
                throw new ArgumentException("Point [" + point + "] is not on the trackPoints of the track " +
                                            track.Name);
            }

            // Splits the bendpoints at the segment that holds the point, so that both halves end
            // exactly on it. Example: points (0,0),(4,0),(4,4) split at (2,0) give index 0, grid1
            // (0,0),(2,0) and grid2 (2,0),(4,0),(4,4).
            var grid1 = boardTrack.Track.GridTrackPoints.GetRange(0, indexOf + 1);
            if (!grid1.Contains(point))
            {
                grid1.Add(point);
            }

            var grid2 = boardTrack.Track.GridTrackPoints.GetRange(indexOf + 1,
                boardTrack.Track.GridTrackPoints.Count - indexOf - 1);
            if (!grid2.Contains(point))
            {
                grid2.Insert(0, point);
            }

            // For each switch at an old end, records which other track it paired with the old
            // track, so that the same pairing can be restored with the new half later.
            var switchConnections =
                new Dictionary<Point, Connection>();
            var oldTrackEndPoints = boardTrack.Track.EndPoints;

            oldTrackEndPoints.Where(Utils.ObjectUtils.NotNull).ForEach(delegate(Point point1)
            {
                if (point1 is Switch sw)
                {
                    if (sw.Connected[0] == boardTrack.Track)
                    {
                        switchConnections.Add(sw, sw.Connected[1]);
                    }
                    else if (sw.Connected[1] == boardTrack.Track)
                    {
                        switchConnections.Add(sw, sw.Connected[0]);
                    }
                }

                // Every non-null endpoint lets go of the old track before that track is removed.
                point1.RemoveConnection(boardTrack.Track);
            });

            // Speed and visual state must be read before RemoveNode clears the old track's board
            // object.
            var maxSpeedIdx = track.MaxSpeedIdx;
            var visualState = track.BoardTrack.State;
            RemoveNode(track);

            track1 = null;
            track2 = null;

            // A half made of a single point gets no track. Splitting exactly at the first
            // bendpoint leaves grid1 with only that point, so track1 stays null and only the
            // second half is built.
            if (grid1.Count > 1)
            {
                track1 = CreateTrack(grid1);
                track1.MaxSpeedIdx = maxSpeedIdx;
                track1.Active = true;
                track1.BuiltFromInventory = boardTrack.Track.BuiltFromInventory;
                track1.BoardTrack.State = visualState;
            }

            if (grid2.Count > 1)
            {
                track2 = CreateTrack(grid2);
                track2.MaxSpeedIdx = maxSpeedIdx;
                track2.Active = true;
                track2.BuiltFromInventory = boardTrack.Track.BuiltFromInventory;
                track2.BoardTrack.State = visualState;
            }

            // ReSharper disable once Unity.InefficientPropertyAccess
            boardTrack.Clear();

            // The node is created only after both halves exist, which is what lets the semaphore
            // lambda read track1.
            var newPoint = createAction(point);
            newPoint.Active = true;
            // Connect the old track ends point to the new track (or to the track end if the track does not exist)
            Node.Connect(oldTrackEndPoints[0], track1);
            // If the first half was not built and the old end was a bare TrackEnd, that TrackEnd
            // is removed. Otherwise the new node is attached to the first half.
            if (track1 == null && oldTrackEndPoints[0] is TrackEnd trackEnd1)
            {
                RemoveTrackEnd(trackEnd1);
            }
            else
            {
                Node.Connect(newPoint, track1);
            }

            // A complete switch that used to pair the old track with another connection is
            // re-paired with the matching new half. An incomplete switch is left as it is.
            if (oldTrackEndPoints[0] != null && switchConnections.ContainsKey(oldTrackEndPoints[0]))
            {
                var concreteTrack = oldTrackEndPoints[0] as Switch;
                if (concreteTrack is {Incomplete: false}) concreteTrack.SetConnected(track1, switchConnections[oldTrackEndPoints[0]]);
            }

// Connect the old track ends point to the new track (or to the track end if the track does not exist)
            Node.Connect(oldTrackEndPoints[1], track2);
            if (track2 == null && oldTrackEndPoints[1] is TrackEnd trackEnd2)
            {
                RemoveTrackEnd(trackEnd2);
            }
            else
            {
                Node.Connect(newPoint, track2);
            }

            if (oldTrackEndPoints[1] != null && switchConnections.ContainsKey(oldTrackEndPoints[1]))
            {
                var concreteTrack = oldTrackEndPoints[1] as Switch;
                if (concreteTrack is {Incomplete: false}) concreteTrack.SetConnected(track2, switchConnections[oldTrackEndPoints[1]]);
            }

            // Visuals are refreshed last, once all connections are in place.
            newPoint.GetBoardNode()?.Refresh();
            if (track1 != null)
            {
                track1.GetBoardNode()?.Refresh();
            }

            if (track2 != null)
            {
                track2.GetBoardNode()?.Refresh();
            }

            return newPoint;
        }

        /// <summary>
        /// Returns the index of the bendpoint that starts the segment containing the point, or -1
        /// when there is none. A point lies on segment previous→actual when going through it adds
        /// under 0.01 to the segment length. The first comparison starts from negative infinity and
        /// therefore never matches. When several segments match, the last match wins.
        /// </summary>
        public static int GetTrackPointIndex(BoardTrack boardTrack, Vector2 point)
        {
            var border = -1;
            var previous = Vector2.negativeInfinity;
            boardTrack.Track.GridTrackPoints.ForEach(actual =>
            {
                var actualDistance = Vector2.Distance(previous, actual);
                var detouredDistance = Vector2.Distance(previous, point) + Vector2.Distance(point, actual);
                if (Math.Abs(actualDistance - detouredDistance) < 0.01f)
                {
                    border = boardTrack.Track.GridTrackPoints.IndexOf(previous);
                    Debug.LogFormat("Track will be split after point index [{0}], last index [{1}]", border,
                        boardTrack.Track.GridTrackPoints.Count - 1);
                }
                else
                {
                    previous = actual;
                }
            });
            return border;
        }

        /// <summary>
        /// Merges two tracks meeting at the point into one new track. If either argument is null,
        /// the other's track is returned untouched. The merged track takes the lower speed index;
        /// the faster track is stepped down first through DowngradeSpeed, which charges the wallet.
        /// </summary>
        public Track JoinTracks(BoardTrack boardTrack1, BoardTrack boardTrack2, Vector2 point)
        {
            if (boardTrack1 == null)
            {
                return boardTrack2.Track;
            }

            if (boardTrack2 == null)
            {
                return boardTrack1.Track;
            }

            var maxSpeedIdx = Math.Min(boardTrack1.Track.MaxSpeedIdx, boardTrack2.Track.MaxSpeedIdx);

            if (boardTrack1.Track.MaxSpeedIdx > maxSpeedIdx)
            {
                DowngradeSpeed(boardTrack1.Track, maxSpeedIdx);
            }
            else if (boardTrack2.Track.MaxSpeedIdx > maxSpeedIdx)
            {
                DowngradeSpeed(boardTrack2.Track, maxSpeedIdx);
            }

            var gridPoints = new List<Vector2>();

            // Removes any TrackEnd sitting at the join point on either track, because that point
            // becomes the middle of the merged track.
            var endTrack = Node.RemoveTrackEnd(boardTrack1.Track, point);
            if (endTrack != null)
            {
                RemoveTrackEnd(endTrack);
            }

            endTrack = Node.RemoveTrackEnd(boardTrack2.Track, point);
            if (endTrack != null)
            {
                RemoveTrackEnd(endTrack);
            }

            // Orients the copies so that the first list ends at the join point and the second
            // starts there, then concatenates them. Example: (0,0),(2,0) and (4,0),(2,0) at (2,0)
            // give (0,0),(2,0),(2,0),(4,0).
            var track1PointingReverse = point == boardTrack1.Track.GridTrackPoints.Last();
            var track2PointingReverse = point == boardTrack2.Track.GridTrackPoints.First();

            var gridTrack1 = new List<Vector2>(boardTrack1.Track.GridTrackPoints);

            if (!track1PointingReverse)
            {
                gridTrack1.Reverse();
            }

            var gridTrack2 = new List<Vector2>(boardTrack2.Track.GridTrackPoints);
            if (!track2PointingReverse)
            {
                gridTrack2.Reverse();
            }

            gridPoints.AddRange(gridTrack1);
            gridPoints.AddRange(gridTrack2);

            // Drops consecutive duplicates, such as the doubled join point, so the list above
            // becomes (0,0),(2,0),(4,0).
            var filteredPoints = new List<Vector2>();
            var previousTrackPoint = Vector2.negativeInfinity;
            foreach (var trackPoint in gridPoints)
            {
                if (trackPoint != previousTrackPoint)
                {
                    filteredPoints.Add(trackPoint);
                }

                previousTrackPoint = trackPoint;
            }

            // Removes middle points of straight runs. Whenever the last two kept points and the
            // current point point the same way as seen from the current point, the middle one
            // goes. In the example, at (4,0) both directions are (-1,0), so (2,0) is removed and
            // (0,0),(4,0) remains. Unity's Vector2 equality allows a tiny tolerance.
            var trackPoints = new List<Vector2>();
            if (filteredPoints.Count > 1)
            {
                var linePoint1 = Vector2.negativeInfinity;
                var linePoint2 = Vector2.negativeInfinity;
                foreach (var trackPoint in filteredPoints)
                {
                    if (!linePoint1.Equals(Vector2.negativeInfinity) && !linePoint2.Equals(Vector2.negativeInfinity))
                    {
                        var directionP1 = (linePoint1 - trackPoint).normalized;
                        var directionP2 = (linePoint2 - trackPoint).normalized;

                        if (directionP1 == directionP2)
                        {
                            // The 3 points are on the same line, the second point THEREFORE MUST BE REMOVED
                            trackPoints.Remove(linePoint1);
                        }

                        trackPoints.Add(trackPoint);
                    }
                    else
                    {
                        trackPoints.Add(trackPoint);
                    }

                    linePoint2 = linePoint1;
                    linePoint1 = trackPoint;
                }

                gridPoints = trackPoints;
            }

            // The endpoints of both tracks are gathered, without nulls, before the tracks are
            // removed, and are then connected to the new track.
            var endPoints1 = boardTrack1.Track.EndPoints.ToList();
            endPoints1.AddRange(boardTrack2.Track.EndPoints);
            var newEndPoints = endPoints1.Where(Utils.ObjectUtils.NotNull).ToList();

            // The visual state is taken from the first track before it is removed.
            var state = boardTrack1.State;
            RemoveTrack(boardTrack1);
            RemoveTrack(boardTrack2);

            var newTrack = CreateTrack(gridPoints);
            newTrack.Active = true;
            newTrack.BuiltFromInventory = boardTrack1.Track.BuiltFromInventory;
            newEndPoints.ForEach(delegate(Point point1)
            {
                Node.Connect(point1, newTrack);
            });

            newTrack.BoardTrack.State = state;

            newTrack.MaxSpeedIdx = maxSpeedIdx;
            newTrack.BoardTrack.Refresh();

            // Only the first track's station slot is carried over; the new track replaces it in
            // the station's Tracks table.
            if (boardTrack1.Track.Station != default)
            {
                newTrack.SetStation(boardTrack1.Track.Station, boardTrack1.Track.StationNumber);
                newTrack.Station.Tracks[newTrack.StationNumber] = newTrack;
            }

            return newTrack;
        }

        /// <summary>
        /// Lowers the speed one step at a time until it is at most toIndex, telling the wallet
        /// about each step when a wallet is set. Without a wallet the speed still drops.
        /// </summary>
        private void DowngradeSpeed(Track track, int toIndex)
        {
            while (track.MaxSpeedIdx > toIndex)
            {
                if (Wallet != null)
                {
                    Wallet.ConnectionDowngrade(track);
                }

                track.DowngradeSpeed();
            }
        }

        /// <summary>
        /// With wasStationRemoved set to true the coroutine has no yield before its work, so
        /// StartCoroutine resets the covered cells at once, while the sign and its bounds still
        /// exist.
        /// </summary>
        public void RemoveStationSign(StationSign stationSign, Build.GridCell gridCell)
        {
            StartCoroutine(SetContentOfCellsUnderStationSign(stationSign, gridCell, true));
            Destroy(stationSign.gameObject);
        }

        public void RemoveTrackEnd(TrackEnd trackEnd)
        {
            RemoveNode(trackEnd);
        }

        public void RemoveAutoBlock(AutoBlock autoBlock)
        {
            RemoveNode(autoBlock);
        }

        public void RemoveTunnel(Tunnel tunnel)
        {
            RemoveNode(tunnel);
        }

        public void RemoveFreightPlatform(FreightPlatform freightPlatform)
        {
            RemoveNode(freightPlatform);
        }

        public void RemoveCoachYard(CoachYard coachYard)
        {
            RemoveNode(coachYard);
        }

        public void RemoveTunnelPortal(TunnelPortal tunnelPortal)
        {
            RemoveEntryPoint(tunnelPortal, tunnelPortal.BoardTunnelPortal);
        }

        public void RemoveFreightPlatformEntry(FreightPlatformEntry freightPlatformEntry)
        {
            RemoveEntryPoint(freightPlatformEntry, freightPlatformEntry.BoardFreightPlatformEntry);
        }

        public void RemoveCoachYardEntry(CoachYardEntry coachYardEntry)
        {
            RemoveEntryPoint(coachYardEntry, coachYardEntry.BoardCoachYardEntry);
        }
        
        /// <summary>
        /// Expects at most one track on the entry point; SingleOrDefault throws if there are more.
        /// That track is capped with a TrackEnd at the entry's grid point, and then the entry is
        /// removed.
        /// </summary>
        private void RemoveEntryPoint(Point entryPoint, Highlightable boardEntryPoint)
        {
            var track = entryPoint.Connections.Where(Utils.ObjectUtils.NotNull).OfType<Track>()
                .SingleOrDefault();
            if (track != null)
            {
                track.RemoveNeighbour(entryPoint);
                CreateTrackEnd(entryPoint.GridPoint, track);
            }

            RemoveNode(entryPoint);
        }

        /// <summary>
        /// Returns true only when a TrackEnd was created in the semaphore's place, which happens
        /// when exactly one track was attached. With two tracks they are merged through the
        /// semaphore's grid point. With no tracks, any attached autoblocks just drop the semaphore.
        /// </summary>
        public bool RemoveSemaphore(BoardSemaphore boardSemaphore)
        {
            var semaphore = boardSemaphore.Semaphore;
            var tracks = semaphore.Connections.Where(Utils.ObjectUtils.NotNull).OfType<Track>().ToArray();
            var autoblocks = semaphore.Connections.Where(Utils.ObjectUtils.NotNull).OfType<AutoBlock>()
                .ToArray();
            if (tracks.Length == 2)
            {
                tracks[0].RemoveNeighbour(boardSemaphore.Semaphore);
                tracks[1].RemoveNeighbour(boardSemaphore.Semaphore);
                JoinTracks(tracks[0].BoardTrack, tracks[1].BoardTrack, boardSemaphore.Semaphore.GridPoint);
                RemoveSemaphoreObject(boardSemaphore);
                return false;
            }
            else if (tracks.Length == 1)
            {
                tracks[0].RemoveNeighbour(semaphore);
                RemoveSemaphoreObject(boardSemaphore);
                CreateTrackEnd(boardSemaphore.Semaphore.GridPoint, tracks.First());
                return true;
            }
            else
            {
                foreach (var autoblock in autoblocks)
                {
                    autoblock.RemoveNeighbour(semaphore);
                }

                RemoveSemaphoreObject(boardSemaphore);
                return false;
            }
        }

        private void RemoveSemaphoreObject(BoardSemaphore boardSemaphore)
        {
            RemoveNode(boardSemaphore.Semaphore);
        }

        /// <summary>
        /// Detaches every neighbour of the switch and caps a single remaining track before the
        /// switch node is removed.
        /// </summary>
        public void RemoveSwitch(BoardSwitch boardSwitch)
        {
            var pointSwitch = boardSwitch.Switch;
            SanitizeConnections(pointSwitch);

            RemoveNode(boardSwitch.Switch);
        }

        /// <summary>
        /// Both ends are disconnected from the track before the node leaves the repository, so no
        /// endpoint keeps a reference to it.
        /// </summary>
        public void RemoveTrack(BoardTrack boardTrack)
        {
            for (var i = 0; i < 2; i++)
            {
                if (boardTrack.Track.EndPoints[i] != null)
                {
                    Node.Disconnect(boardTrack.Track.EndPoints[i], boardTrack.Track);
                }
            }

            RemoveNode(boardTrack.Track);
        }

        /// <summary>
        /// The sink's TrackEnd sits at one of its two endpoints. If the first endpoint is not a
        /// TrackEnd, the cast assumes the second one is. Then the entry's connections are cleaned
        /// up, and the entry and the sink are removed.
        /// </summary>
        public void RemoveSink(BoardSinkEntry boardSinkEntry)
        {
            var sinkEntry = boardSinkEntry.SinkEntry;
            var sink = sinkEntry.Sink;

            RemoveTrackEnd(sink.EndPoints[0] is TrackEnd
                ? (TrackEnd) sink.EndPoints[0]
                : (TrackEnd) sink.EndPoints[1]);

            SanitizeConnections(sinkEntry);

            RemoveNode(sinkEntry);
            RemoveNode(sink);
        }

        public void RemoveTrackAccessory(TrackAccessory trackAccessory)
        {
            RemoveNode(trackAccessory);
        }

        /**
         * Removes the current neighbour and adds a track end if there is only one track connected
         */
        private void SanitizeConnections(Point point)
        {
            // The tracks are counted before any neighbour is detached. With zero or several
            // tracks, no TrackEnd is created.
            List<Track> tracks = point.Connections.OfType<Track>().ToList();
            var remainingTrack = tracks.Count == 1 ? tracks.Single() : null;

            foreach (var connection in point.Connections)
            {
                connection.RemoveNeighbour(point);
            }

            if (remainingTrack != null)
            {
                CreateTrackEnd(remainingTrack.FreeEndGridPoint, remainingTrack);
            }
        }

        /// <summary>
        /// Creates an inactive semaphore named after its coordinates. Callers such as SplitTrack
        /// set Active themselves.
        /// </summary>
        public Semaphore CreateSemaphore(Vector2 point, Semaphore.SemaphoreType type, Build.GridDirection facing)
        {
            BoardSemaphore boardSemaphore = Instantiate(SemaphorePrefab, transform);
            boardSemaphore.gameObject.isStatic = true; // Must be set after InstantiatePrefab(), because the setter value is not kept!
            var semaphore = new Semaphore(facing, point, type, boardSemaphore);
            semaphore.SetName(point.x, point.y);
            Context.Ctx.Deps.NodeRepository.AddNode(semaphore);
            boardSemaphore.Refresh();
            return semaphore;
        }

        /// <summary>
        /// Builds two board objects at the same point, a sink and its entry, registers both model
        /// nodes and connects them. The sink is given a TrackEnd at its TrackEndGridPoint so that
        /// track laid there has a capped end.
        /// </summary>
        public SinkEntry CreateSink(Vector2 point)
        {
            var boardSink = Instantiate(SinkPrefab, transform, true);
            boardSink.InitSink(point);
            boardSink.gameObject.isStatic = true;
            var sink = new Sink(boardSink);
            sink.SetName(point.x, point.y);
            sink.Active = true;

            var boardSinkEntry = Instantiate(SinkEntryPrefab, transform, true);
            boardSinkEntry.InitSinkEntry(point);
            boardSinkEntry.gameObject.isStatic = true;
            var sinkEntry = new SinkEntry(boardSinkEntry, point, sink);
            sinkEntry.SetName(point.x, point.y);
            boardSinkEntry.SinkEntry.Active = true;
            Context.Ctx.Deps.NodeRepository.AddNode(sink);
            Context.Ctx.Deps.NodeRepository.AddNode(sinkEntry);
            Node.Connect(sinkEntry, sink);
            CreateTrackEnd(sink.TrackEndGridPoint, sink);
            return sinkEntry;
        }

        /// <summary>
        /// Puts the portals at the first and last bendpoints and then delegates to the overload,
        /// which also accepts portals that already exist.
        /// </summary>
        public Tunnel CreateTunnel(int tunnelId, List<Vector2> bendPoints)
        {
            var tunnelPortals = new[]
            {
                CreateTunnelPortal(tunnelId, bendPoints.First()),
                CreateTunnelPortal(tunnelId, bendPoints.Last())
            };

            return CreateTunnel(tunnelId, bendPoints, tunnelPortals);
        }

        /// <summary>
        /// The tunnel model keeps the portals' grid points, and each portal gets a back-reference
        /// to the tunnel, so it can be reached from either side.
        /// </summary>
        public Tunnel CreateTunnel(int tunnelId, List<Vector2> bendPoints, TunnelPortal[] tunnelPortals)
        {
            var tunnel = Instantiate(TunnelPrefab, transform, true);
            tunnel.InitTunnel(bendPoints);
            var tunnelX = new Tunnel(tunnel, tunnelId,
                tunnelPortals.Select((TunnelPortal portal) => portal.GridPoint).ToArray());
            Node.Connect(tunnelPortals[0], tunnelX);
            Node.Connect(tunnelPortals[1], tunnelX);

            tunnelPortals[0].Tunnel = tunnelX;
            tunnelPortals[1].Tunnel = tunnelX;

            Context.Ctx.Deps.NodeRepository.AddNode(tunnelX);

            return tunnelX;
        }

        /// <summary>
        /// The board portal and the model portal reference each other.
        /// </summary>
        public TunnelPortal CreateTunnelPortal(int tunnelId, Vector2 point)
        {
            var boardTunnelPortal = Instantiate(TunnelPortalPrefab, transform, true);
            boardTunnelPortal.InitBoardTunnelPortal(point);
            boardTunnelPortal.gameObject.isStatic = true;
            var tunnelPortal = new TunnelPortal(boardTunnelPortal, tunnelId);
            boardTunnelPortal.TunnelPortal = tunnelPortal;
            Context.Ctx.Deps.NodeRepository.AddNode(tunnelPortal);

            return tunnelPortal;
        }

        /// <summary>
        /// The cell is scaled with elevation 0.5, giving z of -0.5, and moved 48 units, half a
        /// cell, to the right. Example: column 3, row 2 gives (336, 192, -0.5). The sign stays
        /// disabled until ActivateNode enables it for a platform of its station.
        /// </summary>
        public StationSign CreateStationSign(Build.GridCell gridCell, string name)
        {
            var converted = ScalePoint(new Vector2(gridCell.Column, gridCell.Row), 0.5f);

            var sign = Instantiate(StationSignPrefab, transform, true);
            sign.SetName(name);
            sign.transform.position = converted + new Vector3(48f, 0f, 0f);
            sign.gameObject.isStatic = true;

            sign.SignEnabled = false;
            
            StartCoroutine(SetContentOfCellsUnderStationSign(sign, gridCell, false));
            return sign;
        }

        /// <summary>
        /// Marks the sign's own cell, then walks east and west over the cells the sign's bounds
        /// overlap. Empty cells and FakeWall cells are set to FakeWall when placing the sign and to
        /// Null when removing it; cells with other content are left alone. Each direction is
        /// limited to 10 cells.
        /// </summary>
        public IEnumerator SetContentOfCellsUnderStationSign(StationSign stationSign, Build.GridCell stationSignCell,
            bool wasStationRemoved)
        {
            if (!wasStationRemoved)
            {
                yield return new WaitForEndOfFrame(); // We need to wait until the station is added to the repository
            }

            var maxSize = 10; // maximum number of cells for one direction, to avoid overflow
            var signBounds = stationSign.GetBounds();

            stationSignCell.Content = wasStationRemoved
                ? Build.GridCell.ContentType.Null
                : Build.GridCell.ContentType.Sign;

            // The EAST direction
            var actualCell = stationSignCell;
            var previousCell = actualCell;

            // The eastward walk is skipped for a sign in the last column. It ends when the budget
            // runs out, when Move returns the same cell, or when a cell's world x minus 10 passes
            // the sign's right bound. Example: with a right bound of 400, a cell at x 384 is
            // covered, because 374 ≤ 400, and a cell at 480 stops the walk.
            if (stationSignCell.Column != Deps.GameGrid.ColumnsCount() - 1)
            {
                actualCell = actualCell.Move(Build.GridDirection.E);

                while (maxSize > 0 &&
                       (actualCell != previousCell && actualCell.WorldPosition.x - 10f <=
                           signBounds.max.x))
                {
                    // cell is left of the sign max x value (needs to be covered)
                    maxSize--;

                    previousCell = actualCell;

                    if (actualCell.IsEmptySpace() || actualCell.Content == Build.GridCell.ContentType.FakeWall)
                    {
                        actualCell.Content =
                            wasStationRemoved
                                ? Build.GridCell.ContentType.Null
                                : Build.GridCell.ContentType.FakeWall;
                    }

                    if (previousCell.Column ==
                        Deps.GameGrid.ColumnsCount()) // if is on the edge (last x is formatted differently) quit loop
                    {
                        break;
                    }

                    actualCell = actualCell.Move(Build.GridDirection.E);
                }
            }

// The WEST direction
            maxSize = 10; // reset the value
            // The mirror of the east walk. A cell is covered while its world x plus 10 reaches the
            // sign's left bound, and the walk stops after column 0.
            if (stationSignCell.Column != 0)
            {
                actualCell = stationSignCell.Move(Build.GridDirection.W);

                while (maxSize > 0 &&
                       (actualCell != previousCell && actualCell.WorldPosition.x + 10f >= signBounds.min.x)
                      ) // cell is right of the sign min x value (needs to be covered)
                {
                    maxSize--;
                    previousCell = actualCell;

                    if (actualCell.IsEmptySpace() || actualCell.Content == Build.GridCell.ContentType.FakeWall)
                    {
                        actualCell.Content =
                            wasStationRemoved
                                ? Build.GridCell.ContentType.Null
                                : Build.GridCell.ContentType.FakeWall;
                    }

                    if (previousCell.Column ==
                        0) // if is on the edge (last x is formatted differently) quit loop, as the W is less than '0'
                    {
                        break;
                    }

                    actualCell = actualCell.Move(Build.GridDirection.W);
                }
            }

            yield return null;
        }

        public TrackAccessoryContainer CreateTrackAccessoryContainer(Vector2 point)
        {
            return CreateTrackAccessoryContainer(point, null);
        }

        /// <summary>
        /// The autoblock argument is null for free-standing containers; GetTrackAccessoryContainer
        /// passes the owning autoblock.
        /// </summary>
        private TrackAccessoryContainer CreateTrackAccessoryContainer(Vector2 point, AutoBlock autoBlock)
        {
            var trackAccessoryContainer = new TrackAccessoryContainer(point, autoBlock);
            trackAccessoryContainer.SetName(point.x, point.y);
            trackAccessoryContainer.Active = true;
            Context.Ctx.Deps.NodeRepository.AddNode(trackAccessoryContainer);
            return trackAccessoryContainer;
        }

        /// <summary>
        /// Creates at most one container per autoblock and caches it on the autoblock, placed at
        /// the grid cell the game grid reports for the autoblock's sensor. Later calls return the
        /// cached container.
        /// </summary>
        public TrackAccessoryContainer GetTrackAccessoryContainer(AutoBlock autoBlock)
        {
            if (autoBlock.TrackAccessoryContainer != null)
            {
                return autoBlock.TrackAccessoryContainer;
            }

            var pos = Deps.GameGrid.GetGridCellForAutoBlockSensor(autoBlock);

            var trackAccessoryContainer = CreateTrackAccessoryContainer(pos.GetPoint(), autoBlock);

            autoBlock.TrackAccessoryContainer = trackAccessoryContainer;

            return trackAccessoryContainer;
        }

        /// <summary>
        /// Works like semaphore removal: two tracks are merged through the container's grid point,
        /// one track is capped with a TrackEnd, and with any other count the container is simply
        /// removed.
        /// </summary>
        public void RemoveTrackAccessoryContainer(TrackAccessoryContainer container)
        {
            var tracks = container.Connections.Where(Utils.ObjectUtils.NotNull).OfType<Track>().ToArray();

            switch (tracks.Length)
            {
                case 2:
                    tracks[0].RemoveNeighbour(container);
                    tracks[1].RemoveNeighbour(container);
                    JoinTracks(tracks[0].BoardTrack, tracks[1].BoardTrack, container.GridPoint);
                    break;
                case 1:
                    tracks[0].RemoveNeighbour(container);
                    CreateTrackEnd(container.GridPoint, tracks.First());
                    break;
            }

            RemoveNode(container);
        }

        public TrackAccessory CreateTrackAccessory(TrackAccessoryContainer container,
            TrackAccessory.AccessoryType accessoryType)
        {
            return CreateTrackAccessory(container, container.GridPoint, accessoryType);
        }

        /// <summary>
        /// The two switch expressions must stay in step: the casts in the second rely on the first
        /// having instantiated the matching prefab. Any unlisted type falls back to a routing
        /// sensor in both. A new accessory type needs an arm in each.
        /// </summary>
        public TrackAccessory CreateTrackAccessory(Node container, Vector2 point,
            TrackAccessory.AccessoryType accessoryType)
        {
            BoardTrackAccessory accessory =
                accessoryType switch
                {
                    TrackAccessory.AccessoryType.ArrivalSensor => Instantiate(ArrivalSensorPrefab, transform,
                        true),
                    TrackAccessory.AccessoryType.DepartureSensor => Instantiate(
                        DepartureSensorPrefab, transform, true),
                    TrackAccessory.AccessoryType.AutoblockRoutingSensor => Instantiate(
                        AutoBlockRoutingSensorPrefab, transform, true),
                    TrackAccessory.AccessoryType.AutoblockArrivalSensor => Instantiate(
                        AutoBlockArrivalSensorPrefab, transform, true),
                    _ => Instantiate(RoutingSensorPrefab, transform, true)
                };

            accessory.gameObject.isStatic = true;

            accessory.InitPoint(point);

            TrackAccessory trackAccessory =
                accessoryType switch
                {
                    TrackAccessory.AccessoryType.ArrivalSensor => new ArrivalSensor(point,
                        (BoardArrivalSensor) accessory),
                    TrackAccessory.AccessoryType.DepartureSensor => new DepartureSensor(point,
                        (BoardDepartureSensor) accessory),
                    TrackAccessory.AccessoryType.AutoblockRoutingSensor => new AutoBlockRoutingSensor(point,
                        (BoardAutoBlockRoutingSensor) accessory),
                    TrackAccessory.AccessoryType.AutoblockArrivalSensor => new AutoBlockArrivalSensor(point,
                        (BoardArrivalSensor) accessory),
                    _ => new RoutingSensor(point, (BoardRoutingSensor) accessory)
                };

            trackAccessory.SetName(point.x, point.y);
            trackAccessory.Active = true;

            // Any node can own the accessory, but only a TrackAccessoryContainer also adds it to
            // its own list.
            trackAccessory.BelongsTo = container;
            if (container is TrackAccessoryContainer trackAccessoryContainer)
            {
                trackAccessoryContainer.AddTrackAccessory(trackAccessory);
            }

            Context.Ctx.Deps.NodeRepository.AddNode(trackAccessory);

            return trackAccessory;
        }

        /// <summary>
        /// Follows the same pattern as CreateSink: a platform and its entry at one point, both
        /// registered and connected, with a TrackEnd at the platform's TrackEndGridPoint. The
        /// returned entry model leads to the platform.
        /// </summary>
        public FreightPlatformEntry CreateFreightPlatform(Vector2 point)
        {
            var boardFreightPlatform = Instantiate(FreightPlatformPrefab, transform, true);
            boardFreightPlatform.InitFreightPlatform(point);
            boardFreightPlatform.gameObject.isStatic = true;
            var freightPlatform = new FreightPlatform(boardFreightPlatform);
            freightPlatform.SetName(point.x, point.y);
            freightPlatform.Active = true;

            var freightPlatformEntry = Instantiate(FreightPlatformEntryPrefab, transform, true);
            freightPlatformEntry.InitFreightPlatform(point);
            freightPlatformEntry.gameObject.isStatic = true;
            var boardFreightPlatformEntry = new FreightPlatformEntry(freightPlatformEntry, freightPlatform);
            boardFreightPlatformEntry.SetName(point.x, point.y);
            boardFreightPlatformEntry.Active = true;

            Context.Ctx.Deps.NodeRepository.AddNode(boardFreightPlatformEntry);
            Context.Ctx.Deps.NodeRepository.AddNode(freightPlatform);
            Node.Connect(boardFreightPlatformEntry, freightPlatform);
            CreateTrackEnd(freightPlatform.TrackEndGridPoint, freightPlatform);
            return boardFreightPlatformEntry;
        }

        /// <summary>
        /// Same pattern as CreateFreightPlatform, except that both nodes are marked active only
        /// after they are connected and capped.
        /// </summary>
        public CoachYardEntry CreateCoachYard(Vector2 point)
        {
            var boardCoachYard = Instantiate(CoachYardPrefab, transform, true);
            boardCoachYard.InitCoachYard(point);
            boardCoachYard.gameObject.isStatic = true;
            var coachYard = new CoachYard(boardCoachYard);
            coachYard.SetName(point.x, point.y);

            var coachYardEntry = Instantiate(CoachYardEntryPrefab, transform, true);
            coachYardEntry.InitCoachYardEntry(point);
            coachYardEntry.gameObject.isStatic = true;
            var boardCoachYardEntry = new CoachYardEntry(coachYardEntry, coachYard);
            boardCoachYardEntry.SetName(point.x, point.y);

            Context.Ctx.Deps.NodeRepository.AddNode(boardCoachYardEntry);
            Context.Ctx.Deps.NodeRepository.AddNode(coachYard);
            Node.Connect(boardCoachYardEntry, coachYard);
            CreateTrackEnd(coachYard.TrackEndGridPoint, coachYard);
            boardCoachYardEntry.Active = true;
            coachYard.Active = true;

            return boardCoachYardEntry;
        }

        /// <summary>
        /// Serves as the createAction for SplitTrackWithSwitch. The switch is left inactive and
        /// unrefreshed here, because SplitTrack activates and refreshes the node it creates.
        /// </summary>
        public Switch CreateSwitch(Vector2 point)
        {
            BoardSwitch boardSwitch = Instantiate(SwitchPrefab, transform);
            boardSwitch.InitSwitch(point);
            boardSwitch.gameObject.isStatic = true;
            var numberedSwitch = new Switch(boardSwitch, point);
            numberedSwitch.SetName(point.x, point.y);

            Context.Ctx.Deps.NodeRepository.AddNode(numberedSwitch);
            return numberedSwitch;
        }

        /// <summary>
        /// Only the first and last points are used: the board object spans them, and the name is
        /// built from the first point's x and the last point's y. The board object is refreshed
        /// before the model is registered.
        /// </summary>
        public AutoBlock CreateAutoBlock(char levelChar, IList<Vector2> points, int blocks)
        {
            var firstPoint = points.First();
            var lastPoint = points.Last();
            BoardAutoBlock boardAutoBlock = Instantiate(AutoBlockPrefab, transform);
            boardAutoBlock.InitAutoBlock(firstPoint, lastPoint, blocks);
            boardAutoBlock.gameObject.isStatic = true;
            var autoBlock = new AutoBlock(boardAutoBlock, levelChar, blocks);
            autoBlock.SetName(firstPoint.x, lastPoint.y);
            boardAutoBlock.Refresh();
            Context.Ctx.Deps.NodeRepository.AddNode(autoBlock);
            return autoBlock;
        }


        /// <summary>
        /// Creates a TrackEnd and connects it to the given connection in a single call.
        /// </summary>
        public void CreateTrackEnd(Vector2 point, Connection connection)
        {
            Node.Connect(CreateTrackEnd(point), connection);
        }

        /// <summary>
        /// A TrackEnd has no board prefab; it exists only as a registered model node named after
        /// its coordinates.
        /// </summary>
        public TrackEnd CreateTrackEnd(Vector2 point)
        {
            var trackEnd = new TrackEnd(point);
            trackEnd.SetName(point.x, point.y);
            Context.Ctx.Deps.NodeRepository.AddNode(trackEnd);

            return trackEnd;
        }

        public BoardWall CreateWall(Vector2 point)
        {
            var wall = Instantiate(WallPrefab, transform);
            wall.SetupWall(point);
            return wall;
        }

        private void CreateWall(Vector3[] points)
        {
            var wall = Instantiate(WallPrefab, transform);
            wall.SetupWall(points);
        }

        /// <summary>
        /// Removing an end point just shortens the wall. Removing an inner point slices the wall,
        /// and the points SlicePoints returns become a separate wall.
        /// </summary>
        public void RemovePointFromWall(BoardWall boardWall, Vector2 point)
        {
            if (boardWall.IsBorderPoint(point))
            {
                boardWall.RemovePoint(point);
                return;
            }

            var splittedWalls = boardWall.SlicePoints(point);
            CreateWall(splittedWalls);
        }

        public void AddPointToWall(BoardWall boardWall, Vector2 point)
        {
            boardWall.AddPoint(point);
        }

        /// <summary>
        /// Concatenates the two point arrays as wall followed by otherWall, first reversing arrays
        /// so that the ends that meet are the closest pair. Example: wall (0,0),(1,0) and otherWall
        /// (0,1),(0,2) are closest at (0,0) and (0,1), so wall is reversed and the result is
        /// (1,0),(0,0),(0,1),(0,2). A wall joined with itself is left as it is.
        /// </summary>
        public void JoinWalls(BoardWall wall, BoardWall otherWall)
        {
            if (wall.Equals(otherWall))
            {
                return;
            }

            var wallPoints = wall.UnscaledPoints();
            var otherWallPoints = otherWall.UnscaledPoints();
            var wallLength = wallPoints.Length;

            var p1 = wallPoints[0];
            var p2 = wallPoints[^1];

            var p3 = otherWallPoints[0];
            var p4 = otherWallPoints[^1];

            var distP1P3 = Vector3.Distance(p1, p3);
            var distP1P4 = Vector3.Distance(p1, p4);
            var distP2P3 = Vector3.Distance(p2, p3);
            var distP2P4 = Vector3.Distance(p2, p4);

            var joinedWallPoints = new Vector3[wallLength + otherWallPoints.Length];

            // Each test needs one pairing strictly closer than the other three. When p2 and p3 are
            // the closest pair, or distances tie, no pairing test passes and the raycast checks
            // for tracks lying between endpoints decide any reversal.
            if (distP1P3 < distP1P4 && distP1P3 < distP2P3 && distP1P3 < distP2P4)
            {
                Array.Reverse(wallPoints);
            }
            else if (distP2P4 < distP2P3 && distP2P4 < distP1P4 && distP2P4 < distP1P3)
            {
                Array.Reverse(otherWallPoints);
            }
            else if (distP1P4 < distP1P3 && distP1P4 < distP2P4 && distP1P4 < distP2P3)
            {
                Array.Reverse(wallPoints);
                Array.Reverse(otherWallPoints);
            }
            else if (CheckIfThereIsTrackBetweenTwoPoints(p2, p4))
            {
                Array.Reverse(wallPoints);
                if (CheckIfThereIsTrackBetweenTwoPoints(p1, p4))
                {
                    Array.Reverse(otherWallPoints);
                }

                if (CheckIfThereIsTrackBetweenTwoPoints(p2, p4))
                {
                    Array.Reverse(otherWallPoints);
                }
            }
            else if (CheckIfThereIsTrackBetweenTwoPoints(p1, p4))
            {
                Array.Reverse(otherWallPoints);
            }
            else if (CheckIfThereIsTrackBetweenTwoPoints(p2, p4))
            {
                Array.Reverse(otherWallPoints);
            }

            Array.Copy(wallPoints, joinedWallPoints, wallPoints.Length);
            Array.Copy(otherWallPoints, 0, joinedWallPoints, wallPoints.Length, otherWallPoints.Length);

            // Both source walls are destroyed and replaced by one wall built from the joined
            // points.
            Destroy(wall.gameObject);
            Destroy(otherWall.gameObject);

            CreateWall(joinedWallPoints);
        }

        /// <summary>
        /// Casts a 2D ray from one point towards the other, no farther than their distance, against
        /// the Tracks layer only. RaycastHit2D converts to true when a collider was hit. It depends
        /// on tracksLayerNum having been set in Awake.
        /// </summary>
        public static bool CheckIfThereIsTrackBetweenTwoPoints(Vector2 from, Vector2 to)
        {
            RaycastHit2D hit =
                Physics2D.Raycast(from, (to - from), Vector2.Distance(from, to), 1 << (tracksLayerNum));
            return hit;
        }

        /// <summary>
        /// Elevation is stored as negative z. Example: grid (1, 2) at elevation 0.5 becomes (96,
        /// 192, -0.5).
        /// </summary>
        public static Vector3 ScalePoint(Vector2 point, float elevation = 0)
        {
            return new Vector3(point.x * ScaleRatioX, point.y * ScaleRatioY, -elevation);
        }


        public static Vector2 ScalePoint2D(Vector2 point)
        {
            return new Vector2(point.x * ScaleRatioX, point.y * ScaleRatioY);
        }
        
        /// <summary>
        /// Besides activating and deselecting the node, this enables a platform's station sign,
        /// which is how signs created disabled in CreateStationSign become visible.
        /// </summary>
        public void ActivateNode(Node node)
        {
            node.Active = true;

            if (node.GetBoardNode() != null)
            {
                node.GetBoardNode().Deselect();
            }

            if (node is Platform {Station: {StationSign: { }}} platform)
            {
                platform.Station.StationSign.SignEnabled = true;
            }
        }

        public void ActivateAll()
        {
            foreach (var node in Context.Ctx.Deps.NodeRepository.GetNodes())
            {
                ActivateNode(node);
            }
        }


        /// <summary>
        /// Each call instantiates a new decoration, painted in the colour set's AllocatedColor.
        /// </summary>
        public void CreatePathDecoration(Semaphore start, IEnumerable<Node> nodes)
        {
            var decoration = Instantiate(PathDecoration, transform);
            decoration.Decorate(start, nodes, Colors.AllocatedColor);
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so only active renderers are
        /// returned.
        /// </summary>
        public SpriteRenderer[] GetSpriteRenderers()
        {
            return GetComponentsInChildren<SpriteRenderer>();
        }

        /// <summary>
        /// Clears the board object and unregisters the node without touching its neighbours.
        /// Callers detach connections first.
        /// </summary>
        private static void RemoveNode(Node node)
        {
            if (node.GetBoardNode() != null)
            {
                node.GetBoardNode().Clear();
            }

            Context.Ctx.Deps.NodeRepository.RemoveNode(node);
        }

        /// <summary>
        /// With a mandatory stop, the route must pass through it on the way to the destination;
        /// without one, the direct lookup is used. Both lookups use DoReverseDistances.
        /// </summary>
        public DistanceMatrix<Station, AutoBlock>.RoutingResult
            DetermineNoShuntingRouting(Station origin, Station mandatoryStop, Station destination)
        {
            if (mandatoryStop != null)
            {
                return DoReverseDistances.FindRoute(origin, mandatoryStop, destination);
            }

            return DoReverseDistances.FindRoute(origin, destination);
        }

        /// <summary>
        /// Same lookup as above, but in BidirectionalDistances.
        /// </summary>
        public DistanceMatrix<Station, AutoBlock>.RoutingResult
            DetermineBidirectionalRouting(Station origin, Station mandatoryStop, Station destination)
        {
            if (mandatoryStop != null)
            {
                return BidirectionalDistances.FindRoute(origin, mandatoryStop, destination);
            }

            return BidirectionalDistances.FindRoute(origin, destination);
        }


        /// <summary>
        /// Snaps x and y to the nearest multiple of 48, which is half of ScaleRatio, and keeps z.
        /// Example: (70, 20, 5) becomes (48, 0, 5). Math.Round sends halves to the even number, so
        /// x of 72 (1.5) becomes 96 and x of 24 (0.5) becomes 0.
        /// </summary>
        public static Vector3 AlignToGrid(Vector3 input)
        {
            return new Vector3(
                ((float) Math.Round(input.x / 48f)) * 48f,
                ((float) Math.Round(input.y / 48f)) * 48f,
                input.z
            );
        }
    }
}
