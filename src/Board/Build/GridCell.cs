/*
 * Models one square of the build grid. Each cell holds a byte bitmask of track directions, a
 * content kind, a display symbol and an optional content id. Build and bulldoze checks combine
 * that bitmask with neighbouring cells reached through Move, and with board objects found by a 2D
 * physics overlap at the cell's grid point. The on-screen BoardGridCell is created lazily from the
 * grid's prefab and recoloured whenever Content changes. InitCell must run before any method that
 * uses gameGrid. SavedGridCell snapshots a cell's data and restores it through InitCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Railroad;
using UnityEngine;

namespace Game.Board.Build
{
    [SelectionBase]
    public class GridCell : IFocusable
    {
        /// <summary>
        /// One builder is shared by every cell to format debug names, and it is cleared before each
        /// use.
        /// </summary>
        private static readonly StringBuilder reusedStringBuilder = new StringBuilder();

        /// <summary>
        /// Bitmask of connected directions, using one bit per direction from
        /// TrackDefinition.DirectionMasks; TracksCount inspects all eight bits.
        /// </summary>
        public byte Tracks;

        /// <summary>
        /// Backing field of Content. InitCell, IsFreightPlatform and IsCoachYard use it directly,
        /// so they skip the setter's clearing and recolouring.
        /// </summary>
        private ContentType content;

        public char Symbol;

        public int Column;

        public int Row;

        public GameGrid gameGrid;

        /// <summary>
        /// Stays null until GetBoardGridCell first runs; ResetColor and Destroy use this null state
        /// to skip visual work.
        /// </summary>
        private BoardGridCell boardGridCell;

        public Vector3 WorldPosition;

        public string Name;

        public ContentType Content
        {
            get => content;

            set
            {
                content = value;

                // Clearing content also drops Symbol and ContentId, so an emptied cell keeps no
                // leftover identity.
                if (value == ContentType.Null)
                {
                    Symbol = '\0';
                    ContentId = null;
                }
                
                // An empty cell that has no visual yet needs no recolouring.
                if (IsEmptySpace() && boardGridCell == null)
                {
                    return;
                }

                ResetColor();
            }
        }

        public int? ContentId { get; set; }

        private BoardGridCell boardGridCellPrefab => gameGrid.GridCellPrefab;

        private GridColors gridColors => gameGrid.GridColors;

        /// <summary>
        /// Shared buffer for OverlapCircleNonAlloc; the physics call fills at most 50 entries, and
        /// hits beyond that are not reported.
        /// </summary>
        private static Collider2D[] hitColliders = new Collider2D[50];

        /// <summary>
        /// Only Tracks is set here; content keeps default(ContentType), which is Wall, until
        /// InitCell sets it to Null.
        /// </summary>
        public GridCell()
        {
            Tracks = 0;
        }

        /// <summary>
        /// Writes the fields rather than the Content property, so no recolouring or visual creation
        /// happens during initialisation.
        /// </summary>
        public void InitCell(int column, int row, GameGrid gameGrid)
        {
            Column = column;
            Row = row;

            content = ContentType.Null;
            Symbol = '\0';
            ContentId = null;
            
            if (Debug.isDebugBuild)
            {
                // Name is only assigned in debug builds and stays null otherwise; column 3, row 5
                // gives "Cell 3,5".
                Name = reusedStringBuilder.Clear().Append("Cell ").Append(column).Append(",").Append(row).ToString();
            }
            // Cells sit 96 world units apart; column 3, row 5 lands at (288, 480, 0).
            WorldPosition = new Vector3(column * 96f, row * 96f, 0);

            this.gameGrid = gameGrid;
        }


        /// <summary>
        /// Creates the visual on first use under the grid's transform and returns the same instance
        /// afterwards. Select, PossibleBuild, SetText and GetBounds therefore all instantiate it if
        /// it is missing.
        /// </summary>
        private BoardGridCell GetBoardGridCell()
        {
            if (boardGridCell != null)
            {
                return boardGridCell;
            }

            boardGridCell = UnityEngine.Object.Instantiate(boardGridCellPrefab, gameGrid.transform);
            if(Debug.isDebugBuild)
            {
                boardGridCell.name = Name;
            }
            boardGridCell.transform.position = WorldPosition;
            return boardGridCell;
        }

        private void SetText(string text)
        {
            GetBoardGridCell().SetText(text);
        }

        public Bounds GetBounds()
        {
            return GetBoardGridCell().Background.bounds;
        }

        public void AddTrack(GridDirection dir)
        {
            // OR sets the direction's bit, so adding an existing direction changes nothing.
            Tracks |= TrackDefinition.DirectionMasks[dir];
        }

        public void RemoveTrack(GridDirection dir)
        {
            // ANDs with the inverted mask, cast back to byte, to clear just that direction's bit.
            Tracks &= (byte)~TrackDefinition.DirectionMasks[dir];
        }

        public bool HasTrack(GridDirection dir)
        {
            return (Tracks & TrackDefinition.DirectionMasks[dir]) > 0;
        }

        public List<GridDirection> TrackDirections()
        {
            // The result follows the order of GridDirection.AllDirections.
            return GridDirection.AllDirections.Where(HasTrack).ToList();
        }

        public void RemoveTracks()
        {
            Tracks = 0;
        }

        /// <summary>
        /// Counts set bits by testing the lowest bit and shifting eight times; for example, Tracks
        /// 0b0000_0101 gives 2.
        /// </summary>
        public int TracksCount()
        {
            int count = 0;
            int maskedTracks = Tracks;

            for (int i = 0; i < 8; i++)
            {
                if ((maskedTracks & 1) > 0)
                {
                    count++;
                }
                maskedTracks >>= 1;
            }

            return count;
        }

        public bool HasTracks()
        {
            return Tracks != 0;
        }

        /// <summary>
        /// Never instantiates the visual: without one it returns early, and the gameGrid check
        /// guards the gridColors lookup.
        /// </summary>
        public void ResetColor()
        {
            if (IsEmptySpace() && boardGridCell is null)
            {
                return;
            }

            if (gameGrid is null)
            {
                return;
            }

            if (boardGridCell is null)
            {
                return;
            }

            GetBoardGridCell().HideHighlight(gridColors.DefaultColor);
        }

        public void Select()
        {
            GetBoardGridCell().Select(gridColors.SelectedColor);
        }

        public void PossibleBuild()
        {
            GetBoardGridCell().PossibleBuild(gridColors.PossibleBuildColor);
        }

        /// <summary>
        /// A track can start here only if the cell does not act as a wall, nothing on it is
        /// allocated, and at least one direction is buildable.
        /// </summary>
        public bool CanBuildTrackFromThere()
        {
            return !ActsAsWall() && IsFree() && PossibleTrackDirections().Count > 0;
        }

        /// <summary>
        /// The direction is the side through which the new track enters this cell;
        /// PossibleTrackDirections passes the opposite of its own step. The checks are ordered so
        /// that switches and special contents are settled before the generic bitmask check.
        /// </summary>
        public bool CanBuildNewTrackHere(GridDirection direction)
        {
            // Switches skip the IsFree and IsTrackLocked test; their only limit is four tracks.
            if (IsSwitch())
            {
                if (TracksCount() >= 4)
                    return false;
            }
            else if (!IsFree() || IsTrackLocked())
                return false;

            int tracks = TracksCount();

            if (IsSemaphore())
            {
                // A semaphore takes at most two tracks, and the second must be one of its
                // semaphore directions.
                return tracks < 2 && GetSemaphoreDirections().Contains(direction);
            }

            if (IsTunnelPortal() || IsFreightPlatform() || IsCoachYard())
            {
                // Portals, freight platforms and coach yards accept a single track.
                return tracks < 1 && !IsThroughWall(direction);
            }

            // With existing tracks, the combined mask must be a known shape. For example, W plus E
            // is accepted only if W|E is one of the PossibleTracks values.
            if (tracks >= 1 && !IsThroughWall(direction))
            {
                return TrackDefinition.PossibleTracks.Values.Contains((byte)(Tracks | TrackDefinition.DirectionMasks[direction]));
            }

            // On a bare cell, any content (a wall, for example) refuses the track.
            return Content == ContentType.Null && !IsThroughWall(direction);
        }

        /// <summary>
        /// A diagonal is blocked when both orthogonal neighbours flanking that corner act as walls;
        /// for example, Se is blocked when the S and E neighbours both do.
        /// </summary>
        public bool IsThroughWall(GridDirection direction)
        {
            if (direction.IsSouthEast && Move(GridDirection.S).ActsAsWall() && Move(GridDirection.E).ActsAsWall())
                return true;
            if (direction.IsSouthWest && Move(GridDirection.S).ActsAsWall() && Move(GridDirection.W).ActsAsWall())
                return true;
            if (direction.IsNorthWest && Move(GridDirection.N).ActsAsWall() && Move(GridDirection.W).ActsAsWall())
                return true;
            if (direction.IsNorthEast && Move(GridDirection.N).ActsAsWall() && Move(GridDirection.E).ActsAsWall())
                return true;
            return false;
        }

        public bool AreAllConnectionsFree()
        {
            // All returns true on an empty sequence, so a cell without board tracks counts as
            // free.
            return GetBoardTracks().All(connection => connection.Track.AllocationState == Node.State.Free);
        }

        public bool CanBulldozeFreightPlatformEntry()
        {
            var boardFreightPlatformEntry = GetBoardFreightPlatformEntry();
            // The entry also has to exist and have every connection free, and the freight platform
            // itself has to be empty.
            if (!CanBulldozeConnectionEntry(boardFreightPlatformEntry))
                return false;

            return boardFreightPlatformEntry.FreightPlatformEntry.FreightPlatform.Empty;
        }

        public bool CanBulldozeCoachYardEntry()
        {
            var boardCoachYardEntry = GetBoardCoachYardEntry();
            if (!CanBulldozeConnectionEntry(boardCoachYardEntry))
                return false;

            return true;
        }
        
        /// <summary>
        /// A missing entry returns false. The entry's visual-state node is cast to Point, and all
        /// of its connections must be free.
        /// </summary>
        private bool CanBulldozeConnectionEntry<BP>(BP entry) where BP : BoardPoint
        {
            if (entry == null) 
                return false;
            
            return ((Point)entry.GetNodeForVisualState()).Connections.All(connection => connection.AllocationState == Node.State.Free);
        }

        public bool CanBulldozeSwitch()
        {
            var boardSwitch = GetBoardSwitch();
            if (boardSwitch != null)
            {
                return boardSwitch.Switch.Connections.All(connection => connection.AllocationState == Node.State.Free);
            }
            return false;
        }

        /// <summary>
        /// Runs a breadth-first walk over switches, starting at this cell's switch, with the track
        /// leading to deletingFrom marked as deleted. Each switch with at most three connections
        /// adds its connections to the affected set and may veto the deletion. If deletion leaves a
        /// switch incomplete, its connections to adjacent switches are deleted too and those
        /// switches are queued. Switches with more than three connections are only marked visited.
        /// </summary>
        public bool CanBulldozeSwitchAfterDeletingFrom(GridCell deletingFrom)
        {

            BoardSwitch boardSwitch = GetBoardSwitch();
            if (boardSwitch == null)
                return false;
            Switch swich = boardSwitch.Switch;
            
            var deleteOriginTracks = new HashSet<BoardTrack>(deletingFrom.GetBoardTracks());
            // First throws if no connection of the switch belongs to deletingFrom, so the caller
            // must pass a cell that shares a track with this switch.
            Track track = swich.Connections.OfType<Track>().First(c => deleteOriginTracks.Contains(c.BoardTrack));
            HashSet<Connection> affectedConnections = new HashSet<Connection>();
            HashSet<Connection> deletedConnections = new HashSet<Connection>{track};

            var unvisited = new Queue<Switch>();
            var visitedSwitches = new HashSet<Switch>();

            unvisited.Enqueue(swich);

            while (unvisited.Count > 0)
            {
                var current = unvisited.Dequeue();

                // HashSet.Add returns false for a switch already seen, so a switch reached along
                // two paths is processed only once.
                if (visitedSwitches.Add(current))
                {
                    if (current.Connections.Count <= 3)
                    {
                        current.Connections.ForEach(c => affectedConnections.Add(c));
            
                        // True when some opposite switch still shares more than one undeleted
                        // connection with the current one.
                        var canDeleteAnyConnection = current.Connections.Select(c => c.OppositePoint(current)).OfType<Switch>().Any(oppositeSwitch =>
                            current.Connections.Intersect(oppositeSwitch.Connections).Count(c => !deletedConnections.Contains(c)) > 1);
                        // A switch that stays complete while such a shared pair exists vetoes the
                        // bulldoze.
                        bool isSwitchComplete = current.CompleteAfterDeletion(deletedConnections);
                        if (isSwitchComplete && canDeleteAnyConnection)
                        {
                            return false;
                        }

                        if (current.InventoryMismatchAfterDeletion(deletedConnections))
                        {
                            return false;
                        }
                        
                        // Only a switch left incomplete spreads the deletion to its neighbours.
                        if (!isSwitchComplete)
                        {
                            foreach (Connection connection in current.Connections)
                            {
                                Point other = connection.EndPoints.SingleOrDefault(e => e != current);

                                if (other != null)
                                {
                                    Vector2 dist = current.GridPoint - other.GridPoint;
                                    // Only endpoints at most one step away on both axes, diagonals
                                    // included, take part in the cascade.
                                    if (Math.Abs(dist.x) <= 1 && Math.Abs(dist.y) <= 1)
                                    {
                                        if (other is Switch s)
                                        {
                                            deletedConnections.Add(connection);
                                            unvisited.Enqueue(s);
                                        }

                                        // An adjacent tunnel portal on an incomplete switch vetoes
                                        // the bulldoze.
                                        if (other is TunnelPortal)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                 }
            }
            
            // The bulldoze goes ahead only if every connection of every processed switch is free.
            return affectedConnections.All(connection => connection.AllocationState == Node.State.Free);
        }


        public bool CanBulldozeFromSemaphore()
        {
            var boardSwitch = GetBoardSemaphore();
            // Unlike the other checks, one free semaphore connection is enough here.
            return boardSwitch != null && boardSwitch.Semaphore.Connections.Any(connection => connection.AllocationState == Node.State.Free);
        }

        public bool NewTrackEndsHere(GridDirection direction)
        {
            // A track being drawn stops at any cell that has content, existing tracks, or a
            // diagonal blocked by walls.
            return Content != ContentType.Null || HasTracks() || IsThroughWall(direction);
        }

        /// <summary>
        /// A bare semaphore offers E and W. A semaphore with one track offers its semaphore
        /// directions, and with two tracks it offers nothing. Portals, freight platforms and coach
        /// yards that already have a track offer nothing, and neither do track-locked cells. Any
        /// other cell tries each direction against the known track shapes and asks the neighbour to
        /// accept the track.
        /// </summary>
        public List<GridDirection> PossibleTrackDirections()
        {
            var possibleNextTracks = new List<GridDirection>();

            if (IsSemaphore())
            {
                if (!HasTracks())
                {
                    AddDir(possibleNextTracks, GridDirection.E);
                    AddDir(possibleNextTracks, GridDirection.W);
                }
                else if (TracksCount() < 2)
                {
                    // GetSemaphoreDirections already drops the side that is occupied.
                    possibleNextTracks = GetSemaphoreDirections();
                }

                return possibleNextTracks;
            }

            if (IsTunnelPortal() && HasTracks())
            {
                return possibleNextTracks;
            }

            if (IsFreightPlatform() && HasTracks())
            {
                return possibleNextTracks;
            }
            
            if (IsCoachYard() && HasTracks())
            {
                return possibleNextTracks;
            }
            
            if (IsTrackLocked())
            {
                return possibleNextTracks;
            }

            // For example, with track W, E is offered if W|E is a known shape and the east
            // neighbour accepts a track entering from W.
            foreach (var dir in GridDirection.AllDirections)
            {
                byte combinedTracks = (byte)(Tracks | TrackDefinition.DirectionMasks[dir]);

                if (TrackDefinition.PossibleTracks.Values.Contains(combinedTracks))
                {
                    var moved = Move(dir);

                    // Move can yield null; such a neighbour is skipped.
                    if (moved != null && moved.CanBuildNewTrackHere(dir.Opposite()))
                    {
                        AddDir(possibleNextTracks, dir);
                    }
                }
            }

            return possibleNextTracks;
        }

        /// <summary>
        /// Takes the first existing track in the fixed order E, W, Ne, Sw, Nw, Se, N, S. It offers
        /// that track's straight continuation plus two neighbouring directions, and AddDir drops
        /// the occupied side. With track E, the result is W, plus Sw and Nw when allowed.
        /// </summary>
        private List<GridDirection> GetSemaphoreDirections()
        {
            var directions = new List<GridDirection>();

            if (HasTrack(GridDirection.E))
            {
                AddDir(directions, GridDirection.E);
                AddDir(directions, GridDirection.W);
                var semaphore = GetBoardSemaphore()?.Semaphore;
                // The pattern also fails on a null semaphore. In that case, and for an AutoBlock
                // source or a Track with a Station, only the straight option stays.
                if (semaphore is { ActingFrom: not AutoBlock })
                {
                    if (semaphore.ActingFrom is not Track track || track.Station == null)
                    {
                        AddDir(directions, GridDirection.Sw);
                        AddDir(directions, GridDirection.Nw);
                    }
                }
            }
            else if (HasTrack(GridDirection.W))
            {
                AddDir(directions, GridDirection.W);
                AddDir(directions, GridDirection.E);
                var semaphore = GetBoardSemaphore()?.Semaphore;
                if (semaphore is { ActingFrom: not AutoBlock })
                {
                    if (semaphore.ActingFrom is not Track track || track.Station == null)
                    {
                        AddDir(directions, GridDirection.Ne);
                        AddDir(directions, GridDirection.Se);
                    }
                }
            }
            else if (HasTrack(GridDirection.Ne))
            {
                AddDir(directions, GridDirection.Ne);
                AddDir(directions, GridDirection.Sw);
                AddDir(directions, GridDirection.W);
                AddDir(directions, GridDirection.S);
            }
            else if (HasTrack(GridDirection.Sw))
            {
                AddDir(directions, GridDirection.Sw);
                AddDir(directions, GridDirection.Ne);
                AddDir(directions, GridDirection.N);
                AddDir(directions, GridDirection.E);
            }
            else if (HasTrack(GridDirection.Nw))
            {
                AddDir(directions, GridDirection.Nw);
                AddDir(directions, GridDirection.Se);
                AddDir(directions, GridDirection.S);
                AddDir(directions, GridDirection.E);
            }
            else if (HasTrack(GridDirection.Se))
            {
                AddDir(directions, GridDirection.Se);
                AddDir(directions, GridDirection.Nw);
                AddDir(directions, GridDirection.N);
                AddDir(directions, GridDirection.W);
            }
            else if (HasTrack(GridDirection.N))
            {
                AddDir(directions, GridDirection.N);
                AddDir(directions, GridDirection.S);
                AddDir(directions, GridDirection.Se);
                AddDir(directions, GridDirection.Sw);
            }
            else if (HasTrack(GridDirection.S))
            {
                AddDir(directions, GridDirection.S);
                AddDir(directions, GridDirection.N);
                AddDir(directions, GridDirection.Ne);
                AddDir(directions, GridDirection.Nw);
            }

            return directions;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, IsSwitch alone enters the track-listing branch
        /// whatever the flag is. With the flag false, a sink offers E and W without checking
        /// tracks.
        /// </summary>
        public List<GridDirection> PossibleBulldozeDirections(bool pureTracksOnly = true)
        {
            var possibleNextTracks = new List<GridDirection>();

            if (!pureTracksOnly && IsSink())
            {
                possibleNextTracks.Add(GridDirection.E);
                possibleNextTracks.Add(GridDirection.W);
            }
            else if (pureTracksOnly && IsPureTrack()
                     || !pureTracksOnly && IsTrackLocked() || IsSwitch())
            {
                foreach (var trackDirection in GridDirection.AllDirections)
                {
                    if (HasTrack(trackDirection))
                    {
                        possibleNextTracks.Add(trackDirection);
                    }
                }
            }
            else if (IsSemaphore())
            {
                var semaphore = GetBoardSemaphore().Semaphore;

                foreach (var trackDirection in GridDirection.AllDirections)
                {
                    // When pureTracksOnly is set on a locked semaphore, tracks on the side behind
                    // it are skipped: west-side ones for an east-facing semaphore, east-side ones
                    // for a west-facing semaphore.
                    if (!pureTracksOnly || !semaphore.Locked ||
                        !(semaphore.GridDirection.IsEast && trackDirection.IsWest) &&
                        !(semaphore.GridDirection.IsWest && trackDirection.IsEast))
                    {
                        // A side is offered only if the neighbouring board track there is free.
                        if (HasTrack(trackDirection) && Move(trackDirection).GetBoardTrack().Track.AllocationState == Node.State.Free)
                        {
                            possibleNextTracks.Add(trackDirection);
                        }
                    }
                }
            }
            return possibleNextTracks;
        }

        /// <summary>
        /// Adds a direction only if this cell has no track there yet, so offers never include an
        /// occupied side.
        /// </summary>
        private void AddDir(ICollection<GridDirection> result, GridDirection dir)
        {
            if (!HasTrack(dir))
            {
                result.Add(dir);
            }
        }

        /// <summary>
        /// Steps by the direction's column and row offsets; callers elsewhere treat the result as
        /// possibly null.
        /// </summary>
        public GridCell Move(GridDirection dir)
        {
            return gameGrid.GetGridCell(Column + dir.Column, Row + dir.Row);
        }

        public bool IsPureTrack()
        {
            var tracksCount = TracksCount();
            // A pure track has one or two tracks and no content.
            return tracksCount is <= 2 and > 0 && Content == ContentType.Null;
        }

        public bool IsTrackAccessory()
        {
            return Content is ContentType.RoutingSensor or ContentType.ArrivalSensor or ContentType.BothTrackSensors;
        }

        public bool IsSinkTrack()
        {
            return TracksCount() <= 2 && Content == ContentType.Sink;
        }

        public bool IsTrackEnd()
        {
            return TracksCount() == 1 && Content == ContentType.Null;
        }

        public bool IsSwitch()
        {
            // More than two tracks counts as a switch whatever the content is.
            return TracksCount() > 2;
        }

        public bool IsSwitchWith4Connections()
        {
            return TracksCount() > 3;
        }

        public bool IsTunnelPortal()
        {
            return Content == ContentType.TunnelPortal;
        }

        public bool IsFreightPlatform()
        {
            return content == ContentType.FreightPlatform;
        }

        public bool IsCoachYard()
        {
            return content == ContentType.CoachYard;
        }

        public bool IsSemaphore()
        {
            return Content is ContentType.AutoSemaphoreEast or ContentType.AutoSemaphoreWest
                or ContentType.ShuntingSemaphoreEast or ContentType.ShuntingSemaphoreWest or ContentType.ManualSemaphoreEast
                or ContentType.ManualSemaphoreWest;
        }

        public bool IsSink()
        {
            return Content == ContentType.Sink;
        }

        /// <summary>
        /// Track-locked contents refuse new tracks in CanBuildNewTrackHere and offer none in
        /// PossibleTrackDirections.
        /// </summary>
        public bool IsTrackLocked()
        {
            return IsPlatform() || IsAutoBlock() || Content == ContentType.Sink ||
                   IsTrackAccessory() || IsTunnelPortal();
        }

        public bool IsVisibleWall()
        {
            return Content == ContentType.Wall;
        }

        public bool ActsAsWall()
        {
            // Signs and fake walls block track like walls do, but IsVisibleWall matches only Wall.
            return Content == ContentType.Wall || Content == ContentType.Sign || Content == ContentType.FakeWall;
        }

        public bool IsEmptySpace()
        {
            return Content == ContentType.Null && !HasTracks();
        }

        public bool IsPlatform()
        {
            return Content == ContentType.Platform || Content == ContentType.DepartureSensor;
        }

        public bool CanBuildTrackToEast()
        {
            // A track end whose only track comes from W can extend east into a straight line.
            return IsEmptySpace() || IsTrackEnd() && HasTrack(GridDirection.W);
        }

        public bool CanBuildTrackToWest()
        {
            return IsEmptySpace() || IsTrackEnd() && HasTrack(GridDirection.E);
        }

        public bool IsAutoBlock()
        {
            return Content is ContentType.AutoBlock or ContentType.AutoBlockRoutingSensor or ContentType.AutoBlockArrivalSensor or ContentType.AutoBlockBothSensors;
        }

        /// <summary>
        /// Also true for a semaphore that reports itself as part of an autoblock.
        /// </summary>
        public bool IsPartOfAutoBlock()
        {
            if (IsAutoBlock())
            {
                return true;
            }
            var semaphore = GetBoardSemaphore();
            return semaphore is not null && semaphore.Semaphore.PartOfAutoBlock();
        }

        public void ClearContent()
        {
            // Goes through the setter, so Symbol and ContentId are cleared and the colour is reset
            // before the tracks are removed.
            Content = ContentType.Null;
            RemoveTracks();
        }
        
        /// <summary>
        /// Works as a small state machine. Any other pairing throws, for example adding a routing
        /// sensor to AutoBlockBothSensors.
        /// </summary>
        public void AddSensorToAutoblock(ContentType sensorContentType)
        {
            Content = Content switch
            {
                ContentType.AutoBlock when sensorContentType == ContentType.AutoBlockRoutingSensor => ContentType.AutoBlockRoutingSensor,
                ContentType.AutoBlock when sensorContentType == ContentType.AutoBlockArrivalSensor => ContentType.AutoBlockArrivalSensor,
                ContentType.AutoBlockArrivalSensor when sensorContentType == ContentType.AutoBlockRoutingSensor => ContentType.AutoBlockBothSensors,
                ContentType.AutoBlockRoutingSensor when sensorContentType == ContentType.AutoBlockArrivalSensor => ContentType.AutoBlockBothSensors,
                _ => throw new InvalidOperationException($"Can not add {sensorContentType} sensor to {Content}")
            };
        }

        public void RemoveSensorFromAutoblock(ContentType sensorContentType)
        {
            Content = Content switch
            {
                ContentType.AutoBlockBothSensors when sensorContentType == ContentType.AutoBlockRoutingSensor => ContentType.AutoBlockArrivalSensor,
                ContentType.AutoBlockBothSensors when sensorContentType == ContentType.AutoBlockArrivalSensor => ContentType.AutoBlockRoutingSensor,
                ContentType.AutoBlockArrivalSensor when sensorContentType == ContentType.AutoBlockArrivalSensor => ContentType.AutoBlock,
                ContentType.AutoBlockRoutingSensor when sensorContentType == ContentType.AutoBlockRoutingSensor => ContentType.AutoBlock,
                _ => throw new InvalidOperationException($"Can not remove {sensorContentType} sensor from {Content}")
            };
            // After removal, Symbol is taken from TrackDefinition.ContentMapReversed for the new
            // content.
            Symbol = TrackDefinition.ContentMapReversed[Content];
        }
        
        /// <summary>
        /// Sensors on plain track: Null plus routing gives RoutingSensor, and a second, different
        /// sensor gives BothTrackSensors. Any other pairing throws.
        /// </summary>
        public void AddSensorToTrack(ContentType sensorContentType)
        {
            Content = Content switch
            {
                ContentType.Null when sensorContentType == ContentType.RoutingSensor => ContentType.RoutingSensor,
                ContentType.Null when sensorContentType == ContentType.ArrivalSensor => ContentType.ArrivalSensor,
                ContentType.ArrivalSensor when sensorContentType == ContentType.RoutingSensor => ContentType.BothTrackSensors,
                ContentType.RoutingSensor when sensorContentType == ContentType.ArrivalSensor => ContentType.BothTrackSensors,
                _ => throw new InvalidOperationException($"Can not add {sensorContentType} sensor to {Content}")
            };
        }

        /// <summary>
        /// Reverses AddSensorToTrack: removing the only sensor returns the content to Null, which
        /// also clears Symbol and ContentId through the setter.
        /// </summary>
        public void RemoveSensorFromTrack(ContentType sensorContentType)
        {
            Content = Content switch
            {
                ContentType.BothTrackSensors when sensorContentType == ContentType.RoutingSensor => ContentType.ArrivalSensor,
                ContentType.BothTrackSensors when sensorContentType == ContentType.ArrivalSensor => ContentType.RoutingSensor,
                ContentType.ArrivalSensor when sensorContentType == ContentType.ArrivalSensor => ContentType.Null,
                ContentType.RoutingSensor when sensorContentType == ContentType.RoutingSensor => ContentType.Null,
                _ => throw new InvalidOperationException($"Can not remove {sensorContentType} sensor from {Content}")
            };
        }

        /// <summary>
        /// Returns the first board track the overlap finds at this point, or null when there is
        /// none.
        /// </summary>
        public BoardTrack GetBoardTrack()
        {
            return GetObject<BoardTrack>(GetPoint());
        }

        public IEnumerable<BoardTrack> GetBoardTracks()
        {
            return GetObjects<BoardTrack>(GetPoint());
        }
        
        /// <summary>
        /// Skips the given instance, so this yields another track at the same point.
        /// </summary>
        public BoardTrack GetBoardTrack(BoardTrack exclude)
        {
            return GetObject(GetPoint(), exclude);
        }

        public BoardSemaphore GetBoardSemaphore()
        {
            return GetObject<BoardSemaphore>(GetPoint());
        }

        public BoardTunnelPortal GetBoardTunnelPortal()
        {
            return GetObject<BoardTunnelPortal>(GetPoint());
        }
        
        public BoardFreightPlatformEntry GetBoardFreightPlatformEntry()
        {
            return GetObject<BoardFreightPlatformEntry>(GetPoint());
        }
        
        public BoardCoachYardEntry GetBoardCoachYardEntry()
        {
            return GetObject<BoardCoachYardEntry>(GetPoint());
        }

        public IEnumerable<BoardTrackAccessory> GetBoardTrackAccessories()
        {
            return GetObjects<BoardTrackAccessory>(GetPoint());
        }

        public BoardSwitch GetBoardSwitch()
        {
            return GetObject<BoardSwitch>(GetPoint());
        }

        public BoardSinkEntry GetBoardSink()
        {
            return GetObject<BoardSinkEntry>(GetPoint());
        }

        public BoardAutoBlock GetBoardAutoBlock()
        {
            return GetObject<BoardAutoBlock>(GetPoint());
        }

        /// <summary>
        /// Returns the first neighbour, in AllDirections order, that is a visible wall whose board
        /// wall treats that point as a border and has no track running between the two cells.
        /// Returns null if none qualifies.
        /// </summary>
        public BoardWall GetNeighbourWall()
        {
            foreach (var dir in GridDirection.AllDirections)
            {
                var neighbour = Move(dir);

                if (neighbour != null && neighbour.IsVisibleWall())
                {
                    var boardWall = neighbour.GetBoardWall();
                    if (boardWall != null && boardWall.IsBorderPoint(neighbour.GetPoint()) && !GameBoard.CheckIfThereIsTrackBetweenTwoPoints(WorldPosition, neighbour.WorldPosition))
                    {
                        return boardWall;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same test as GetNeighbourWall, but it collects every qualifying wall.
        /// </summary>
        public List<BoardWall> GetNeighbourWalls()
        {
            var result = new List<BoardWall>();

            foreach (var dir in GridDirection.AllDirections)
            {
                var neighbour = Move(dir);

                if (neighbour != null && neighbour.IsVisibleWall())
                {
                    var boardWall = neighbour.GetBoardWall();
                    if (boardWall != null && boardWall.IsBorderPoint(neighbour.GetPoint()) && !GameBoard.CheckIfThereIsTrackBetweenTwoPoints(WorldPosition, neighbour.WorldPosition))
                    {
                        result.Add(boardWall);
                    }
                }
            }

            return result;
        }

        public BoardWall GetBoardWall()
        {
            return GetObject<BoardWall>(new Vector2(Column, Row));
        }

        public Vector2 GetPoint()
        {
            return new Vector2(Column, Row);
        }

        /// <summary>
        /// A semaphore's state takes precedence over the tracks; with no semaphore and no tracks,
        /// the cell counts as free.
        /// </summary>
        public bool IsFree()
        {
            var semaphore = GetBoardSemaphore();
            if (semaphore != null)
            {
                return semaphore.Semaphore.AllocationState == Node.State.Free;
            }

            return GetBoardTracks().All(t => t.Track.AllocationState == Node.State.Free);
        }

        public static T GetObject<T>(Vector2 point)
        {
            // Found components are non-null, so a null exclude filters nothing for reference
            // types.
            return GetObject<T>(point, default);
        }

        public static IEnumerable<T> GetObjects<T>(Vector2 point)
        {
            // Searches a 1.5-unit radius around the scaled point. Each collider is mapped to a T
            // on itself or a parent, and the HashSet drops repeats when several colliders belong
            // to one object, keeping first-hit order.
            int hitCount = Physics2D.OverlapCircleNonAlloc(GameBoard.ScalePoint2D(point), 1.5f, hitColliders);
            var result = new List<T>();
            var added = new HashSet<T>();

            for (int i = 0; i < hitCount; i++)
            {
                var componentInParent = hitColliders[i].GetComponentInParent<T>();
                if (componentInParent != null && added.Add(componentInParent))
                {
                    result.Add(componentInParent);
                }
            }

            return result;
        }
        
        private static T GetObject<T>(Vector2 point, T exclude)
        {
            return GetObjects<T>(point).FirstOrDefault(obj => !obj.Equals(exclude));
        }

        public static IEnumerable<T> GetObjects<T>(Vector2 point, T exclude)
        {
            return GetObjects<T>(point).Where(obj => !obj.Equals(exclude));
        }

        public void Destroy()
        {
            // Removes only the visual; the cell's data stays intact.
            if (boardGridCell != null)
            {
                UnityEngine.Object.Destroy(boardGridCell.gameObject);
            }
        }

        protected bool Equals(GridCell other)
        {
            // base is object here, so base.Equals compares references, and equality requires the
            // same instance.
            return base.Equals(other) && Column == other.Column && Row == other.Row;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GridCell)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the object hash with column and row, using multiplier 397, inside
                // unchecked so overflow wraps.
                return (base.GetHashCode() * 397 ^ Column) * 397 ^ Row;
            }
        }

        /// <summary>
        /// Serializable snapshot of a cell's data; ContentId is not stored, so it is null after
        /// Load.
        /// </summary>
        [Serializable]
        public class SavedGridCell
        {
            /// <summary>
            /// Never assigned in this code, so it is set only when data in the older format is
            /// deserialized.
            /// </summary>
            private readonly Dictionary<ConnectionType, byte> connections;
            private readonly byte tracks;
            public readonly int row;
            public readonly int column;
            private readonly char symbol;
            private readonly ContentType content;

            private SavedGridCell()
            {
            }

            public SavedGridCell(GridCell cell)
            {
                tracks = cell.Tracks;
                row = cell.Row;
                column = cell.Column;
                content = cell.Content;
                symbol = cell.Symbol;
            }

            public void Load(GridCell cell, GameGrid gameGrid)
            {
                // InitCell first resets the cell and rebinds the grid, then the saved values
                // overwrite it.
                cell.InitCell(column, row, gameGrid);
                // When the older dictionary is present, its Track entry supplies the bitmask.
                cell.Tracks = connections == null ? tracks : connections[ConnectionType.Track];
                cell.Content = content;
                // Symbol is set after Content because the setter clears Symbol when the content is
                // Null.
                cell.Symbol = symbol;
                cell.ResetColor();
            }
        }

        /// <summary>
        /// Kept so that data holding the older connections dictionary can still be deserialized.
        /// </summary>
        [Obsolete("Just for loading old saves")]
        private enum ConnectionType
        {
            Track
        }

        /// <summary>
        /// Null marks an empty cell; the enum's default value is Wall, not Null.
        /// </summary>
        public enum ContentType
        {
            Wall,
            AutoSemaphoreEast,
            AutoSemaphoreWest,
            ShuntingSemaphoreEast,
            ShuntingSemaphoreWest,
            ManualSemaphoreEast,
            ManualSemaphoreWest,
            Platform,
            AutoBlock,
            TunnelPortal,
            Sink,
            Sign,
            Null,
            RoutingSensor,
            ArrivalSensor,
            BothTrackSensors,
            DepartureSensor,
            FreightPlatform,
            AutoBlockRoutingSensor,
            AutoBlockArrivalSensor,
            AutoBlockBothSensors,
            CoachYard,
            FakeWall
        }
    }


}
