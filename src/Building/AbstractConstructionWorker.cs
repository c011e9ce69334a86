/*
 * Base component shared by builders and bulldozers. It exposes the grid, board, wallet, detail
 * panel and localized messages from Deps, plus helpers that act on the grid cell at GridPoint.
 * Subclasses define GridPoint, and every cell helper resolves the cell again from it on each call,
 * so results follow GridPoint as it moves. The TBoardNode the worker acts on is a component on the
 * worker's own game object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Controller;
using Game.Context;
using Game.Hud.Detail;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using Utils;

namespace Game.Building {
    public abstract class AbstractConstructionWorker<TBoardNode, TBuildingItem> : AbstractController where TBoardNode : BoardNode where TBuildingItem : IBuildingItem {
        protected abstract Vector2 GridPoint { get; }
        protected GameGrid GameGrid => this.Deps.GameGrid;
        protected IGameBoard GameBoard => this.Deps.GameBoard;
        /// <summary>
        /// True only while the current mode is the editor.
        /// </summary>
        protected bool InEditor => this.Deps.CurrentMode == GameMode.Editor;

        protected Wallet CurrencyWallet => this.Deps.GameControllers.Wallet;
        protected DetailPanel DetailPanel => this.Deps.DetailPanel;
        protected CachedLocalizedString LsAllocationStateNotFree => this.Deps.LocalizationController.LsAllocationStateNotFree;
        protected CachedLocalizedString LsConnectedTracksNotFree => this.Deps.LocalizationController.LsConnectedTracksNotFree;
        protected CachedLocalizedString LsLocked => this.Deps.LocalizationController.LsConnectedTracksNotFree;
        protected CachedLocalizedString LsInactive => this.Deps.LocalizationController.LsInactive;
        protected CachedLocalizedString LsOnPlainTrackOnly => this.Deps.LocalizationController.LsOnPlainTrackOnly;

        protected CachedLocalizedString LsOnPlainTrackOrAutoblockOnly =>
            this.Deps.LocalizationController.LsOnPlainTrackOrAutoblockOnly;

        protected GridCell GetGridCell() {
            return this.GameGrid.GetGridCell(this.GridPoint);
        }

        /// <summary>
        /// Reads and writes the content of the cell at the current GridPoint; setting changes that
        /// grid cell directly.
        /// </summary>
        protected GridCell.ContentType GridCellContent {
            get {
                return this.GetGridCell().Content;
            }
            set {
                this.GetGridCell().Content = value;
            }
        }

        protected TBoardNode GetOwnBoardNode() {
            // Unity's GetComponent yields null when the game object has no TBoardNode.
            return this.gameObject.GetComponent<TBoardNode>();
        }

        protected Point GetOwnPoint() {
            Node node = this.GetOwnBoardNode().GetNodeForVisualState();
            // Null when the visual-state node is not a Point.
            return node as Point;
        }

        protected virtual TBuildingItem GetBuildingItem() {
            // The repository matches the exact runtime type with Single, so this throws unless
            // exactly one registered item has type TBuildingItem.
            return Context.Ctx.Deps.BuildingItemRepository.GetItem<TBuildingItem>();
        }

        protected IEnumerable<BoardNode> GetBoardNodes() {
            // All board nodes found at the current GridPoint, not just this worker's own.
            return GridCell.GetObjects<BoardNode>(this.GridPoint);
        }

        protected TWantedBoardNode GetBoardNode<TWantedBoardNode>() {
            return GridCell.GetObject<TWantedBoardNode>(this.GridPoint);
        }

        /// <summary>
        /// Delegates to GameGrid for the current cell. C and P pick the connection and entry-point
        /// types, while the accessor and the removers supply how they are found and removed.
        /// </summary>
        protected C RemoveConnectionWithEntryPoints<C, P>(Func<GridCell, P> entryAccessor, Action<C> connectionRemover,
            Action<P> entryRemover) where C : Connection where P : Point {
            return this.GameGrid.RemoveConnectionWithEntryPoints(this.GetGridCell(), entryAccessor,
                connectionRemover, entryRemover);
        }

        protected void SelectGridCell() {
            this.GetGridCell().Select();
        }

        /// <summary>
        /// Takes an explicit point, unlike SelectGridCell, so a cell selected earlier can be reset
        /// after GridPoint has moved on.
        /// </summary>
        protected void DeselectGridCellAt(Vector2 gridPoint) {
            this.GameGrid.GetGridCell(gridPoint).ResetColor();
        }

        protected void UpdateEndpoint(Vector2 gridPoint) {
            this.GameGrid.UpdateEndpoint(this.GameGrid.GetGridCell(gridPoint));
        }

        protected void SetBuiltFromInventory(Node node) {
            this.GameGrid.SetBuiltFromInventory(node);
        }

        protected bool IsBuildingFromInventory() {
            return this.GameGrid.IsBuildingFromInventory();
        }
    }
}
