/*
 * Draws dotted connector lines from a two-signal sensor's board position to the board nodes of its
 * automatic semaphores.
 */
using Game.Railroad;
using static Game.Railroad.Semaphore;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Board.Sensor
{
    public abstract class BoardTwoSignalSensor : BoardRoutingSensor
    {
        public DottedLineRenderer SignalEastConnector;
        public DottedLineRenderer SignalWastConnector;

        public override void Refresh()
        {
            base.Refresh();
            // Both connectors are emptied when connectors are hidden or the routing sensor is not
            // a TwoSignalsSensor; the pattern match also binds the typed variable used below.
            if (!ConnectorVisible || AutoSignalSensor is not TwoSignalsSensor TwoSignalsSensor) {
                SignalEastConnector.UpdatePositions(new Vector3[0]);
                SignalWastConnector.UpdatePositions(new Vector3[0]);
                return;
            }
            // The line is a two-point path from the west semaphore's board node to this sensor. It
            // is drawn only for an automatic semaphore that has a board node.
            if (TwoSignalsSensor.SemaphoreWest != null && TwoSignalsSensor.SemaphoreWest.Type == SemaphoreType.Auto && TwoSignalsSensor.SemaphoreWest.GetBoardNode() != null) {
                var path = new Vector3[2] { TwoSignalsSensor.SemaphoreWest.GetBoardNode().GetPosition(), GetPosition() };
                SignalWastConnector.UpdatePositions(path);
            }
            if (TwoSignalsSensor.SemaphoreEast != null && TwoSignalsSensor.SemaphoreEast.Type == SemaphoreType.Auto && TwoSignalsSensor.SemaphoreEast.GetBoardNode() != null) {
                var path = new Vector3[2] { TwoSignalsSensor.SemaphoreEast.GetBoardNode().GetPosition(), GetPosition() };
                SignalEastConnector.UpdatePositions(path);
            }
        }
    }
}
