/*
 * Builds manual signals; the generic signal base does placement, and this class supplies the
 * Manual type and direction-based content. It also places a locked signal with a given facing from
 * code, driving the usual enter, build and exit sequence itself.
 */
using System.Linq;
using UnityEngine;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using static Game.Railroad.Semaphore;

namespace Game.Building.Signal
{
    public class ManualSignalBuilder : AbstractSignalBuilder<ManualSignalItem>
    {
        public override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.ManualSemaphore;

        protected override SemaphoreType SemaphoreType => SemaphoreType.Manual;

        protected override GridCell.ContentType ContentType(GridDirection direction)
        {
            var azimuth = direction.GetAzimuth();
            // An azimuth in the range above 0 up to 180 maps to East content, otherwise West; for
            // example, 180 gives East and 0 gives West.
            return azimuth is > 0 and <= 180
                ? GridCell.ContentType.ManualSemaphoreEast
                : GridCell.ContentType.ManualSemaphoreWest;
        }

        /// <summary>
        /// Needs no cursor: it enters the cell for the grid point, builds, fixes the facing, locks
        /// the signal and exits the cell, in that order.
        /// </summary>
        public void BuildLockedSignal(Vector2 gridPoint, GridDirection gridDirection)
        {
            OnCellEnter(gridPoint);
            // Forces the build flag instead of relying on an evaluation result.
            canBuild = true;
            // New signals are built automatically in either direction depending on where they are first clicked.
            Build();
            var boardSignal = GetBoardNodes().OfType<BoardSemaphore>().Single();
            // The first Build picks a facing by itself, so Build is called a second time when that
            // facing differs from gridDirection.
            if (!boardSignal.Semaphore.GridDirection.Equals(gridDirection))
            {
                Build();
            }
            // A locked signal is refused by SignalBulldozer; Refresh updates the board node after
            // the change.
            boardSignal.Semaphore.Locked = true;
            boardSignal.Refresh();
            OnCellExit();
        }
    }
}
