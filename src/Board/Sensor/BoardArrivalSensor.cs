/*
 * Moves an arrival sensor's marker 52 units below its initial point, and on each refresh runs a
 * dotted connector from its station's sign to the marker.
 */
using UnityEngine;

namespace Game.Board.Sensor {
    public class BoardArrivalSensor : BoardAutoSignalSensor {
        public DottedLineRenderer StationConnector;

        public override void InitPoint(Vector2 point) {
            base.InitPoint(point);
            this.transform.position += new Vector3(0, -52f, 0);
        }

        public override void Refresh() {
            base.Refresh();

            var arrivalSensor = this.AutoSignalSensor as Railroad.Sensor.ArrivalSensor;
            // If the connector is hidden, the sensor is not an arrival sensor, or it has no
            // station or sign, the connector is updated with no positions.
            if (!ConnectorVisible || arrivalSensor == null || arrivalSensor.Station == null ||
                arrivalSensor.Station.StationSign == null) {
                StationConnector.UpdatePositions();
                return;
            }

            Vector3[] positions = {
                arrivalSensor.Station.StationSign.GetPosition(),
                this.GetPosition()
            };
            StationConnector.UpdatePositions(positions);
        }
        
    }
}
