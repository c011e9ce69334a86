/*
 * Shared base for the sensor builders. EvaluateTopology inspects the board nodes on the cursor
 * cell and resolves expandedNode, the node a new accessory will attach to. That is an autoblock's
 * container or the autoblock itself, the container of a sensor already on the tile, or the tile's
 * track connection. Derived builders call it first and then narrow by node type, and
 * EvaluateAllocationState refuses nodes that are not free. GetTrackAccessoryContainer turns
 * expandedNode into a container during Build. The per-cell state lives in fields that OnCellExit
 * resets.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building.Sensor
{
    public abstract class TrackAccessoryBuilder<TBoardTrackAccessory, TBuildingItem> : AbstractBuilder<TBoardTrackAccessory, TBuildingItem>
        where TBoardTrackAccessory : Board.BoardTrackAccessory where TBuildingItem : IBuildingItem
    {
        /// <summary>
        /// Null until evaluation. It is then set to an autoblock's container or the autoblock, a
        /// sensor's BelongsTo, or a track connection's node.
        /// </summary>
        protected Node expandedNode;
        /// <summary>
        /// Defaults to the cursor cell; DepartureSensorBuilder moves it to its own sensor cell.
        /// </summary>
        protected GridCell gridCellToUpdate;
        /// <summary>
        /// One unit of this builder's item, set on every evaluation and cleared on exit.
        /// </summary>
        private Tuple<IBuildingItem, int> itemsToBuy;
        private Tuple<IBuildingItem, int> itemsToRefund;

        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            gridCellToUpdate = GetGridCell();
            expandedNode = null;
            itemsToBuy = new Tuple<IBuildingItem, int>(GetBuildingItem(), 1);
            var boardNodes = GetBoardNodes().ToList();
            // SingleOrDefault throws if the cell holds more than one autoblock board node.
            var boardAutoBlock = boardNodes.OfType<BoardAutoBlock>().SingleOrDefault();
            if (boardAutoBlock != null)
            {
                // Uses the autoblock's existing container if there is one; the cast lets ?? mix
                // the two node types.
                expandedNode = (Node) boardAutoBlock.AutoBlock.TrackAccessoryContainer ?? boardAutoBlock.AutoBlock;
            }
            else
            {
                // A routing sensor and then an arrival sensor already on the tile each reset
                // expandedNode to their container, so the later call wins when both exist.
                UpdateExpandedNode(boardNodes.OfType<Game.Board.Sensor.BoardRoutingSensor>().SingleOrDefault()
                    ?.TrackAccessory);
                UpdateExpandedNode(boardNodes.OfType<Game.Board.Sensor.BoardArrivalSensor>().SingleOrDefault()
                    ?.TrackAccessory);
                //Filter out sensors as they don't matter for locking the expanded node
                boardNodes = boardNodes.Where(boardNode => !(boardNode is BoardTrackAccessory)).ToList();
                var boardTrackCount = boardNodes.Count(boardNode => boardNode is BoardTrack);
                // Accepts only one or two tracks and nothing else. For example, a tile with one
                // track and any other non-accessory node fails the count comparison and is
                // refused.
                if (boardTrackCount == 0 || boardTrackCount > 2 || boardTrackCount != boardNodes.Count)
                {
                    buildingMessage = LsOnPlainTrackOrAutoblockOnly;
                    return;
                }
                // With a single track, that node must be a BoardConnection. With two tracks,
                // expandedNode stays as set by a sensor, or stays null.
                if (boardTrackCount == 1)
                {
                    if (!(boardNodes.Single() is BoardConnection connection))
                    {
                        buildingMessage = LsOnPlainTrackOrAutoblockOnly;
                        return;
                    }
                    //If there's any sensor on the tile, use its node.
                    //If there's no sensor, use the track connection.
                    if (expandedNode == null)
                    {
                        expandedNode = connection.GetNodeForVisualState();
                    }
                }
            }

            // A null expandedNode passes this check; only a resolved but inactive node is refused.
            if (expandedNode != null && !expandedNode.Active)
            {
                buildingMessage = LsInactive;
                return;
            }
            canBuild = true;
        }

        /// <summary>
        /// Null input leaves expandedNode unchanged, so a tile without that sensor kind keeps the
        /// earlier result.
        /// </summary>
        private void UpdateExpandedNode(TrackAccessory trackAccessory)
        {
            if (trackAccessory == null) return;

            // If already built, use the pre-built node:
            expandedNode = trackAccessory.BelongsTo;
        }

        protected override void EvaluateAllocationState(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            // Null passes; any allocation state other than Free refuses the build.
            if (expandedNode != null && expandedNode.AllocationState != Node.State.Free)
            {
                buildingMessage = LsAllocationStateNotFree;
                return;
            }
            canBuild = true;
            buildingMessage = null;
        }


        protected TrackAccessoryContainer GetTrackAccessoryContainer()
        {
            // The switch runs on the expandedNode left by evaluation; the track case changes the
            // board by splitting the track.
            TrackAccessoryContainer GetExistingContainer()
            {
                switch (expandedNode)
                {
                    case TrackAccessoryContainer n:
                        return n;
                    case Railroad.AutoBlock n:
                        // An autoblock with no container yet is resolved through GameBoard.
                        return GameBoard.GetTrackAccessoryContainer(n);
                    case Railroad.Track track:
                        // Splits the track at the cursor point and inserts a container created by
                        // CreateTrackAccessoryContainer; both output parts are discarded.
                        return (TrackAccessoryContainer) GameBoard.SplitTrack(
                            gridCellToUpdate.GetPoint(),
                            track.BoardTrack,
                            GameBoard.CreateTrackAccessoryContainer,
                            out var _,
                            out var _
                        );
                    default:
                        // A null or unexpected node throws.
                        throw new InvalidOperationException($"Building outside track (in {expandedNode}). OnCellEnter omitted?");
                }
            }
            var container = GetExistingContainer();
            return container;
        }

        public override bool PanningDisabled => false;

        public override void OnBuildingStart()
        {
        }

        public override void HighlightPossible()
        {
        }

        public override int? AmountToPay() => null;

        /// <summary>
        /// Reports the one item set in EvaluateTopology, or null after OnCellExit.
        /// </summary>
        public override Tuple<IBuildingItem, int> ItemsToBuy() => itemsToBuy;

        public override Tuple<IBuildingItem, int> ItemsToRefund() => itemsToRefund;

        /// <summary>
        /// Clears all per-cell state so that Build cannot act on a node resolved for a different
        /// cell.
        /// </summary>
        public override void OnCellExit()
        {
            base.OnCellExit();
            expandedNode = null;
            gridCellToUpdate = null;
            itemsToRefund = null;
            itemsToBuy = null;
        }

        public override bool OnSecondaryAction() => false;

        public override void OnClear()
        {
        }
    }
}
