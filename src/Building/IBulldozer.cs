using System;
using UnityEngine;
using Utils;

namespace Game.Building
{
    /// <summary>
    /// The removal counterpart of IBuilder for the current grid cell.
    /// </summary>
    public interface IBulldozer
    {
        /// <summary>
        /// Called when cursor/finger hovers over a new game grid cell.
        /// </summary>
        void OnCellEnter();

        /// <summary>
        /// Check if current cell contains portion of the board that can be bulldozed.Should also update possible UI texts.
        /// </summary>
        /// <returns>true if bulldozing constraints are met</returns>
        bool CanBulldoze();

        /// <summary>
        /// Check if highways avobe or below can be bulldozed instead.
        /// </summary>
        /// <remarks>Running this method invalidates immediately any other values</remarks>
        /// <returns></returns>
        bool ShallDescend();

        /// <summary>
        /// The message explaining why the current target cannot be bulldozed.
        /// </summary>
        CachedLocalizedString CantBulldozeMessage();

        /// <summary>
        /// Remove target of bulldozer by the cursor/finger from the board and update <see cref="GeographyMap"/>. 
        /// </summary>
        /// <remarks>Checks <see cref="CanBulldoze"/> and then calls <see cref="BulldozeWithoutChecks"/></remarks>
        void Bulldoze();
        
        /// <summary>
        /// This method might be used directly when <see cref="CanBulldoze"/> was not performed before.
        /// </summary>
        void BulldozeWithoutChecks();
        
        /// <summary>
        /// This method return amount of money that will be refunded after bulldozing
        /// </summary>
        int? AmountToRefund();
        
        /// <summary>
        /// Amount of materials received after bulldozing
        /// </summary>
        Tuple<IBuildingItem, int> ItemsToRefund();

        /// <summary>
        /// Called when cursor/finger is moved away from the target
        /// </summary>
        void OnCellExit();
    }
}
