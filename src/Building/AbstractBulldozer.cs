/*
 * Decides whether the node on this worker's game object may be removed, and removes it on request.
 * Entering a cell first rejects nodes not built from inventory while the grid is building from
 * inventory. Otherwise the node, and for points every attached connection, must be in the Free
 * allocation state. Bulldoze runs the subclass removal only when the latest verdict allows it.
 * OnCellExit restores a permissive default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building {
    public abstract class AbstractBulldozer<TBoardNode, TBuildingItem> : AbstractConstructionWorker<TBoardNode, TBuildingItem>, IBulldozer
        where TBoardNode : BoardNode
        where TBuildingItem : IBuildingItem {
        protected bool canBulldoze;
        protected CachedLocalizedString cantBulldozeMessage;

        protected Utils.CachedLocalizedString LsNotBuiltFromInventory =>
            Context.Ctx.Deps.LocalizationController.LsNotBuiltFromInventory;

        public abstract void BulldozeWithoutChecks();

        public virtual void OnCellEnter() {
            // The checks use the node for the current visual state, not the board node component
            // itself.
            Node node = GetOwnBoardNode().GetNodeForVisualState();

            canBulldoze = true;

            // This inventory check runs before any allocation check, so its message takes
            // precedence.
            if (!node.BuiltFromInventory && this.IsBuildingFromInventory()) {
                canBulldoze = false;
                cantBulldozeMessage = this.LsNotBuiltFromInventory;
                return;
            }

            this.EvaluateState(node, out bool canBulldozeNode, out CachedLocalizedString cantBulldozeNodeMessage);

            this.canBulldoze = canBulldozeNode;
            this.cantBulldozeMessage = cantBulldozeNodeMessage;
        }

        /// <summary>
        /// A non-Free node fails at once. Non-point nodes pass. A point passes only if All its
        /// connections are Free, and All is true on an empty sequence, so a point with no
        /// connections passes.
        /// </summary>
        protected void EvaluateState(Node node, out bool canBulldoze, out CachedLocalizedString cantBulldozeMessage) {
            canBulldoze = true;
            cantBulldozeMessage = null;

            if (node.AllocationState != Node.State.Free) {
                canBulldoze = false;
                cantBulldozeMessage = LsAllocationStateNotFree;
                return;
            }

            Point point = node as Point;
            if (point is null) {
                return;
            }

            IEnumerable<Connection> connections = point.Connections;

            if (connections.All(c => c.AllocationState == Node.State.Free)) {
                return;
            }

            canBulldoze = false;
            cantBulldozeMessage = LsConnectedTracksNotFree;
        }

        public virtual bool CanBulldoze() => canBulldoze;
        public virtual bool ShallDescend() => true;

        public CachedLocalizedString CantBulldozeMessage() => cantBulldozeMessage;

        public void Bulldoze() {
            // Returns silently when the last verdict forbids removal; BulldozeWithoutChecks skips
            // this guard.
            if (!canBulldoze) return;
            BulldozeWithoutChecks();
        }

        /// <summary>
        /// By default the refund is one unit of this worker's own building item.
        /// </summary>
        public virtual Tuple<IBuildingItem, int> ItemsToRefund() =>
            new Tuple<IBuildingItem, int>(this.GetBuildingItem(), 1);

        /// <summary>
        /// No amount by default; subclasses override to supply one.
        /// </summary>
        public virtual int? AmountToRefund() => null;

        public void OnCellExit() {
            // Reset to allowed with no message; the next OnCellEnter recomputes the verdict.
            cantBulldozeMessage = null;
            canBulldoze = true;
        }
    }
}
