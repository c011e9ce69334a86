/*
 * Builds automatic signals. The generic signal base handles placement; this class supplies the
 * Auto semaphore type and the grid content for the direction the signal faces.
 */
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using UnityEngine;
using static Game.Railroad.Semaphore;

namespace Game.Building.Signal
{
    public class AutoSignalBuilder : AbstractSignalBuilder<AutoSignalItem>
    {
        public override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.AutoSemaphore;

        protected override SemaphoreType SemaphoreType => SemaphoreType.Auto;

        protected override GridCell.ContentType ContentType(GridDirection direction)
        {
            // An azimuth above 0 up to 180 gives the East content, anything else the West. For
            // example, 90 gives East; 0 or 270 gives West.
            var azimuth = direction.GetAzimuth();
            return azimuth is > 0 and <= 180
                ? GridCell.ContentType.AutoSemaphoreEast
                : GridCell.ContentType.AutoSemaphoreWest;
        }
    }
}
