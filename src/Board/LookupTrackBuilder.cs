/*
 * Walks the board grid from a starting cell in a given direction, following track cell by cell
 * until it reaches a stop cell or runs out of track. Stop cells are switches, semaphores, sinks,
 * track ends, tunnel portals, accessories, freight platforms and coach yards. On the way it
 * records the points where the heading changes, picks up station and platform labels, counts auto
 * block cells and notes sensor cells. The caller's visitedDirections map gets, for the stop cell,
 * the bit for the side it was entered from, so later walks can see which directions are already
 * covered.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using UnityEngine;

namespace Game.Board {
    public class LookupTrackBuilder {
        private readonly List<Vector2> points = new List<Vector2>();
        private GridDirection lastDirection;
        private GridCell gridCell;

        public char NodeName { get; private set; }
        public int PlatformNumber { get; private set; }
        public int AutoBlock { get; private set; }

        public bool AutoBlockRoutingSensor { get; private set; }
        public bool AutoBlockArrivalSensor { get; private set; }

        public bool DepartureSensor { get; private set; }

        /// <summary>
        /// Per-cell bit set of sides already reached; the caller's dictionary instance is updated
        /// in place, so every builder given it shares the results.
        /// </summary>
        private readonly Dictionary<GridCell, byte> visitedDirections;

        public static LookupTrackBuilder From(GridCell gridCell, GridDirection direction, Dictionary<GridCell, byte> visitedDirections) {
            return new LookupTrackBuilder(gridCell, direction, visitedDirections);
        }

        private LookupTrackBuilder(GridCell gridCell, GridDirection direction, Dictionary<GridCell, byte> visitedDirections) {
            this.gridCell = gridCell;
            this.visitedDirections = visitedDirections;
            // Zero makes the first pass of Move see a heading change and record the starting
            // cell's point, for any non-zero start direction.
            this.lastDirection = GridDirection.Zero;
            this.AutoBlock = 0;
            Move(direction);
        }

        private void AddPoint() {
            Vector2 point = gridCell.GetPoint();
            // Skips a point equal to the last one, so a cell that is both a corner and the end is
            // stored once.
            if (points.Count == 0 || points.Last() != point)
                points.Add(point);
        }

        private void Move(GridDirection direction) {
            while (true) {
                // The current cell is recorded only when the heading changes, so a straight run
                // contributes just its corners and end.
                if (!lastDirection.Equals(direction)) {
                    AddPoint();
                }
                lastDirection = direction;

                GridCell newGridCell = gridCell.Move(direction);

                // Label cells set the node name or platform number without stopping the walk; a
                // later label overwrites an earlier one.
                if (Context.Ctx.Deps.GameBoard.IsStationIndication(newGridCell.Symbol)) {
                    NodeName = newGridCell.Symbol;
                } else if (Context.Ctx.Deps.GameBoard.IsPlatformNumberIndication(newGridCell.Symbol)) {
                    PlatformNumber = LevelStorage.Codec.PlatformNumberFromChar(newGridCell.Symbol);
                }

                if (newGridCell.IsSwitch() ||
                    newGridCell.IsSemaphore() ||
                    newGridCell.IsSink() ||
                    newGridCell.IsTrackEnd() ||
                    newGridCell.IsTunnelPortal() ||
                    newGridCell.IsTrackAccessory() ||
                    newGridCell.IsFreightPlatform() ||
                    newGridCell.IsCoachYard()) {
                    // A stop cell ends the walk. It becomes the current cell and its point is
                    // added. The bit for its entry side, which is opposite the travel direction,
                    // is OR-ed into visitedDirections.
                    MadeMove(newGridCell);
                    AddPoint();
                    if (!visitedDirections.ContainsKey(newGridCell)) {
                        visitedDirections.Add(newGridCell, 0);
                    }
                    visitedDirections[newGridCell] |= TrackDefinition.DirectionMasks[direction.Opposite()];
                    return;
                }

                // Each auto block variant adds one to AutoBlock; the sensor variants also set
                // their flags, which stay true for the rest of the walk.
                if (newGridCell.Content == GridCell.ContentType.AutoBlock) {
                    AutoBlock++;
                }

                if (newGridCell.Content == GridCell.ContentType.AutoBlockRoutingSensor) {
                    AutoBlock++;
                    AutoBlockRoutingSensor = true;
                }

                if (newGridCell.Content == GridCell.ContentType.AutoBlockArrivalSensor) {
                    AutoBlock++;
                    AutoBlockArrivalSensor = true;
                }

                if (newGridCell.Content == GridCell.ContentType.AutoBlockBothSensors) {
                    AutoBlock++;
                    AutoBlockRoutingSensor = true;
                    AutoBlockArrivalSensor = true;
                }

                if (newGridCell.Content == GridCell.ContentType.DepartureSensor) {
                    DepartureSensor = true;
                }

                byte tracks = newGridCell.Tracks;
                // XOR takes the entry side out of the cell's track mask, leaving its exit side.
                // For example, a straight cell with both ends set, entered from one end, leaves
                // only the other end's bit, which is then looked up as the next direction.
                byte masksLeft = (byte)(tracks ^ TrackDefinition.DirectionMasks[lastDirection.Opposite()]);

                if (tracks != 0) {
                    // No exit left means the track ends inside this cell, whose point closes the
                    // path.
                    if (masksLeft == 0) {
                        MadeMove(newGridCell);
                        AddPoint();
                        return;
                    } else {
                        MadeMove(newGridCell);
                        // If the remaining bits don't map to a single direction, this is only
                        // logged and the walk goes on in the previous direction.
                        if (!TrackDefinition.DirectionMasksReversed.ContainsKey(masksLeft)) {
                            Debug.Log("Cannot continue in direction " + masksLeft);
                        } else {
                            direction = TrackDefinition.DirectionMasksReversed[masksLeft];
                        }
                    }
                } else {
                    // gridCell still holds the last track cell, so on a blank cell that cell's
                    // point is added only when the blank cell's content is Null.
                    if (newGridCell.Content == GridCell.ContentType.Null) {
                        AddPoint();
                    }
                    break;
                }
            }
        }

        private void MadeMove(GridCell newGridCell) {
            gridCell = newGridCell;
        }

        /// <summary>
        /// Returns the builder's own list, not a copy; only the constructor's walk fills it.
        /// </summary>
        public List<Vector2> GetPoints() {
            return points;
        }
    }
}
