/*
 * Splits one track piece into equal fixed-length blocks and records which train holds each block
 * and which way each train travels. UpdateTrainPosition maps the part of a train lying on this
 * piece onto block indices, claims and frees blocks, ends the game when another train already
 * holds a claimed block, and can trigger accessory automation. The add and remove hooks keep
 * TrainInBlock and TrainDirections in step. CanEnter and ShallTrainStopHere read the same
 * occupancy to refuse entry into a held end block and to stop a train before a held block ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Train;
using UnityEngine;
using LinqExtension = Utils.LinqExtension;

namespace Game.Railroad
{
    public class AutoBlock : Connection
    {
        private const float BlockLength = 1000;

        public BoardAutoBlock BoardAutoBlock;
        /// <summary>
        /// Keys 0 to BlocksCount-1 always exist; a null value marks a free block.
        /// </summary>
        public Dictionary<int, Train.Train> TrainInBlock { get; private set; }
        public char LevelChar;
        public override Vector2[] EndPointGridPoints => BoardAutoBlock.GridPoints;
        public override BoardConnection BoardConnection => BoardAutoBlock;
        public int BlocksCount { get; private set; }
        public override bool Discontinuity => true;
        public readonly Dictionary<Train.Train, Direction> TrainDirections = new Dictionary<Train.Train, Direction>();

        private Direction trafficDirection
        {
            get
            {
                // With no trains the result is None.
                if (TrainDirections.Count == 0)
                {
                    return Direction.None;
                }

                var res = Direction.None;
                // Stored directions equal to the current result are skipped, the first differing
                // value while the result is still None becomes the result, and any later differing
                // value returns Both; {StartToEnd, StartToEnd} gives StartToEnd, {StartToEnd,
                // EndToStart} gives Both.
                foreach (var direction in TrainDirections.Values)
                {
                    if (direction == res)
                    {
                        continue;
                    }

                    if (res == Direction.None)
                    {
                        res = direction;
                    }
                    else
                    {
                        return Direction.Both;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Three blocks give a length of 3000.
        /// </summary>
        public override float Length => BlockLength * BlocksCount;
        public TrackAccessoryContainer TrackAccessoryContainer { get; set; }

        public AutoBlock(BoardAutoBlock boardAutoBlock, char levelChar, int blocksCount)
        {
            TrainInBlock = new Dictionary<int, Train.Train>();
            // Every index is filled up front so later indexer reads and writes never miss a key.
            for (int i = 0; i < blocksCount; i++) TrainInBlock.Add(i, null);
            BoardAutoBlock = boardAutoBlock;
            LevelChar = levelChar;
            BlocksCount = blocksCount;
            if (boardAutoBlock != null) boardAutoBlock.AutoBlock = this;
        }

        public void UpdateTrainPosition(Train.Train train, bool triggerAutomation)
        {
            var refreshNode = false;
            var direction = TrainDirection(train);

            float visibleTrainStart;
            float trainLength;
            // With the head on this piece, the visible part runs back from the head position over
            // the whole train length.
            if (ReferenceEquals(train.Head, this))
            {
                visibleTrainStart = train.HeadPosition;
                trainLength = train.Length;
            }
            else
            {
                // Otherwise the head is further on: the visible part starts at the far end and its
                // length is the train length minus the head position and the nodes between the
                // head node and this one. Length 3000, train 800, head at 300 with no nodes
                // between gives 500, so the part spans 3000 to 2500.
                visibleTrainStart = Length;
                var occupiedNodesBeforeAutoblock = train.OccupiedNodes.Skip(1).TakeWhile(node => !ReferenceEquals(node, this));
                var trainLengthBeforeAutoblock = train.HeadPosition + occupiedNodesBeforeAutoblock.Sum(node => node.Length);
                trainLength = train.Length - trainLengthBeforeAutoblock;
            }

            var visibleTrainEnd = visibleTrainStart - trainLength;
            // A train still entering would reach below zero; clamping keeps the tail in block 0
            // before mirroring.
            if (visibleTrainEnd < 0)
            {
                visibleTrainEnd = 0;
            }

            var visibleTrainBlocksStart = GetBlockIndex(visibleTrainStart, direction);
            var visibleTrainBlocksEnd = GetBlockIndex(visibleTrainEnd, direction);

            // If the head block already holds this train, only the tail block can hold another
            // train; otherwise either block may, with the head block checked first.
            var existingTrainInBlock = ReferenceEquals(TrainInBlock[visibleTrainBlocksStart], train)
                ? TrainInBlock[visibleTrainBlocksEnd]
                : TrainInBlock[visibleTrainBlocksStart] ?? TrainInBlock[visibleTrainBlocksEnd];
            if (existingTrainInBlock != null && !ReferenceEquals(train, existingTrainInBlock))
            {
                Ctx.Deps.GameController.TrainCrashGameOver(train.ReportingNumber, existingTrainInBlock.ReportingNumber);
            }

            int? newBlockIndex = null; // ugly way of indicating "no change happened to any block" ¯\_(ツ)_/¯
            int? releasedBlockIndex = null; // same ugly indicator

            var minBlockIndex = Math.Min(visibleTrainBlocksStart, visibleTrainBlocksEnd);
            var maxBlockIndex = Math.Max(visibleTrainBlocksStart, visibleTrainBlocksEnd);

            // Blocks between the head and tail indices are claimed and any other block still
            // holding this train is freed; both markers keep the last index changed in this pass.
            for (var i = 0; i < TrainInBlock.Count; i++)
            {
                var trainInI = i >= minBlockIndex && i <= maxBlockIndex;
                if (trainInI)
                {
                    if (!ReferenceEquals(TrainInBlock[i], train))
                    {
                        TrainInBlock[i] = train;
                        refreshNode = true;
                        newBlockIndex = i; // This block was occupied
                    }
                }
                else if (ReferenceEquals(TrainInBlock[i], train))
                {
                    TrainInBlock[i] = null;
                    refreshNode = true;
                    releasedBlockIndex = i; // This block freed up
                }
            }
            // A change of direction alone still needs a redraw because the board shows traffic
            // direction.
            if (TrainDirections.ContainsKey(train) && TrainDirections[train] != direction)
            {
                refreshNode = true;
            }
            TrainDirections[train] = direction;

            // Mark the train when it has just left the entrance segment
            var trainExited = direction switch
            {
                Direction.StartToEnd when releasedBlockIndex == 0 => true,
                Direction.EndToStart when releasedBlockIndex == (BlocksCount - 1) => true,
                _ => false
            };
            // Reset on every update, so the mark lasts only for the update in which the block is
            // freed.
            train.ExitedAutoBlockEntranceSegment = trainExited ? this : null;

            // Only trigger automation if the train transitions from non-entrance to entrance block (so it is moving correctly)

            if (triggerAutomation)
            {
                // Fires only when a block was newly claimed in this update: the last block for
                // StartToEnd, block 0 for EndToStart.
                var trainCameToEntranceFirst = direction switch
                {
                    Direction.StartToEnd when newBlockIndex == (BlocksCount - 1) => true,
                    Direction.EndToStart when newBlockIndex == 0 => true,
                    _ => false
                };

                if (trainCameToEntranceFirst)
                {
                    TrackAccessoryContainer?.TriggerAutomation(train);
                }
            }

            if (refreshNode)
            {
                GetBoardNode().Refresh();
            }

            // Update train label position
            if (train.BoardTrain != null)
            {
                train.BoardTrain.TrainLabel.UpdatePosition(TrainLabelPosition(train), false);
            }
        }

        /// <summary>
        /// Position 2500 with three blocks gives index 2 going start to end and 0 going end to
        /// start; positions at or beyond the length fall into the last block.
        /// </summary>
        private int GetBlockIndex(float position, Direction trainDirection)
        {
            var index = (int)(position / BlockLength);
            if (index >= BlocksCount) index = BlocksCount - 1;
            if (trainDirection == Direction.EndToStart) index = BlocksCount - 1 - index; // Trains going end to start use a mirrored block index
            return index;
        }

        public override bool CanEnter(Node from, bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            // allowNonFreeNodes skips all occupancy checks, while an Allocated state refuses entry
            // otherwise.
            if (!allowInactiveNodes && !Active) return false;
            if (allowNonFreeNodes) return true;
            if (AllocationState == State.Allocated) return false;
            // Entering from EndPoints[1] needs the traffic to be empty or end-to-start and the
            // last block free; entering from EndPoints[0] needs start-to-end or empty traffic and
            // block 0 free.
            if (ReferenceEquals(from, EndPoints[1]) && IsApplicableDirection(Direction.EndToStart)
                && TrainInBlock[BlocksCount - 1] == null) return true;
            if (ReferenceEquals(from, EndPoints[0]) && IsApplicableDirection(Direction.StartToEnd)
                && TrainInBlock[0] == null) return true;
            return false;
        }

        public override string GetNamePrefix()
        {
            return "Autoblock";
        }

        protected override void AfterTrainAdded(Train.Train train)
        {
            base.AfterTrainAdded(train);
            var direction = TrainDirection(train);
            // Opposing traffic is only logged; the train is still placed, without automation.
            if (Trains.Count > 1 && trafficDirection != direction)
            {
                Debug.LogWarning("Train in autoblock in another direction.");
            }
            UpdateTrainPosition(train, false);
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);
            // With one block the piece is entered and left in the same block, so automation fires
            // here on entry.
            if (BlocksCount == 1) TrackAccessoryContainer?.TriggerAutomation(train);
        }

        public Direction TrainDirection(Train.Train train)
        {
            if (ReferenceEquals(train.Head, this))
            {
                // A head moving towards EndPoints[1] travels start to end.
                return ReferenceEquals(train.HeadsTowards, EndPoints[1]) ? Direction.StartToEnd : Direction.EndToStart;
            }
            else
            {
                // Otherwise the first endpoint met among the occupied nodes, walked from the
                // train's front, says which side the head has left by; neither found gives None.
                foreach (var node in train.OccupiedNodes)
                {
                    if (ReferenceEquals(node, EndPoints[1])) return Direction.StartToEnd;
                    if (ReferenceEquals(node, EndPoints[0])) return Direction.EndToStart;
                }
            }

            return Direction.None;
        }

        protected override void AfterTrainRemoved(Train.Train train)
        {
            base.AfterTrainRemoved(train);
            // Needs a stored direction, which UpdateTrainPosition records when the train is added;
            // the block freed is the one on the exit side.
            if (TrainDirections[train] == Direction.StartToEnd)
            {
                TrainInBlock[BlocksCount - 1] = null;
            }
            else
            {
                TrainInBlock[0] = null;
            }

            if (BlocksCount == 1)
            {
                // A single block has no second block to release, so the exit mark is set here.
                train.ExitedAutoBlockEntranceSegment = this;
            }

            TrainDirections.Remove(train);
            GetBoardNode().Refresh();
        }

        protected override void Activate()
        {
            base.Activate();
            // Endpoints follow the piece's active state; empty slots are skipped.
            EndPoints.Where(Utils.ObjectUtils.NotNull).ForEach(point => point.Active = true);
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            EndPoints.Where(Utils.ObjectUtils.NotNull).ForEach(point => point.Active = false);
        }

        private bool IsApplicableDirection(Direction direction)
        {
            return Trains.Count == 0 || trafficDirection == direction;
        }

        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            if (ReferenceEquals(train.Head, this))
            {
                var trainDirection = TrainDirections.ContainsKey(train) ? TrainDirections[train] : TrainDirection(train);
                var trainBlockIndex = GetBlockIndex(train.HeadPosition, trainDirection);
                // Compares the head's block with the block reached after the lookahead and safety
                // margin; head 1800 plus 400 lands in block 2 while the head is in block 1, so a
                // held block 2 stops the train.
                var trainWithoutBrakingBlockIndex = GetBlockIndex(train.HeadPosition + train.NecessaryLookahead + TrainMetrics.SafetyMargin, trainDirection);
                if (trainBlockIndex != trainWithoutBrakingBlockIndex && TrainInBlock[trainWithoutBrakingBlockIndex] != null)
                {
                    return StopReason.AutoBlock;
                }
            }

            return base.ShallTrainStopHere(train, previousNode);
        }

        public Train.Train GetTrainInTrack(AutoBlockTrack autoBlockTrack)
        {
            var blockIndex = BoardAutoBlock.GetTrackIndex(autoBlockTrack);
            // Indices outside the block range give null rather than throwing.
            if (!TrainInBlock.ContainsKey(blockIndex)) return null;
            return TrainInBlock[blockIndex];
        }

        public override Vector3 TrainLabelPosition(Train.Train train)
        {
            // The label sits on the first block found holding the train; with no such block it
            // falls back to the base position.
            foreach (var blockIdAndTrain in TrainInBlock)
            {
                if (train.Equals(blockIdAndTrain.Value))
                {
                    return BoardAutoBlock.GetBlock(blockIdAndTrain.Key).transform.position;
                }
            }
            return base.TrainLabelPosition(train);
        }
    }
}
