/*
 * Decides, cell by cell, whether the item under construction may be placed. Entering a cell
 * records the grid point, clears the previous verdict and evaluates in full. Each fixed update
 * then re-checks only the allocation state, reusing the topology verdict cached on entry. CanBuild
 * and BuildingMessage report the latest evaluation. OnCellExit clears the verdict, and
 * OnBuildingFinish destroys the builder's game object.
 */
using System;
using Game.Board.Build;
using Game.Controller;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building {
    public abstract class AbstractBuilder<TBoardNode, TBuildingItem> : AbstractConstructionWorker<TBoardNode, TBuildingItem>, IBuilder
        where TBoardNode : BoardPoint
        where TBuildingItem : IBuildingItem {
        /// <summary>
        /// True only when the latest Evaluate passed both the topology check and the allocation
        /// check.
        /// </summary>
        protected bool canBuild;

        protected CachedLocalizedString buildingMessage;

        protected override Vector2 GridPoint => CurrentGridPoint;
        protected Vector2 CurrentGridPoint { get; set; }

        /// <summary>
        /// Topology verdict and message cached by the last OnCellEnter, so fixed updates don't
        /// recompute topology on every physics step.
        /// </summary>
        private bool canBuildByTopology = false;
        private CachedLocalizedString buildingMessageByTopology;

        protected abstract void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage);
        protected abstract void EvaluateAllocationState(out bool canBuild, out CachedLocalizedString buildingMessage);

        public bool CanBuild() => this.canBuild;

        public CachedLocalizedString BuildingMessage() => this.buildingMessage;

        public abstract GameGrid.TypeToBuild TypeToBuild { get; }
        public abstract bool PanningDisabled { get; }
        public abstract void OnBuildingStart();
        public abstract void HighlightPossible();
        public virtual void OnCellEnter(Vector2 gridPoint) {
            this.CurrentGridPoint = gridPoint;

            // Cleared before Evaluate so nothing from the previously hovered cell can remain if
            // this cell fails.
            canBuild = false;
            canBuildByTopology = false;
            buildingMessageByTopology = null;
            buildingMessage = null;

            Evaluate(true);
        }
        public virtual void OnFixedUpdate() {
            Evaluate(false);
        }

        /// <summary>
        /// Topology failure wins, and its message is shown. Next comes allocation failure with its
        /// own message. When both pass, the topology message is kept, even though building is
        /// allowed. Example: topology passes with message M and allocation fails with A, giving
        /// false and A; on a later fixed update where allocation passes, the result becomes true
        /// and M.
        /// </summary>
        private void Evaluate(bool includingTopology) {
            canBuild = false;

            if (includingTopology)
                EvaluateTopology(out canBuildByTopology, out buildingMessageByTopology);

            // If no OnCellEnter has run since the last exit, the cached topology flag is false, so
            // fixed updates yield false with a null message.
            if (!canBuildByTopology) {
                buildingMessage = buildingMessageByTopology;
                return;
            }

            this.EvaluateAllocationState(out bool canBuildByAllocation, out CachedLocalizedString buildingMessageByAllocation);
            if (!canBuildByAllocation) {
                this.canBuild = false;
                this.buildingMessage = buildingMessageByAllocation;
                return;
            }

            this.buildingMessage = buildingMessageByTopology;
            canBuild = true;
        }

        public abstract void Build();
        public abstract Tuple<IBuildingItem, int> ItemsToBuy();
        public abstract Tuple<IBuildingItem, int> ItemsToRefund();
        public abstract int? AmountToPay();
        public virtual void OnCellExit() {
            canBuild = false;

            canBuildByTopology = false;
            buildingMessageByTopology = null;
            buildingMessage = null;
        }

        public abstract bool OnSecondaryAction();

        /// <summary>
        /// Destroys the whole hosting game object, so this builder cannot be used again afterwards.
        /// </summary>
        public void OnBuildingFinish() {
            Destroy(this.gameObject);
        }
        public abstract void OnClear();
    }
}
