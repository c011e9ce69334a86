/*
 * Removes an arrival sensor. It takes the sensor from the board node on the cell, removes it from
 * the board and from its container, then clears the matching grid content. The autoblock or
 * plain-track variant is chosen by whether the sensor's container belongs to an autoblock.
 */
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Building.Sensor
{
    public class ArrivalSensorBulldozer : TrackAccessoryBulldozer<BoardArrivalSensor, ArrivalSensorItem>
    {
        public override void BulldozeWithoutChecks()
        {
            var arrivalSensor = (ArrivalSensor) GetBoardNode<BoardArrivalSensor>().GetNodeForVisualState();
            GameBoard.RemoveTrackAccessory(arrivalSensor);
            RemoveFromContainer(arrivalSensor);
            var gridCell = GetGridCell();
            // BelongsTo is cast to a container and checked for an autoblock, which mirrors the
            // choice the builder made when placing the sensor.
            if (((TrackAccessoryContainer) arrivalSensor.BelongsTo).AutoBlock != null)
            {
                gridCell.RemoveSensorFromAutoblock(GridCell.ContentType.AutoBlockArrivalSensor);
            }
            else
            {
                gridCell.RemoveSensorFromTrack(GridCell.ContentType.ArrivalSensor);
            }
        }
    }
}
