using System;
using Game.Board.Build;
using UnityEngine;
using Utils;

namespace Game.Building
{
    /// <summary>
    /// One builder per item type drives placement from the moment of selection through building to
    /// clearing.
    /// </summary>
    public interface IBuilder
    {
        /// <summary>
        /// The grid build type this builder produces.
        /// </summary>
        GameGrid.TypeToBuild TypeToBuild { get; }
        /// <summary>
        /// When true, board panning is disabled while this builder is active.
        /// </summary>
        bool PanningDisabled { get; }

        /// <summary>
        /// Called when builder is selected, but user has not hovered over the grid yet
        /// </summary>
        void OnBuildingStart();

        /// <summary>
        /// Called when builder is selected (and also on Editor start & level load while builder is active)
        /// </summary>
        void HighlightPossible();

        /// <summary>
        /// Called when cursor/finger hovers new cell of the game grid
        /// </summary>
        void OnCellEnter(Vector2 gridPoint);

        /// <summary>
        /// Called by physics engine in fixed rate. Might be used for animations / other continuous functionalities.
        /// </summary>
        void OnFixedUpdate();

        /// <summary>
        /// Check if a current hover point is valid to build. Should also update possible UI texts.
        /// </summary>
        /// <returns>true if building constraints are met</returns>
        bool CanBuild();

        /// <summary>
        /// The message explaining why building is or is not possible at the current cell.
        /// </summary>
        CachedLocalizedString BuildingMessage();

        /// <summary>
        /// Build new instance on game board and update <see cref="GeographyMap"/>. 
        /// Also erase any previously build instances blocking this location if they have lower rank.
        /// </summary>
        void Build();

        /// <summary>
        /// Use after <see cref="Build"/> to find how much money of the game is used.
        /// </summary>
        int? AmountToPay();
        
        /// <summary>
        /// User after <see cref="Build"/>
        /// </summary>
        Tuple<IBuildingItem, int> ItemsToBuy();

        /// <summary>
        /// User after <see cref="Build"/>
        /// </summary>
        Tuple<IBuildingItem, int> ItemsToRefund();

        /// <summary>
        /// Called when cursor/finger is moved away from the game grid / mouse button/touch is released
        /// </summary>
        void OnCellExit();
        
        /// <summary>
        /// Handler for right mouse button/long touch/any other secondary action. This handler should call secondary
        /// action only when needed otherwise return false.
        /// </summary>
        /// <returns>True if primary action was aborted</returns>
        bool OnSecondaryAction();

        /// <summary>
        /// Called when more 'game-repository' info is actual. E.g. game grid cell to build was estimated.
        /// </summary>
        void OnBuildingFinish();

        /// <summary>
        /// Called on level clear, new level load, or when builder is deselected.
        /// </summary>
        void OnClear();
    }
}
