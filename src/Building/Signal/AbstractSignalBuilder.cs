/*
 * Shared builder that places a signal on plain track, or retypes or reverses an existing one.
 * EvaluateTopology inspects the nodes under the cursor and caches what Build will act on, either
 * the semaphore to update or the single track to split, together with the items to buy and refund.
 * EvaluateAllocationState then checks that this node is free. Build updates the cached semaphore
 * or creates a new one, and OnCellExit wipes all cached state so nothing carries over to the next
 * cell. Derived classes supply the semaphore type, the item and the grid-cell content per
 * direction.
 */
using System;
using System.Linq;

namespace Game.Building.Signal
{
    public abstract class AbstractSignalBuilder<TBuildingItem> : AbstractBuilder<Board.BoardSemaphore, TBuildingItem>, IBuilder where TBuildingItem : IBuildingItem
    {
        public abstract override Board.Build.GameGrid.TypeToBuild TypeToBuild { get; }
        public override bool PanningDisabled => false;
        protected abstract Railroad.Semaphore.SemaphoreType SemaphoreType { get; }

        public Utils.CachedLocalizedString LsClickToReverse;
        public Utils.CachedLocalizedString LsClickToChangeType;

        /// <summary>
        /// These fields are filled by EvaluateTopology and read by EvaluateAllocationState, Build
        /// and the item queries; OnCellExit resets them to null.
        /// </summary>
        private Board.BoardSemaphore semaphoreToUpdate;
        private Board.Build.GridCell gridCellToUpdate;
        private Board.BoardTrack boardTrackToBuildAt;
        private Tuple<IBuildingItem, int> itemsToBuy;
        private Tuple<IBuildingItem, int> itemsToRefund;

        public override void OnBuildingStart() { }

        public override void HighlightPossible() { }
        
        protected override void EvaluateTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;

            gridCellToUpdate = GetGridCell();
            // The default purchase is one unit of this builder's item; the reverse case below
            // clears it.
            itemsToBuy = new Tuple<IBuildingItem, int>(GetBuildingItem(), 1);
            var boardNodes = GetBoardNodes().ToList();
            semaphoreToUpdate = boardNodes.OfType<Board.BoardSemaphore>().SingleOrDefault();
            if (semaphoreToUpdate != null)
            {
                var semaphore = semaphoreToUpdate.Semaphore;
                if (!semaphore.Active)
                {
                    buildingMessage = LsInactive;
                    return;
                }

                // A semaphore of another type is replaced in place: the new item is bought and the
                // old one refunded the way its SignalBulldozer component would refund it. This
                // branch comes before the lock check, so a locked semaphore can still be retyped.
                if (SemaphoreType != semaphore.Type)
                {
                    canBuild = true;
                    buildingMessage = LsClickToChangeType;
                    itemsToRefund = semaphoreToUpdate.GetComponent<SignalBulldozer>().ItemsToRefund();
                    return;
                }

                if (semaphore.Locked)
                {
                    buildingMessage = LsLocked;
                    return;
                }

                // Same type and unlocked: clicking reverses it, which buys and refunds nothing.
                canBuild = true;
                buildingMessage = LsClickToReverse;
                itemsToBuy = null;
                itemsToRefund = null;
                return;
            }

            // Any point node under the cursor rules out a new signal; it must go on exactly one
            // active track that has no station.
            if (boardNodes.OfType<BoardPoint>().Any())
            {
                buildingMessage = LsOnPlainTrackOnly;
                return;
            }

            var boardTracks = boardNodes.OfType<Board.BoardTrack>().ToList();
            if (boardTracks.Count != 1)
            {
                buildingMessage = LsOnPlainTrackOnly;
                boardTrackToBuildAt = null;
                return;
            }

            boardTrackToBuildAt = boardTracks.First();
            var track = boardTrackToBuildAt.Track;
            if (track.Station != null)
            {
                buildingMessage = LsOnPlainTrackOnly;
                return;
            }

            if (!track.Active)
            {
                buildingMessage = LsInactive;
                return;
            }

            canBuild = true;
        }

        protected override void EvaluateAllocationState(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            // Expects EvaluateTopology to have run first and left either semaphoreToUpdate or
            // boardTrackToBuildAt set; the target node must be Free in either case.
            if (semaphoreToUpdate != null)
            {
                if (semaphoreToUpdate.Semaphore.AllocationState != Railroad.Node.State.Free)
                {
                    buildingMessage = LsAllocationStateNotFree;
                    return;
                }
            }
            else
            {
                if (boardTrackToBuildAt.Track.AllocationState != Railroad.Node.State.Free)
                {
                    buildingMessage = LsAllocationStateNotFree;
                    return;
                }
            }

            canBuild = true;
        }

