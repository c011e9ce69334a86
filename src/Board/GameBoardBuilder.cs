/*
 * Builds the railway model for a level from its grid and then derives station connectivity from
 * it. A coroutine scans the grid column by column. For each node cell (semaphore, switch, sink,
 * tunnel portal, freight platform, coach yard, track end or track accessory) it creates the node,
 * then follows each unvisited track direction with LookupTrackAhead to create a track or
 * autoblock; nodes and tracks are joined through the EndpointRegistry by grid point. After the
 * scan it wires tunnels, speed limits, sensors and platform stations. Outside the editor it then
 * builds the station topology graph, from the interlocking or from a grid search, along with the
 * autoblocks reachable from each station track. visitedDirections, the non-empty-area bounds and
 * the sensor dictionaries are instance state shared across these steps, so the topology helpers
 * depend on BuildBoardFromGameGrid having run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Board.Build;
using Game.Context;
using Game.Controller;
using Game.Hud.Notification;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Topology;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Path = Game.Railroad.Path;

namespace Game.Board
{
    /// <summary>
    /// Long loops here yield null whenever IsEnoughForFrame is true, so the returned enumerators
    /// must be driven as coroutines and the board is only complete once they finish.
    /// </summary>
    public class GameBoardBuilder : AbstractController
    {
        /// <summary>
        /// Scene objects the builder works on: GameBoard creates the board objects, GameGrid
        /// supplies the cells, and Interlocking, when assigned, lets the topology be derived from
        /// interlocking paths.
        /// </summary>
        public GameBoard GameBoard;
        public GameGrid GameGrid;
        public Interlocking Interlocking;
        /// <summary>
        /// Per grid cell, a bitmask of the directions already followed, built by OR-ing
        /// TrackDefinition.DirectionMasks entries; it is also passed to LookupTrackBuilder.From and
        /// is cleared once the grid scan ends.
        /// </summary>
        private Dictionary<GridCell, byte> visitedDirections;
        /// <summary>
        /// Bounds taken from GameGrid.NonEmptyArea, indices 0 to 3 in the order rows-before,
        /// columns-after, rows-after, columns-before; EnqueueIfNonempty drops any cell outside
        /// them. They are only set on the grid-search topology path.
        /// </summary>
        private int emptyRowsBefore;
        private int emptyColumnsAfter;
        private int emptyRowsAfter;
        private int emptyColumnsBefore;
        /// <summary>
        /// Autoblocks grouped by their non-zero level character; several autoblocks may share one
        /// character, hence the list. Cleared at the start of every build.
        /// </summary>
        private Dictionary<char, List<AutoBlock>> AutoBlockByRef { get; } = new Dictionary<char, List<AutoBlock>>();
        /// <summary>
        /// Localized texts for the side notifications raised when the autoblock search times out
        /// and when a platform names an unknown station.
        /// </summary>
        public CachedLocalizedString LsAutoBlockSearchTimeouted;
        public CachedLocalizedString LsPlatformWithoutStationStatus;
        public CachedLocalizedString LsPlatformWithoutStationText;
        /// <summary>
        /// Sensors are collected while tracks and autoblocks are created, and wired only after the
        /// scan, once station tracks have been locked.
        /// </summary>
        private readonly Dictionary<DepartureSensor, Track> departureSensors = new Dictionary<DepartureSensor, Track>();
        private readonly Dictionary<AutoBlockRoutingSensor, AutoBlock> autoBlockRoutingSensors =
            new Dictionary<AutoBlockRoutingSensor, AutoBlock>();
        private readonly Dictionary<AutoBlockArrivalSensor, AutoBlock> autoBlockArrivalSensors =
            new Dictionary<AutoBlockArrivalSensor, AutoBlock>();
        /// <summary>
        /// Maps grid points to endpoints so that a node created at a point connects to tracks
        /// already registered there, and a new track connects to the node at its first point.
        /// Recreated per build and cleared after wiring.
        /// </summary>
        public EndpointRegistry Endpoints;
        private InterlockingBuilder interlockingBuilder;
        private bool stationsTopologyFromInterlocking;

        /// <summary>
        /// Returns early in editor mode, leaving StationsTopology as an empty graph, and throws
        /// ArgumentException when a sign cell's symbol has no station, or when nodes or tracks
        /// cannot be joined at a point.
        /// </summary>
        public IEnumerator BuildBoardFromGameGrid(Level.Level level)
        {
            var railNetwork = level.RailNetwork;
            
            // ToDictionary throws if two stations share a LevelChar.
            var stationsByRef = railNetwork.Stations.Select(station => station.CreateStation())
                .ToDictionary(station => station.LevelChar);
            Deps.StationRepository.SetStations(stationsByRef);

            // Maps a platform's track reference to its station and platform number.
            // LookupTrackAhead consults it by track name before falling back to the station letter
            // and platform number found on the grid; a duplicate trackRef makes ToDictionary
            // throw.
            var platformsByRef = railNetwork.Stations.SelectMany(station =>
                    station.platformsData.Select(platformData =>
                        new Tuple<string, Station, int>(platformData.trackRef, Deps.StationRepository.GetStationByRef(station.LevelChar), platformData.platformNum)))
                .ToDictionary(t => t.Item1, t => new Tuple<Station, int>(t.Item2, t.Item3));
            
            Endpoints = new EndpointRegistry();
            visitedDirections = new Dictionary<GridCell, byte>();
            // Collected during the scan because sink positions and tunnels can only be finalised
            // once all connections exist.
            var sinkEntries = new HashSet<BoardSinkEntry>();
            var tunnelPortals = new HashSet<TunnelPortal>();
            // Freight platform and coach yard cells; their station is resolved after the scan,
            // when every station track has been created.
            var gridCellsWithStationAssigned = new HashSet<GridCell>();

            // Needed when rebuilding the grid 
            AutoBlockByRef.Clear();
            departureSensors.Clear();
            autoBlockRoutingSensors.Clear();
            autoBlockArrivalSensors.Clear();
            
            // Column-major order matters. A node is created before the tracks leading out of it
            // are followed, and each track registers its far end; a node met later at that far
            // point picks the track up from the registry in CreateAndConnectPoint.
            for (var column = 0; column < GameGrid.ColumnsCount(); column++)
            {
                for (var row = 0; row < GameGrid.RowsCount(); row++)
                {
                    // Consume a part of the iterations targeted at this frame while constructing the board.
                    if (IsEnoughForFrame)
                    {
                        yield return null;
                    }
                    
                    // The cell may already have an entry, so one is added only when absent.
                    var gridCell = GameGrid.GetGridCell(column, row);
                    if (!visitedDirections.ContainsKey(gridCell))
                    {
                        visitedDirections.Add(gridCell, 0);
                    }

                    // Sign cells carry no track; they only get a station sign bound to the station
                    // with the same symbol.
                    if (gridCell.Content == GridCell.ContentType.Sign)
                    {
                        if (!stationsByRef.ContainsKey(gridCell.Symbol)) throw new ArgumentException($"Station map does not contain: '{gridCell.Symbol}'");
                        var station = stationsByRef[gridCell.Symbol];
                        GameBoard.CreateStationSign(gridCell, station.Name).InitStationSign(station);
                    }
                    else
                    {
                        Semaphore semaphore = null;
                        if (gridCell.IsSemaphore())
                        {
                            // Falls back to GridDirection.Zero when the level stores no direction
                            // for this cell.
                            var direction = level.SemaphoreContent.GetSemaphoreDirection(gridCell.Column, gridCell.Row) ?? GridDirection.Zero;
                            // Auto east or west contents give Auto, manual east or west give
                            // Manual, and any other semaphore content gives Shunting.
                            var semaphoreType = gridCell.Content == GridCell.ContentType.AutoSemaphoreEast 
                                                || gridCell.Content == GridCell.ContentType.AutoSemaphoreWest
                                    ? Semaphore.SemaphoreType.Auto
                                    :  gridCell.Content == GridCell.ContentType.ManualSemaphoreEast 
                                       || gridCell.Content == GridCell.ContentType.ManualSemaphoreWest
                                            ? Semaphore.SemaphoreType.Manual
                                            : Semaphore.SemaphoreType.Shunting;
                                                    
                            semaphore = CreateAndConnectSemaphore(column, row, direction, semaphoreType);
    
                            // When the level lists semaphores, the facing is taken from the entry
                            // at the same grid point. SingleOrDefault throws if two entries share
                            // that point, and a missing entry passes a null azimuth to
                            // AzimuthToDirection.
                            if (semaphore != null && level.SemaphoreContent.semaphores != null && level.SemaphoreContent.semaphores.Any())
                            {
                                var facingAzimuth = level.SemaphoreContent.semaphores.SingleOrDefault(semaphoreContent => semaphoreContent.gridPoint == semaphore.GridPoint)?.facingAzimuth;
                                semaphore.GridDirection = GridDirection.AzimuthToDirection(facingAzimuth);
                            }
                        }

                        if (gridCell.IsTunnelPortal())
                        {
                            // The null-forgiving ContentId!.Value throws InvalidOperationException
                            // if a tunnel portal cell has no content id.
                            var tunnelPortal = CreateAndConnectTunnelPortal(column, row, gridCell.ContentId!.Value);
                            tunnelPortals.Add(tunnelPortal);
                        }

                        if (gridCell.IsFreightPlatform())
                        {
                            gridCellsWithStationAssigned.Add(gridCell);
                            CreateAndConnectFreightPlatform(column, row);
                        }

                        if (gridCell.IsCoachYard())
                        {
                            gridCellsWithStationAssigned.Add(gridCell);
                            CreateAndConnectCoachYard(column, row);
                        }

                        // A sink is created for the cell. Only when exactly one registered track
                        // already ends here is the run to the east followed; in both cases east is
                        // then marked as visited for this cell.
                        if (gridCell.IsSink())
                        {
                            var sinkEntry = CreateSink(column, row);
                            sinkEntries.Add(sinkEntry.BoardSinkEntry);
                            if (sinkEntry.Connections.Count == 1)
                            {
                                LookupTrackAhead(gridCell, GridDirection.E, stationsByRef, platformsByRef);
                            }

                            visitedDirections[gridCell] |= TrackDefinition.DirectionMasks[GridDirection.E];
                        }

                        // The switch connects to every track already ending at its point; its
                        // remaining directions are followed in the loop below.
                        if (gridCell.IsSwitch())
                        {
                            CreateAndConnectSwitch(column, row);
                        }

                        // Walls are not railway nodes: a cell either extends the neighbouring wall
                        // or starts a new one.
                        if (gridCell.IsVisibleWall())
                        {
                            var wall = gridCell.GetNeighbourWall();
                            var wallPoint = new Vector2(column, row);
                            if (wall == null)
                                GameBoard.CreateWall(wallPoint);
                            else
                                wall.AddPoint(wallPoint);
                        }

                        if (gridCell.IsTrackEnd())
                        {
                            CreateAndConnectTrackEnd(column, row);
                        }

                        if (gridCell.IsTrackAccessory())
                        {
                            CreateAndConnectTrackAccessory(column, row, gridCell.Content);
                        }

                        // Sinks are not in this list because their only lookup is the eastward one
                        // above.
                        if (gridCell.IsSemaphore() || gridCell.IsSwitch() || gridCell.IsTrackEnd()
                                                   || gridCell.IsTrackAccessory() || gridCell.IsTunnelPortal()
                                                   || gridCell.IsFreightPlatform() || gridCell.IsCoachYard())
                        {
                            // Each track direction from a node is followed at most once per cell;
                            // the bit is set after the lookup, so the loop never starts a second
                            // lookup from this cell in the same direction.
                            foreach (var direction in GridDirection.AllDirections)
                            {
                                if (gridCell.HasTrack(direction) &&
                                    (visitedDirections[gridCell] & TrackDefinition.DirectionMasks[direction]) == 0)
                                {
                                    LookupTrackAhead(gridCell, direction, stationsByRef, platformsByRef);
                                    visitedDirections[gridCell] |= TrackDefinition.DirectionMasks[direction];
                                }
                            }

                            // A default facing is computed when the level has no semaphore list or
                            // gave this semaphore a zero direction.
                            if (semaphore != null)
                            {
                                if (level.SemaphoreContent.semaphores == null || !level.SemaphoreContent.semaphores.Any() ||
                                    semaphore.GridDirection.IsZero)
                                {
                                    // East-variant contents default to East and every other
                                    // semaphore content defaults to West.
                                    var semaphoreDefaultDirection = gridCell.Content == GridCell.ContentType.AutoSemaphoreEast
                                                                    || gridCell.Content == GridCell.ContentType.ManualSemaphoreEast
                                                                    || gridCell.Content == GridCell.ContentType.ShuntingSemaphoreEast
                                            ? RailroadDirection.East
                                            : RailroadDirection.West;

                                    // A semaphore next to an autoblock simply faces grid E or W
                                    // according to its default.
                                    if (semaphore.Connections.Any(conn => conn is AutoBlock))
                                    {
                                        semaphore.GridDirection = semaphoreDefaultDirection == RailroadDirection.East
                                            ? GridDirection.E
                                            : GridDirection.W;
                                    }
                                    else
                                    {
                                        // Only plain tracks count here; other connection types are
                                        // ignored for the facing decision.
                                        var trackConnections = new List<Track>();
                                        semaphore.Connections.ForEach(connection =>
                                        {
                                            if (connection is Track track) trackConnections.Add(track);
                                        });

                                        // With one track, the semaphore faces along the azimuth
                                        // toward that track when the track's heading differs from
                                        // the default, and the opposite way when it matches. With
                                        // zero or more than two tracks the facing is left
                                        // unchanged.
                                        if (trackConnections.Count == 1)
                                        {
                                            if (trackConnections.First().HeadingFrom(semaphore) != semaphoreDefaultDirection)
                                            {
                                                semaphore.GridDirection = GridDirection
                                                    .AzimuthToDirection(
                                                        trackConnections.First().AzimuthFrom(semaphore))
                                                    .Opposite();
                                            }
                                            else
                                            {
                                                semaphore.GridDirection = GridDirection
                                                    .AzimuthToDirection(
                                                        trackConnections.First().AzimuthFrom(semaphore));
                                            }
                                        }
                                        else if (trackConnections.Count == 2)
                                        {
                                            // Works out which way a pair of tracks runs from the
                                            // semaphore. For example, a first azimuth of 0 with a
                                            // last of 45 gives East, and 180 with 225 gives West.
                                            // Otherwise an azimuth in (0, 180] gives East, so 90
                                            // gives East while 0 (with a last azimuth other than
                                            // 45) and 270 give West.
                                            RailroadDirection GetRailroadDirection()
                                            {
                                                var firstAzimuth = trackConnections.First().AzimuthFrom(semaphore);
     
                                                if (firstAzimuth == 0 || firstAzimuth == 180)
                                                {
                                                    var lastAzimuth = trackConnections.Last().AzimuthFrom(semaphore);
                                                    if (lastAzimuth == 45 || lastAzimuth == 225)
                                                    {
                                                        return firstAzimuth == 0
                                                           ? RailroadDirection.East
                                                           : RailroadDirection.West;
                                                    }
                                                }
                                                
                                                return 0 < firstAzimuth && firstAzimuth <= 180
                                                    ? RailroadDirection.East
                                                    : RailroadDirection.West;
                                            }

                                            var semaphoreDirection = GetRailroadDirection();
                                            
                                            // If the pair runs against the default, the semaphore
                                            // faces opposite the first track's azimuth; otherwise
                                            // it faces opposite the last track's azimuth.
                                            if (semaphoreDirection != semaphoreDefaultDirection)
                                            {
                                                semaphore.GridDirection = GridDirection
                                                    .AzimuthToDirection(
                                                        trackConnections.First().AzimuthFrom(semaphore))
                                                    .Opposite();
                                            }
                                            else
                                            {
                                                semaphore.GridDirection = GridDirection
                                                    .AzimuthToDirection(
                                                        trackConnections.Last().AzimuthFrom(semaphore))
                                                    .Opposite();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Lookups are finished; the mask map is only needed during the scan.
            visitedDirections.Clear();

            // Sink positions are adjusted after the scan so that they can take every connection
            // made to them into account.
            foreach (var sinkEntry in sinkEntries)
            {
                sinkEntry.AdjustPosition();
            }

            // Portals are paired by tunnel id, and an id with fewer than two portals gets no
            // tunnel. A length override for the id marks a direct connector: a straight line
            // between the first two portals with the overridden build length.
            foreach (var portals in tunnelPortals.GroupBy(tunnelPortal => tunnelPortal.TunnelId))
            {
                if (portals.Count() < 2)
                {
                    continue;
                }

                var directConnector = railNetwork.LengthOverrides.ContainsKey(portals.Key);
                var tunnel = CreateAndConnectTunnel(portals, directConnector);
                if (directConnector)
                {
                    tunnel.BuildLength = railNetwork.LengthOverrides[tunnel.TunnelId];
                }
            }
            
            // Example: with no level-wide index, an autoblock gets 3 and any other connection gets
            // 2; a level-wide MostAbundantSpeedIdx replaces both. A SpeedOverrides entry for the
            // connection's name wins over all of these.
            foreach (var connection in Deps.NodeRepository.GetNodes().OfType<Connection>())
            {
                int speedIdx;
                if (railNetwork.MostAbundantSpeedIdx.HasValue) 
                {
                    speedIdx = railNetwork.MostAbundantSpeedIdx.Value;
                } 
                else if (connection is AutoBlock)
                {
                    speedIdx = 3;
                }
                else
                {
                    speedIdx = 2;
                }
                connection.MaxSpeedIdx = railNetwork.SpeedOverrides.ContainsKey(connection.Name) ?
                    railNetwork.SpeedOverrides[connection.Name] : speedIdx;
            }

            // Locking runs only after every station track has been created and assigned to its
            // station.
            stationsByRef.Values.SelectMany(station => station.Tracks.Values).ForEach(track => track.LockStationTrack());

            // Each departure sensor is bound to its track and registered with that track's station
            // under the track's platform number.
            foreach (var departureSensor in departureSensors)
            {
                departureSensor.Key.AssignToConnection(departureSensor.Value);
                departureSensor.Value.Station.AddDepartureSensor(departureSensor.Value.StationNumber, departureSensor.Key);
            }

            // Autoblock sensors are added to the accessory container of their autoblock now that
            // all autoblocks exist.
            foreach (var routingSensor in autoBlockRoutingSensors)
            {
                GameBoard.GetTrackAccessoryContainer(routingSensor.Value).AddTrackAccessory(routingSensor.Key);
            }

            foreach (var arrivalSensor in autoBlockArrivalSensors)
            {
                GameBoard.GetTrackAccessoryContainer(arrivalSensor.Value).AddTrackAccessory(arrivalSensor.Key);
            }

            // Platforms and yards take their station from the tracks around them, which now carry
            // their stations.
            foreach (var gridCell in gridCellsWithStationAssigned)
            {
                AssignStationForGridCell(gridCell);
            }
            
            Endpoints.Clear();

            // The interlocking is built as a Task that is not awaited here, only when an
            // Interlocking is assigned; otherwise the task stays null.
            Task buildInterlockingTask = null;
            
            if (Interlocking != null)
            {
                interlockingBuilder = new InterlockingBuilder();
                buildInterlockingTask = interlockingBuilder.Build();
            }

            // Build stations topology
            GameBoard.StationsTopology = new TopologyGraph<Station, AutoBlock>();
            
            // In the editor no topology, reachability or distance data is built.
            if (Deps.CurrentMode == GameMode.Editor)
            {
                yield break;
            }
            
            // For restricted-building levels other than rush hour, the topology is built from the
            // interlocking once its task completes. The continuation runs on the current
            // synchronization context so that StartCoroutine is called from the same context as
            // this coroutine. With no Interlocking the null task skips this, and the topology
            // stays empty.
            if (!level.LevelDefinition.UnrestrictedBuildingEnabled && 
                level.LevelDefinition.ScoringModel != ScoringModel.RushHour)
            {
                buildInterlockingTask?.ContinueWith(_ => StartCoroutine(ConstructStationsTopologyFromInterlocking(stationsByRef.Values)), 
                    TaskScheduler.FromCurrentSynchronizationContext());
                yield break;
            }

            // The search bounds must be set before ConstructStationsTopologyFromGrid, whose
            // EnqueueIfNonempty reads them.
            var nonEmptyArea = GameGrid.NonEmptyArea;
            emptyRowsBefore = nonEmptyArea[0];
            emptyColumnsAfter = nonEmptyArea[1];
            emptyRowsAfter = nonEmptyArea[2];
            emptyColumnsBefore = nonEmptyArea[3];
            
            // Yielding the nested enumerator makes Unity run it to completion before this
            // coroutine resumes, so the topology exists before reachability and distances are
            // computed.
            yield return ConstructStationsTopologyFromGrid(stationsByRef.Values);
            
            yield return ConstructReachableAutoBlocksFromGrid(stationsByRef.Values, Deps.NodeRepository.GetAutoBlocks());
            
            // Distance tables are built from the finished topology and only when the level has
            // stations.
            if (stationsByRef.Count > 0 && GameBoard.StationsTopology != null)
            {
                GameBoard.NoReverseDistances.ConstructWithoutReversing(GameBoard.StationsTopology);
                GameBoard.DoReverseDistances.ConstructWithReversing(GameBoard.StationsTopology);
                GameBoard.BidirectionalDistances.ConstructBidirectional(GameBoard.StationsTopology);
            }
        }

        /// <summary>
        /// Computes, for every station track and every autoblock, the set of autoblocks reachable
        /// from it. The work is bounded by a 10-second real-time deadline checked before each
        /// connection.
        /// </summary>
        private IEnumerator ConstructReachableAutoBlocksFromGrid(IEnumerable<Station> stations, IEnumerable<AutoBlock> autoBlocks)
        {
            var autoBlockSearchTimeouted = false;
            var topologySearchDeadline = UnityEngine.Time.realtimeSinceStartup + 10f;
            
            GameBoard.ReachableAutoBlocks = new Dictionary<Connection, ISet<AutoBlock>>();
            // Station tracks come first, then autoblocks. The sequence is lazy and is enumerated
            // again in the timeout branch.
            var inputTracks = stations.SelectMany(s => s.Tracks.Values).Concat<Connection>(autoBlocks);
            foreach (var connection in inputTracks)
            {
                if (IsEnoughForFrame) yield return null;
                if (UnityEngine.Time.realtimeSinceStartup > topologySearchDeadline) // Search can time out in case the map is too big for extensive search
                {
                    autoBlockSearchTimeouted = true;
                    break;
                }
                GameBoard.ReachableAutoBlocks[connection] = ReachableAutoBlocksFrom(connection);
            }

            // In case of timeout, fall back to reporting all autoblocks everywhere.
            // The AI is made aware of the problem and will not allow parking a train in the lobby, 
            // there is no risk of actually sending a train into a sidetrack that is not reachable from depot
            //   (player will be faced with WRONG ROUTE error)
            if (autoBlockSearchTimeouted)
            {
                // On timeout one shared set of all autoblocks replaces every entry, including
                // those already computed.
                var allAutoblocks = new HashSet<AutoBlock>(autoBlocks);
                foreach (var connection in inputTracks)
                {
                    GameBoard.ReachableAutoBlocks[connection] = allAutoblocks;
                }

                Deps.NotificationController.CreateSideNotification()
                    .Text(LsAutoBlockSearchTimeouted)
                    .CanBeDismissed(true);
            }
        }

        /// <remarks>The reachable autoblock map is considered undirected - loop sidetracks are not taken into account
        /// when computing reachability, because the reachable autoblock set of a single
        /// autoblock tracks the track from station platform as well and the map would be asymmetric.
        /// <p/>Alternatively we would have to compute full paths from every single autoblock to another which
        /// is pretty computationally intensive.</remarks>
        private ISet<AutoBlock> ReachableAutoBlocksFrom(Connection track)
        {
            // The union of the searches from both end cells of the connection, so a track reaches
            // whatever either of its ends reaches.
            var one = GameGrid.GetGridCell(track.EndPointGridPoints[0]);
            var two = GameGrid.GetGridCell(track.EndPointGridPoints[1]);
            return new HashSet<AutoBlock>(ReachableAutoBlocks(one).Concat(ReachableAutoBlocks(two)).Distinct());
        }

        // BFS starting from gridCell while connectors are not auto-blocks
        private IEnumerable<AutoBlock> ReachableAutoBlocks(GridCell gridCell)
        {
            // The autoblocks attached to the board semaphore on a cell; the cell is expected to
            // hold a semaphore.
            IEnumerable<AutoBlock> SemaphoreAutoBlocks(GridCell cell) =>
                cell.GetBoardSemaphore().Semaphore.Connections.OfType<AutoBlock>();

            // A search stops at a semaphore cell that has at least one autoblock connection.
            bool IsDestination(GameGrid.DirectionalVisitedCell visitedCell)
            {
                if (!VisitedCell.SemaphoreContentTypes.Contains(visitedCell.GridCell.Content))
                {
                    return false;
                }
                return SemaphoreAutoBlocks(visitedCell.GridCell).Any();
            }

            var result = new List<AutoBlock>();
            // A sink cell gives an empty list, so a track ending in a sink contributes nothing
            // from that end.
            if (gridCell.IsSink())
            {
                // Before sink is placed, track ends there and cannot be reversed by train.
                // AI will refuse to park a train on a 'sink' track - WRONG_ROUTE 
                return result;
            }
            
            // Picks the direction handed to SearchConnector. One track direction gives its
            // opposite. With two, the direction away from an autoblock neighbour is taken.
            // Otherwise, if the neighbour in the first direction has any station track, the second
            // direction is taken, else the first. Any other count throws ArgumentException.
            GridDirection DirectionToSearchFrom()
            {
                var directions = gridCell.TrackDirections();
                switch (directions.Count)
                {
                    case 1: return directions.Single().Opposite();
                    case 2:
                        var one = gridCell.Move(directions[0]);
                        var two = gridCell.Move(directions[1]);
                        if (one.IsAutoBlock()) return directions[1];
                        if (two.IsAutoBlock()) return directions[0];
                        // Otherwise take non-station direction ... or first
                        return !one.GetBoardTracks().All(track => track.Track.Station == null) ? directions[1] : directions[0];
                }
                throw new ArgumentException("Invalid grid cell to start search from");
            }

            // Each destination semaphore adds its autoblock to the result, and the callback
            // returns false. Single requires exactly one autoblock on that semaphore and throws
            // InvalidOperationException if there are more.
            GameGrid.SearchConnector(gridCell, DirectionToSearchFrom(), IsDestination,
                (visitedCell, originVisitedCell) =>
                {
                    var autoBlock = SemaphoreAutoBlocks(visitedCell.GridCell).Single();
                    result.Add(autoBlock);
                    return false;
                });
            
            return result;
        }

        /// <summary>
        /// Follows one run of track from a node cell. It creates either an autoblock, with its
        /// optional routing and arrival sensors, or a plain track, which gets a station, a platform
        /// number and an optional departure sensor.
        /// </summary>
        private void LookupTrackAhead(GridCell gridCell, GridDirection direction, Dictionary<char, Station> stationsByRef, Dictionary<string, Tuple<Station,int>> platformsByRef)
        {
            var lookupBuilder = LookupTrackBuilder.From(gridCell, direction, visitedDirections);
            
            var points = lookupBuilder.GetPoints();
            
            // A run of zero or one point creates nothing.
            if (points.Count <= 1) // single track can be present when we exit the map at site side
                return;
            
            // A positive AutoBlock value is the number of blocks, and it turns the run into an
            // autoblock instead of a plain track.
            if (lookupBuilder.AutoBlock > 0)
            {
                var autoBlock = CreateAndConnectAutoBlock(lookupBuilder.NodeName, points, lookupBuilder.AutoBlock);
                
                // A '\0' node name means the autoblock has no level reference and is not indexed.
                if (lookupBuilder.NodeName != '\0')
                {
                    if (!AutoBlockByRef.ContainsKey(lookupBuilder.NodeName))
                    {
                        AutoBlockByRef[lookupBuilder.NodeName] = new List<AutoBlock>();
                    }
                    AutoBlockByRef[lookupBuilder.NodeName].Add(autoBlock);
                }
                
                // Not belonging to map, but to autoblock
                if (lookupBuilder.AutoBlockRoutingSensor)
                {
                    // The sensor is created on the autoblock's container now, and is recorded to
                    // be added to that container once the scan is done.
                    var sensorContainer = GameBoard.GetTrackAccessoryContainer(autoBlock);
                    var routingSensor =
                        (AutoBlockRoutingSensor) GameBoard.CreateTrackAccessory(sensorContainer,
                            TrackAccessory.AccessoryType.AutoblockRoutingSensor);
                    autoBlockRoutingSensors.Add(routingSensor, autoBlock);
                }

                if (lookupBuilder.AutoBlockArrivalSensor)
                {
                    var sensorContainer = GameBoard.GetTrackAccessoryContainer(autoBlock);
                    var arrivalSensor = (AutoBlockArrivalSensor)
                        GameBoard.CreateTrackAccessory(sensorContainer,
                            TrackAccessory.AccessoryType.AutoblockArrivalSensor);
                    autoBlockArrivalSensors.Add(arrivalSensor, autoBlock);
                }
            }
            else
            {
                // The station comes first from platformsByRef by the new track's name, then from a
                // grid station letter combined with a positive platform number; otherwise the
                // track stays outside any station.
                var track = CreateAndConnectTrack(points);
                Station station;
                int? stationNumber;

                if (platformsByRef.ContainsKey(track.Name))
                {
                    (station, stationNumber) = platformsByRef[track.Name];
                }
                else
                {
                    if (lookupBuilder.NodeName != '\0' && lookupBuilder.PlatformNumber > 0)
                    {
                        if (!stationsByRef.ContainsKey(lookupBuilder.NodeName))
                        {
                            // This is not a runtime exception until a better way is found to handle this (loading of a map with trains on it)
                            // As a stop gap mesasure, the platform is turned into a track until a better implementation is done.,.
                            Debug.LogWarning($"Station [{lookupBuilder.NodeName}] not found in station definitions. Platform at [{gridCell.Row},{gridCell.Column} turned to plain track.");
                            // An unknown station letter leaves the track as plain track and raises
                            // a notification focused on it. In the editor, clicking removes the
                            // platform and dismisses the notification; in the default mode it can
                            // just be dismissed. The early return also skips the departure sensor.
                            var notification = Deps.NotificationController.CreateSideNotification()
                                .Text(LsPlatformWithoutStationText)
                                .Focus(track.GetBoardNode().GetBounds());
                            switch (Deps.CurrentMode)
                            {
                                case GameMode.Editor: 
                                    notification.Status(LsPlatformWithoutStationStatus)
                                        .OnClickCallback(_ =>
                                        {
                                            Deps.GameGrid.RemovePlatform(null, track);
                                            notification.Dismiss(2, true);
                                        });
                                    break;
                                // Matches the GameMode value 0; other modes get neither behaviour.
                                case default(GameMode):
                                    notification.CanBeDismissed();
                                    break;
                            }
                            
                            return;
                        }
                        
                        station = stationsByRef[lookupBuilder.NodeName];
                        stationNumber = lookupBuilder.PlatformNumber;
                    }
                    else
                    {
                        station = null;
                        stationNumber = null;
                    }
                }
                
                if (station != null)
                {
                    // The track occupies its platform number in the station, replacing any earlier
                    // track with the same number. For a station named Alpha and platform 2 the
                    // friendly name becomes "Alpha #2".
                    station.Tracks[stationNumber!.Value] = track;
                    track.FriendlyName = $"{station.Name} #{stationNumber}";
                    track.SetStation(station, stationNumber.Value);
                }
                
                if (lookupBuilder.DepartureSensor)
                {
                    // The departure sensor sits one column east of the track's first point.
                    var departureSensor = (DepartureSensor) GameBoard.CreateTrackAccessory(track, track.EndPointGridPoints[0] + new Vector2(1,0), TrackAccessory.AccessoryType.DepartureSensor);
                    departureSensors.Add(departureSensor, track);
                }
            }
        }

        /// <summary>
        /// The first bendpoint must already hold a node unless no track is registered there, which
        /// keeps a track from extending another track directly. The last bendpoint is registered so
        /// that the node created there later connects to this track.
        /// </summary>
        private Track CreateAndConnectTrack(List<Vector2> bendpoints)
        {
            var endpoint = Endpoints.GetOrCreateEndpoint(bendpoints.First());

            if (endpoint.Point == null && endpoint.Tracks.Count > 0)
            {
                throw new ArgumentException("Can not extend track justy by another track");
            }

            var track = GameBoard.CreateTrack(bendpoints);

            Node.Connect(endpoint.Point, track);
            if (bendpoints.First() == bendpoints.Last())
            {
                // A closed loop sidetrack must be connected on both ends
                Node.Connect(endpoint.Point, track);
            }

            Endpoints.RegisterTrack(bendpoints.Last(), track);
            track.Active = true;
            return track;
        }

        /// <summary>
        /// Semaphores, sinks, portals, platforms, yards and track ends all share the point rules of
        /// CreateAndConnectPoint.
        /// </summary>
        private Semaphore CreateAndConnectSemaphore(float x, float y, GridDirection facing, Semaphore.SemaphoreType type)
        {
            var point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateSemaphore(point, type, facing));
        }

        /// <summary>
        /// Unlike CreateAndConnectPoint, a switch accepts any number of tracks ending at its point
        /// and connects all of them; it throws only when the point is occupied.
        /// </summary>
        private Switch CreateAndConnectSwitch(float x, float y)
        {
            var point = new Vector2(x, y);

            var endpoint = Endpoints.GetOrCreateEndpoint(point);

            if (endpoint.IsOccupied)
            {
                throw new ArgumentException("Semaphore / switch / sink already present there: " + point);
            }

            var swich = GameBoard.CreateSwitch(point);
            endpoint.Tracks.ForEach(connection => Node.Connect(swich, connection));
            Endpoints.RegisterSwitch(point, swich);
            swich.Active = true;
            return swich;
        }

        private FreightPlatformEntry CreateAndConnectFreightPlatform(int x, int y)
        {
            var point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateFreightPlatform(point));
        }

        private CoachYardEntry CreateAndConnectCoachYard(int x, int y)
        {
            var point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateCoachYard(point));
        }

        /// <summary>
        /// The object at the cell's point must implement IBoardConnectionBoundToStation; its
        /// connection receives the station found around the cell.
        /// </summary>
        private void AssignStationForGridCell(GridCell gridCell)
        {
            var stationForCell = FindStationForGridCell(gridCell);
            GridCell.GetObject<IBoardConnectionBoundToStation>(gridCell.GetPoint()).ConnectionBoundToStation.Station = stationForCell;
        }
        
        /// <summary>
        /// For levels whose game version is at or after the one in the check, the new lookup is
        /// used. Older levels use the old lookup whenever it finds a station; if that station
        /// differs from the new one, analytics are told unless the level was loaded from a save.
        /// </summary>
        private Station FindStationForGridCell(GridCell gridCell)
        {
            var currentLevel = Deps.LevelController.CurrentLevel;
            // This check is here for backwards compatibility to games started prior to version 1.2.12
            // where the layout of the board has been changed to ensure that the station for freight platforms and coach yards is correctly assigned
            var adjacentStation = GameGrid.FindStationAround(gridCell);
            if (StringUtils.CompareVersions(currentLevel.LevelDefinition.GameVersion, "1.2.12") >= 0) 
            {
                return adjacentStation;
            }
            
            var adjacentStationOld = GameGrid.FindStationAroundOld(gridCell); 
            if (adjacentStationOld == null)
            {
                return adjacentStation;
            }
            
            if (Equals(adjacentStationOld, adjacentStation))
            {
                return adjacentStation;
            }
            
            if (!Deps.LevelController.LoadedFromSave)
                Deps.AnalyticsController.SendCoachYardMisplacedWarning(currentLevel, adjacentStationOld, adjacentStation);
                
            return adjacentStationOld;
        }

        private SinkEntry CreateSink(float x, float y)
        {
            var point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateSink(point));
        }

        /// <summary>
        /// Shared rule for single-point nodes: the point must be unoccupied and have at most two
        /// tracks ending there, and the new node connects to each of them before being registered.
        /// For example, a track end with three incoming tracks throws.
        /// </summary>
        private T CreateAndConnectPoint<T>(Vector2 point, Func<T> nodeConstructor) where T : Point
        {
            var endpoint = Endpoints.GetOrCreateEndpoint(point);

            if (endpoint.IsOccupied)
            {
                throw new ArgumentException("Some point already present there:" + point);
            }

            if (endpoint.Tracks.Count > 2)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed: " + point);
            }

            T entry = nodeConstructor();
            endpoint.Tracks.ForEach(connection => Node.Connect(entry, connection));
            entry.Active = true;

            Endpoints.RegisterPoint(point, entry);
            return entry;
        }

        /// <summary>
        /// Builds the tunnel for a group of at least two portals. The line runs between the first
        /// two portals, either routed by BoardTunnel.TunnelConnector or straight for a direct
        /// connector, while every portal in the group is passed to CreateTunnel.
        /// </summary>
        private Tunnel CreateAndConnectTunnel(IGrouping<int, TunnelPortal> portals, bool directConnector)
        {
            var portalGridCells = portals.Select(portal => GameGrid.GetGridCell(portal.GridPoint)).ToArray();
            
            List<Vector2> tunnelLinePoints = null; 
            if (!directConnector)
            {
                tunnelLinePoints = BoardTunnel.TunnelConnector(portalGridCells[0], portalGridCells[1]);
            }

            // The straight line is used for direct connectors and whenever TunnelConnector
            // returned null.
            tunnelLinePoints ??= new List<GridCell> { portalGridCells[0], portalGridCells[1] }
                .Select(cell => cell.GetPoint()).ToList();

            var tunnel = GameBoard.CreateTunnel(portals.Key, tunnelLinePoints, portals.ToArray());
            tunnel.Active = true;
            return tunnel;
        }

        private TunnelPortal CreateAndConnectTunnelPortal(float x, float y, int id)
        {
            var point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateTunnelPortal(id, point));
        }

        /// <summary>
        /// Accessories at a point share one container. An existing container is reused, while any
        /// other occupant throws; otherwise a new container connects to the tracks already ending
        /// there.
        /// </summary>
        private void CreateAndConnectTrackAccessory(int x, int y, GridCell.ContentType type)
        {
            var point = new Vector2(x, y);
            var endpoint = Endpoints.GetOrCreateEndpoint(point);
            TrackAccessoryContainer container;

            if (endpoint.IsOccupied)
            {
                if (endpoint.TrackAccessoryContainer == null)
                {
                    throw new ArgumentException("Other point already present there: " + point);
                }

                container = endpoint.TrackAccessoryContainer;
            }
            else
            {
                container = GameBoard.CreateTrackAccessoryContainer(point);
                endpoint.Tracks.ForEach(connection => Node.Connect(container, connection));
                Endpoints.RegisterTrackAccessoryContainer(point, container);
            }

            switch (type)
            {
                case GridCell.ContentType.RoutingSensor:
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.RoutingSensor);
                    break;
                case GridCell.ContentType.ArrivalSensor:
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.ArrivalSensor);
                    break;
                case GridCell.ContentType.BothTrackSensors:
                    // We actually create two different sensors each time - position of routing and arrival sensor is not user-editable
                    // so placing two apposite sensors on the same spot is considered OK. It is possible to break this
                    // conception and let the sensors be at different positions, distinctly user-user-editable, in the future.
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.RoutingSensor);
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.ArrivalSensor);
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, "Content Type is not a TrackAccessory");
            }
        }

        /// <summary>
        /// The start point may have at most one registered track, and the autoblock is attached to
        /// the semaphore there. Its last point is registered so that the semaphore at the far end
        /// connects to it when created.
        /// </summary>
        private AutoBlock CreateAndConnectAutoBlock(char levelChar, IList<Vector2> points, int blocks)
        {
            var p1 = points.First();
            var p2 = points.Last();

            var endpoint = Endpoints.GetOrCreateEndpoint(p1);

            if (endpoint.Tracks.Count > 1)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed");
            }

            var autoBlock = GameBoard.CreateAutoBlock(levelChar, points, blocks);
            Node.Connect(endpoint.Semaphore, autoBlock);
            Endpoints.RegisterAutoBlock(p2, autoBlock);
            autoBlock.Active = true;
            return autoBlock;
        }

        private void CreateAndConnectTrackEnd(int column, int row)
        {
            var point = new Vector2(column, row);
            CreateAndConnectPoint(point, () => GameBoard.CreateTrackEnd(point));
        }

        /// <summary>
        /// Each station is explored eastward and then westward, one nested coroutine at a time.
        /// </summary>
        private IEnumerator ConstructStationsTopologyFromGrid(IEnumerable<Station> stations)
        {
            foreach (var station in stations)
            {
                yield return ExploreReachableStationsInGrid(GameBoard.StationsTopology, station, RailroadDirection.East);
                yield return ExploreReachableStationsInGrid(GameBoard.StationsTopology, station, RailroadDirection.West);
            }
        }

        private IEnumerator ConstructStationsTopologyFromInterlocking(IEnumerable<Station> stations)
        {
            foreach (var station in stations)
            {
                yield return ExploreReachableStationsInInterlocking(GameBoard.StationsTopology, station, RailroadDirection.East);
                yield return ExploreReachableStationsInInterlocking(GameBoard.StationsTopology, station, RailroadDirection.West);
            }
        }
        
        /// <remarks>
        /// Breadth First Search-based topology explorer - will finish when all reachable sidetrack ends have been
        /// added to the topology graph.
        /// </remarks>
        private IEnumerator ExploreReachableStationsInGrid(TopologyGraph<Station, AutoBlock> topologyGraph, 
            Station station, RailroadDirection direction)
        {
            // Cells are dequeued in order of IntDistance. Moving one cell adds 0.1, crossing an
            // autoblock adds its BlocksCount, and a tunnel adds BuildLength / 1000. For example,
            // ten cells plus a 3-block autoblock gives 4.0.
            var visited = new Dictionary<GridCell, VisitedCell>();
            var toDo = new PriorityQueue<VisitedCell>();

            VisitedCell StartCell(Semaphore semaphore)
            {
                return new VisitedCell(GameGrid.GetGridCell(semaphore.GridPoint), null, new HashSet<AutoBlock>(), 0);
            }

            // Searches will typically wander out of the map borders very quickly, some limits to
            // constrain them to grid nonempty map area spare a lot of unnecessary searching around the board.
            // In other words, we know all tracks toward other stations must somehow get to the grid non-empty area.
            void EnqueueIfNonempty(VisitedCell visitedCell, GridDirection moveTo)
            {
                var cell = visitedCell.GridCell.Move(moveTo);
                if (cell.Row < emptyRowsBefore) return;
                if (cell.Row > emptyRowsAfter) return;
                if (cell.Column < emptyColumnsBefore) return;
                if (cell.Column > emptyColumnsAfter) return;
                if (visited.ContainsKey(cell))
                {
                    visited[cell].MergeAutoBlocksFrom(visitedCell);
                    return;
                }

                var newCell = new VisitedCell(cell, visitedCell, visitedCell.AutoBlocksEnRoute,
                    visitedCell.Distance + 0.1f);
                toDo.Add(newCell, newCell.IntDistance);
            }

            // Searches start at the semaphores at the station-track ends from which the track
            // heads opposite to the explored direction.
            station.Tracks.Values.SelectMany(track => track.EndPoints
                    .Where(point => track.HeadingFrom(point) == direction.Opposite()))
                .OfType<Semaphore>()
                .Select(StartCell)
                .ForEach(visitedCell => toDo.Add(visitedCell, visitedCell.IntDistance));

            var stationNode = topologyGraph.CreateNodeIfAbsent(station);

            // True for a track owned by a station other than the one being explored.
            bool IsExitRegionEmpty(Track track) => track.Station != null && track.Station != station;

            // BFS - explore tracks grid until we hit another station or the sidetrack ends.
            while (!toDo.IsEmpty())
            {
                // Consume a part of the iterations targeted at this frame while constructing the topology.
                if (IsEnoughForFrame)
                {
                    yield return null;
                }
                var visitedCell = toDo.Dequeue();
                // A second arrival at a cell only merges its autoblocks into the first visit.
                if (visited.ContainsKey(visitedCell.GridCell))
                {
                    visited[visitedCell.GridCell].MergeAutoBlocksFrom(visitedCell);
                    continue;
                }
                visited.Add(visitedCell.GridCell, visitedCell);

                // Boundary cells are recorded as visited but never expanded.
                if (VisitedCell.BoundaryContentTypes.Contains(visitedCell.GridCell.Content))
                {
                    continue;
                }

                if (VisitedCell.SemaphoreContentTypes.Contains(visitedCell.GridCell.Content))
                {
                    var semaphore = visitedCell.GridCell.GetBoardSemaphore().Semaphore;
                    var semaphoreTracks = semaphore.Connections.OfType<Track>();
                    var exitRegionIsEmpty = semaphoreTracks.Any(IsExitRegionEmpty);
                    var hasAutoblockConnection = semaphore.Connections.OfType<AutoBlock>().Any();
                    // A semaphore that neither borders another station nor leads onto an autoblock
                    // is treated like ordinary track.
                    if (!exitRegionIsEmpty && !hasAutoblockConnection)
                    {
                        // Searching for tracks to target stations - if semaphore tracks not linked, search in all 4 directions
                        EnqueueIfNonempty(visitedCell, GridDirection.E);
                        EnqueueIfNonempty(visitedCell, GridDirection.W);
                        EnqueueIfNonempty(visitedCell, GridDirection.N);
                        EnqueueIfNonempty(visitedCell, GridDirection.S); 
                    }
                    else
                    {
                        // We must not allow jumps across autoblocks that lead outside of grid bounding box (via semaphores) for cells in the same row.
                        // That would end up wrongfully reporting remote (shunting) autoblocks as 'reachable'
                        // Semaphore jumps are only allowed in different rows - the entry semaphore state can migrate into distant station.
                        if (visitedCell.VisitedFrom != null && visitedCell.VisitedFrom.GridCell.Row != visitedCell.GridCell.Row)
                        {
                            // Removing the visit lets the same semaphore be processed later when
                            // it is reached from a different row.
                            visited.Remove(visitedCell.GridCell);
                            continue;
                        }
                        
                        // If semaphore is in the middle of a station, search platforms in both directions
                        semaphoreTracks.Where(IsExitRegionEmpty)
                            .ForEach(track =>
                            {
                                var targetStationNode = topologyGraph.CreateNodeIfAbsent(track.Station);
                                var stationDirection = track.HeadingFrom(semaphore).Opposite();
                                stationNode.AddConnection(targetStationNode, direction, stationDirection, visitedCell.Distance, visitedCell.BacktrackAutoBlocks());
                            });
                        // Crossing an autoblock jumps straight to the semaphore at its other end,
                        // adding the autoblock to the route and its block count to the distance.
                        semaphore.Connections.OfType<AutoBlock>().ForEach(autoBlock =>
                        {
                            var oppositeSemaphore = (Semaphore)autoBlock.OppositePoint(semaphore);
                            var autoBlocksOnRoute = new HashSet<AutoBlock>(visitedCell.AutoBlocksEnRoute) {autoBlock};
                            var newVisitedCell = new VisitedCell(GameGrid.GetGridCell(oppositeSemaphore.GridPoint),
                                visitedCell, autoBlocksOnRoute, visitedCell.Distance + autoBlock.BlocksCount);
                            toDo.Add(newVisitedCell, newVisitedCell.IntDistance);
                        });
                        // Past a station-side or autoblock semaphore, the search continues only
                        // along the row.
                        EnqueueIfNonempty(visitedCell, GridDirection.E);
                        EnqueueIfNonempty(visitedCell, GridDirection.W);
                    }
                }
                else if (GridCell.ContentType.TunnelPortal == visitedCell.GridCell.Content)
                {
                    // A tunnel portal jumps to the opposite portal, then also expands to its grid
                    // neighbours.
                    var tunnelPortal = visitedCell.GridCell.GetBoardTunnelPortal().TunnelPortal;
                    tunnelPortal.Connections.OfType<Tunnel>().ForEach(tunnel =>
                    {
                        var newVisitedCell = new VisitedCell(
                            GameGrid.GetGridCell(tunnel.OppositePoint(tunnelPortal).GridPoint),
                            visitedCell, visitedCell.AutoBlocksEnRoute, visitedCell.Distance + tunnel.BuildLength / 1000f);
                        toDo.Add(newVisitedCell, newVisitedCell.IntDistance);
                    });
                    EnqueueIfNonempty(visitedCell, GridDirection.E);
                    EnqueueIfNonempty(visitedCell, GridDirection.W);
                    EnqueueIfNonempty(visitedCell, GridDirection.N);
                    EnqueueIfNonempty(visitedCell, GridDirection.S);
                }
                else
                {
                    EnqueueIfNonempty(visitedCell, GridDirection.E);
                    EnqueueIfNonempty(visitedCell, GridDirection.W);
                    EnqueueIfNonempty(visitedCell, GridDirection.N);
                    EnqueueIfNonempty(visitedCell, GridDirection.S);
                }
            }

            yield return null;
        }

        /// <remarks>
        /// Topologies are constructed differently when prebuilt Interlocking is available - topology 
        /// can then be reconstructed from a finite Interlocking table instead of having to 
        /// resort to expensive Breadth First Search.
        /// </remarks>
        private IEnumerator ExploreReachableStationsInInterlocking(TopologyGraph<Station, AutoBlock> topologyGraph, 
            Station station, RailroadDirection direction)
        {
            // Visits are keyed by the destination connection of each interlocking path, so a
            // connection is expanded only once, from its first dequeued path.
            var visited = new Dictionary<Connection, VisitedPath>();
            var toDo = new PriorityQueue<VisitedPath>();
            
            // These paths can only lead to a neighboring station underneath.
            station.Tracks.Values.SelectMany(track => track.EndPoints
                    .Where(point => track.HeadingFrom(point) == direction.Opposite()))
                .OfType<Semaphore>()
                .SelectMany(semaphore => Interlocking.GetPossiblePaths(semaphore, false, true, true))
                .ForEach(path => toDo.Add(new VisitedPath(path, null, new List<AutoBlock>(), 0), 0));

            // The station node is created even when no other station is reached.
            var stationNode = topologyGraph.CreateNodeIfAbsent(station);
            
            // BFS - explore tracks grid until we hit another station or the sidetrack ends.
            while (!toDo.IsEmpty())
            {
                // Consume a part of the iterations targeted at this frame while constructing the topology.
                if (IsEnoughForFrame)
                {
                    yield return null;
                }
                
                var visitedPath = toDo.Dequeue();

                var destinationConnection = visitedPath.Path.Destination;
                if (visited.ContainsKey(destinationConnection))
                {
                    visited[destinationConnection].MergeAutoBlocksFrom(visitedPath);
                    continue;
                }
                visited.Add(destinationConnection, visitedPath);

                // A path ending on a station track closes a topology edge. Track lengths are used,
                // scaled by 1000; for example, a DestinationDistance of 5400 with a 400-long
                // destination track records 5.0.
                if (visitedPath.Path.Destination is Track {Station: { }} track)
                {
                    var targetStationNode = topologyGraph.CreateNodeIfAbsent(track.Station);
                    var stationDirection = track.HeadingFrom(visitedPath.Path.Route.OfType<Point>().Last()).Opposite();
                    // Destination distance shall contain the track length of the target area. Track length must be
                    // removed from total distance accumulated from the origin station.
                    var destinationTrackLength = visitedPath.Path.Destination.Length;
                    stationNode.AddConnection(targetStationNode, direction, stationDirection, 
                        (visitedPath.DestinationDistance - destinationTrackLength) / 1000, visitedPath.BacktrackAutoBlocks());
                }
                else
                {
                    // Otherwise the search continues with every possible path from the path's next
                    // semaphore. The queue priority is DestinationDistance * 1000 truncated to
                    // int, while start paths are queued at 0.
                    var semaphore = visitedPath.Path.NextSemaphore;
                    if (semaphore != null)
                    {
                        Interlocking.GetPossiblePaths(semaphore, false, true, true).ForEach(path =>
                        {
                            var newVisitedPath = new VisitedPath(path, visitedPath, visitedPath.AutoBlocksEnRoute,
                                visitedPath.DestinationDistance);
                            toDo.Add(newVisitedPath, (int) (newVisitedPath.DestinationDistance * 1000));
                        });
                    }
                }
            }
            
            yield return null;
        }

        /// <summary>
        /// A node of the interlocking search: a path, the path it came from, the autoblocks
        /// gathered so far, and the distance to its destination.
        /// </summary>
        private class VisitedPath : IComparable<VisitedPath>
        {
            public readonly Path Path;

            /// <summary>Path this one was derived from</summary>
            private readonly VisitedPath VisitedFrom;

            /// <summary>Autoblocks on this path and 'behind' on semaphores
            /// <p/>This is used to detect which autoblocks are reachable from single origin semaphore.</summary> 
            public readonly HashSet<AutoBlock> AutoBlocksEnRoute;

            /// <summary>
            /// The originDistance passed in plus this path's own length.
            /// </summary>
            public readonly float DestinationDistance;

            /// <summary>Used to distinguish two identical paths (e.g. same distance)
            /// so that the second item added to priority queue is not discarded.</summary>
            private readonly string guid;
            
            /// <summary>
            /// The autoblock set starts with those on this path's route and adds the inherited
            /// ones, so it is a new set rather than the caller's.
            /// </summary>
            public VisitedPath(Path path, VisitedPath visitedFrom, IEnumerable<AutoBlock> autoBlocksEnRoute, float originDistance)
            {
                Path = path;
                VisitedFrom = visitedFrom;
                AutoBlocksEnRoute = new HashSet<AutoBlock>(path.Route.OfType<AutoBlock>());
                autoBlocksEnRoute.ForEach(autoBlock => AutoBlocksEnRoute.Add(autoBlock));
                DestinationDistance = originDistance + path.Length;
                guid = Guid.NewGuid().ToString();
            }

            /// <summary>
            /// Two visits are equal when they wrap the same Path instance, and the hash follows
            /// Path.
            /// </summary>
            private bool Equals(VisitedPath other) => ReferenceEquals(Path, other.Path);

            public override int GetHashCode() => Path.GetHashCode();

            /// <summary>
            /// Orders by distance first. Ties fall back to the random guid string, so distinct
            /// visits with equal distances never compare as equal.
            /// </summary>
            public int CompareTo(VisitedPath other)
            {
                var distanceDifference = DestinationDistance - other.DestinationDistance;
                return distanceDifference != 0 
                    ? Math.Sign(distanceDifference) 
                    : guid.CompareTo(other.guid);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                return obj.GetType() == GetType() && Equals((VisitedPath) obj);
            }

            public override string ToString()
            {
                return $"{Path.Origin}->{Path.Destination}[{DestinationDistance}]";
            }

            /// <summary>
            /// Merged autoblocks reach later backtracks, because BacktrackAutoBlocks reads each
            /// visit's set when it is called.
            /// </summary>
            public void MergeAutoBlocksFrom(VisitedPath from)
            {
                from.AutoBlocksEnRoute.ForEach(block => AutoBlocksEnRoute.Add(block));
            }
            
            /// <returns>List of all autoblocks combined across all visited paths (backtrack)</returns>
            public List<AutoBlock> BacktrackAutoBlocks()
            {
                // Walks the VisitedFrom chain back to a start path, combining each visit's
                // autoblocks without duplicates.
                var result = new HashSet<AutoBlock>();
                for (var vf = this; vf != null; vf = vf.VisitedFrom)
                {
                    vf.AutoBlocksEnRoute.ForEach(block => result.Add(block));
                }
                return new List<AutoBlock>(result);
            }
        }
    }
}
