/*
 * Removes signals of either type. OnCellEnter blocks locked signals after the base evaluation,
 * BulldozeWithoutChecks removes the semaphore and clears the cell content, and GetBuildingItem
 * maps the semaphore type to its catalogue item.
 */
using System;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using UnityEngine;
using static Game.Railroad.Semaphore;

namespace Game.Building.Signal
{
    public class SignalBulldozer : PointBulldozer<Board.BoardSemaphore, IBuildingItem>
    {
        public override void OnCellEnter()
        {
            base.OnCellEnter();
            
            // Runs after the base check and overrides its result: a locked semaphore cannot be
            // bulldozed and gets the locked message.
            if ((GetOwnPoint() as Semaphore)?.Locked == true)
            {
                cantBulldozeMessage = LsLocked;
                shallDescend = true;
                canBulldoze = false;
            }
        }

        public override void BulldozeWithoutChecks()
        {
            var semaphore = GetOwnBoardNode();
            GameBoard.RemoveSemaphore(semaphore);
            // Clearing the content leaves the grid cell empty of any signal.
            GridCellContent = GridCell.ContentType.Null;
        }

        protected override IBuildingItem GetBuildingItem()
        {
            IBuildingItem itemBroken;
            // Manual and Auto map to their items; a missing semaphore or any other type throws.
            switch ((GetOwnPoint() as Semaphore)?.Type)
            {
                case SemaphoreType.Manual:
                    itemBroken = Deps.BuildingItemRepository.GetItem<ManualSignalItem>();
                    break;
                case SemaphoreType.Auto:
                    itemBroken = Deps.BuildingItemRepository.GetItem<AutoSignalItem>();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return itemBroken;
        }
    }
}
