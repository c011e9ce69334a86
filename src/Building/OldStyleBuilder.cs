/*
 * IBuilder that only carries its building item, TypeToBuild and track-speed index. Every action
 * method does nothing, and every query returns false or null, so it never reports a buildable
 * cell, a price or a refund by itself.
 */
using System;
using Game.Board.Build;
using UnityEngine;
using Utils;

namespace Game.Building {
    public class OldStyleBuilder : IBuilder {
        public GameGrid.TypeToBuild TypeToBuild { get; }
        public int TrackSpeedIdx { get; }
        
        public bool PanningDisabled { get; }
        
        public IBuildingItem BuildingItem { get; }
        
        /// <summary>
        /// Values are fixed at construction and exposed read-only.
        /// </summary>
        public OldStyleBuilder(IBuildingItem buildingItem, GameGrid.TypeToBuild typeToBuild, int trackSpeedIdx) {
            this.TypeToBuild = typeToBuild;
            this.TrackSpeedIdx = trackSpeedIdx;
            this.BuildingItem = buildingItem;
        }
        public void OnBuildingStart() {
        }
        public void HighlightPossible() {
        }
        public void OnCellEnter(Vector2 gridPoint) {
        }
        public void OnFixedUpdate() {
        }
        public bool CanBuild() {
            return false;
        }
        public CachedLocalizedString BuildingMessage() {
            return null;
        }
        public void Build() {
        }
        public Tuple<IBuildingItem, int> ItemsToBuy() {
            return null;
        }
        public Tuple<IBuildingItem, int> ItemsToRefund() {
            return null;
        }
        public int? AmountToPay() {
            return null;
        }
        public void OnCellExit() {
        }
        public bool OnSecondaryAction() {
            return false;
        }
        public void OnBuildingFinish() {
        }
        public void OnClear() {
        }
    }
}
