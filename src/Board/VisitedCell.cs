/*
 * A node of a search over board grid cells. Each node holds its cell, the node it was reached
 * from, the auto blocks met on the way and the distance so far, so a path can be followed back
 * through VisitedFrom. Equality and hashing use only GridCell, so two visits to the same cell with
 * different distances or predecessors count as equal in sets and dictionaries. The two static sets
 * group cell content types: six semaphore kinds and ten boundary kinds.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Railroad;
using UnityEngine;

namespace Game.Board {
    public class VisitedCell {
        /// <summary>
        /// Auto, manual and shunting semaphores, each facing east or west.
        /// </summary>
        public static readonly HashSet<GridCell.ContentType> SemaphoreContentTypes = new HashSet<GridCell.ContentType> {
            GridCell.ContentType.AutoSemaphoreEast,
            GridCell.ContentType.AutoSemaphoreWest,
            GridCell.ContentType.ManualSemaphoreEast,
            GridCell.ContentType.ManualSemaphoreWest,
            GridCell.ContentType.ShuntingSemaphoreEast,
            GridCell.ContentType.ShuntingSemaphoreWest
        };

        /// <summary>
        /// Walls, auto-block pieces and sensors, sinks, platforms, departure sensors and signs.
        /// </summary>
        public static readonly HashSet<GridCell.ContentType> BoundaryContentTypes = new HashSet<GridCell.ContentType> {
            GridCell.ContentType.Wall,
            GridCell.ContentType.FakeWall,
            GridCell.ContentType.AutoBlock,
            GridCell.ContentType.AutoBlockRoutingSensor,
            GridCell.ContentType.AutoBlockArrivalSensor,
            GridCell.ContentType.AutoBlockBothSensors,
            GridCell.ContentType.Sink,
            GridCell.ContentType.Platform,
            GridCell.ContentType.DepartureSensor,
            GridCell.ContentType.Sign
        };

        public readonly GridCell GridCell;
        /// <summary>
        /// Null for the starting cell; BacktrackAutoBlocks follows this chain back to that root.
        /// </summary>
        public readonly VisitedCell VisitedFrom;
        /// <summary>
        /// Kept by reference, so visits given the same set share it.
        /// </summary>
        public readonly HashSet<AutoBlock> AutoBlocksEnRoute;
        public readonly float Distance;

        public int IntDistance
        {
            // Truncates to thousandths, so a distance of 2.3456 gives 2345.
            get { return (int) (Distance * 1000); }
        }

        public VisitedCell(
            GridCell gridCell,
            VisitedCell visitedFrom,
            HashSet<AutoBlock> autoBlocksEnRoute,
            float distance)
        {
            GridCell = gridCell;
            Distance = distance;
            VisitedFrom = visitedFrom;
            AutoBlocksEnRoute = autoBlocksEnRoute;
        }

        private bool Equals(VisitedCell other)
        {
            // The static object.Equals also treats two null cells as equal.
            return Object.Equals(GridCell, other.GridCell);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // Requires an exact type match, so an instance of a subclass never equals a
            // VisitedCell.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((VisitedCell) obj);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: hashing only the grid cell puts equal visits in the same
            // bucket.
            return GridCell.GetHashCode();
        }

        public override string ToString()
        {
            return $"{GridCell.Row},{GridCell.Column}[{Distance}]";
        }

        public void MergeAutoBlocksFrom(VisitedCell from)
        {
        }

        public List<AutoBlock> BacktrackAutoBlocks() {
            HashSet<AutoBlock> res = new HashSet<AutoBlock>();
            // Unions the sets of every node from this one back to the root; a block met more than
            // once is listed once, in hash set order.
            for (var cell = this; cell != null; cell = cell.VisitedFrom) {
                cell.AutoBlocksEnRoute.ForEach(block => res.Add(block));
            }
            
            return new List<AutoBlock>(res);
        } 
    }
}
