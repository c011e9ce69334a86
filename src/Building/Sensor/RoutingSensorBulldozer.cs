/*
 * Removes a routing sensor. It removes the sensor from the board and its container, then clears
 * the grid content. The autoblock or plain-track variant is chosen by whether the sensor's
 * container belongs to an autoblock.
 */
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Building.Sensor
{
    public class RoutingSensorBulldozer : TrackAccessoryBulldozer<BoardRoutingSensor, RoutingSensorItem>
    {
        public override void BulldozeWithoutChecks()
        {
            var routingSensor = (RoutingSensor) GetBoardNode<BoardRoutingSensor>().GetNodeForVisualState();
            GameBoard.RemoveTrackAccessory(routingSensor);
            RemoveFromContainer(routingSensor);
            var gridCell = GetGridCell();
            // BelongsTo is treated as a container; a non-null AutoBlock mirrors the builder's
            // autoblock path.
            if (((TrackAccessoryContainer) routingSensor.BelongsTo).AutoBlock != null)
            {
                gridCell.RemoveSensorFromAutoblock(GridCell.ContentType.AutoBlockRoutingSensor);
            }
            else
            {
                gridCell.RemoveSensorFromTrack(GridCell.ContentType.RoutingSensor);
            }
        }
    }
}