        public override int? AmountToPay()
        {
            // Signals are paid for with items through ItemsToBuy and ItemsToRefund, not with a
            // currency amount.
            return null;
        }

        public override Tuple<IBuildingItem, int> ItemsToBuy()
        {
            return itemsToBuy;
        }

        public override Tuple<IBuildingItem, int> ItemsToRefund()
        {
            return itemsToRefund;
        }

        public override void OnCellExit()
        {
            base.OnCellExit();
            semaphoreToUpdate = null;
            boardTrackToBuildAt = null;
            gridCellToUpdate = null;
            itemsToRefund = null;
            itemsToBuy = null;
            buildingMessage = null;
        }

        public override void Build()
        {
            UnityEngine.Debug.LogFormat("Placing semaphore: {0}", gridCellToUpdate.GetPoint());
            if (!canBuild)
                return;

            if (semaphoreToUpdate != null)
            {
                UpdateSemaphore(semaphoreToUpdate);
                Game.Context.Ctx.Deps.EventManager.TriggerOnSemaphoreBuilt(semaphoreToUpdate.Semaphore);
            }
            else
            {
                var semaphoreType = SemaphoreType;
                Railroad.Semaphore semaphore;
                // With no track cached, a free-standing semaphore is created facing east and
                // activated here; otherwise the track is split at this cell with the semaphore
                // inserted.
                if (boardTrackToBuildAt == null)
                {
                    semaphore = GameBoard.CreateSemaphore(GridPoint, semaphoreType, Board.Build.GridDirection.E);
                    semaphore.Active = true;
                }
                else
                {
                    semaphore = GameBoard.SplitTrackWithSemaphore(GridPoint, boardTrackToBuildAt, semaphoreType);
                }
                // The content type follows the direction the created semaphore actually has.
                var contentType = ContentType(semaphore.GridDirection);
                SetBuiltFromInventory(semaphore);

                // Caching the new semaphore means that later actions on this cell, until
                // OnCellExit, treat it as an existing signal.
                semaphoreToUpdate = semaphore.BoardSemaphore;
                gridCellToUpdate.Content = contentType;
                Game.Context.Ctx.Deps.EventManager.TriggerOnSemaphoreBuilt(semaphore);
                UnityEngine.Debug.LogFormat("Nodes count: {0}",Game.Context.Ctx.Deps.NodeRepository.GetNodes().Count);
            }
        }

        private void UpdateSemaphore(Board.BoardSemaphore boardSemaphore)
        {
            if (boardSemaphore.Semaphore.Locked && !boardSemaphore.Semaphore.Active)
            {
                return;
            }
            // Same type means reverse: with more than one connection the direction comes from the
            // azimuth between the semaphore and its Rear node, turned opposite; with one or none
            // the current direction is simply flipped.
            if (SemaphoreType == boardSemaphore.Semaphore.Type)
            {
                boardSemaphore.Semaphore.GridDirection =
                    boardSemaphore.Semaphore.Connections.Count > 1
                        ? Board.Build.GridDirection
                            .AzimuthToDirection(boardSemaphore.Semaphore.Rear.AzimuthFrom(boardSemaphore.Semaphore)).Opposite()
                        : boardSemaphore.Semaphore.GridDirection.Opposite();
            }
            else
            {
                // Changing type drops the semaphore's queued and perpetual auto-routes, then lets
                // the board semaphore recompute its direction.
                boardSemaphore.Semaphore.Type = SemaphoreType;
                boardSemaphore.Semaphore.AutoRouteQueue.Clear();
                boardSemaphore.Semaphore.PerpetualAutoRouteTo = null;
                boardSemaphore.UpdateDirection();
            }

            // The cell content is refreshed in both cases, so the grid shows the new direction or
            // type.
            gridCellToUpdate.Content = ContentType(boardSemaphore.Semaphore.GridDirection);
        }
        protected abstract Board.Build.GridCell.ContentType ContentType(Board.Build.GridDirection direction);

        public override bool OnSecondaryAction()
        {
            // Returning false leaves the secondary action unhandled by this builder.
            return false;
        }

        public override void OnClear() { }
    }
}
