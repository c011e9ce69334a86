/*
 * Extends the point bulldozer for board points that carry a track accessory. On cell entry it
 * refines the base verdict by evaluating the node the accessory belongs to. It also provides a
 * helper that detaches an accessory from its container and drops the container from the board once
 * it is empty.
 */
using System;
using Game.Board;
using Game.Railroad;
using JetBrains.Annotations;
using Utils;
using Random = System.Random;

namespace Game.Building.Sensor {
    /// <summary>
    /// Bulldoze for point accessory where BoardPoint has BoardTrackAccessory property
    /// </summary>
    /// <typeparam name="TBoardTrackAccessory">Type of BoardTrackAccessory</typeparam>
    public abstract class
        TrackAccessoryBulldozer<TBoardTrackAccessory, TBuildingItem> : PointBulldozer<TBoardTrackAccessory,
            TBuildingItem> where TBoardTrackAccessory : BoardTrackAccessory where TBuildingItem : IBuildingItem {
        
        public override void OnCellEnter() {
            base.OnCellEnter();
            
            // The extra check runs only when the base class already allowed bulldozing; otherwise
            // the base verdict and message are kept.
            if (!canBulldoze) {
                return;
            }
            
            Node belongsTo = GetBoardNode<BoardTrackAccessory>().TrackAccessory.BelongsTo;
            // Both the verdict and the message come from the owning node, so they replace the base
            // values together.
            EvaluateState(belongsTo, out bool canRemove, out var message);
            canBulldoze = canRemove;
            cantBulldozeMessage = message;
        }


        /// <summary>
        /// Does nothing unless the accessory belongs to a container.
        /// </summary>
        protected void RemoveFromContainer(TrackAccessory trackAccessory) {
            
            if (trackAccessory.BelongsTo is not TrackAccessoryContainer accessoryContainer) {
                return;
            }
            accessoryContainer.RemoveTrackAccessory(trackAccessory);

            // A container that still holds other accessories stays on the board.
            if (!accessoryContainer.IsEmpty()) {
                return;
            }
            
            GameBoard.RemoveTrackAccessoryContainer(accessoryContainer);

            // Unlinks the auto block from the container that was just removed from the board.
            if (accessoryContainer.AutoBlock != null) {
                accessoryContainer.AutoBlock.TrackAccessoryContainer = null;
            }
        }
    }
}
