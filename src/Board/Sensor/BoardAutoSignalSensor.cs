/*
 * Board view of a track sensor tied to an automatic signal. It keeps a typed reference to the
 * railroad sensor and reports a position raised by a fraction of a tile. On refresh it tints its
 * sprite with the current colour. When ConnectorVisible is set and the sensor's semaphore has a
 * board node, it also draws a dotted connector to that node.
 */
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Board.Sensor {
    public class BoardAutoSignalSensor : BoardTrackAccessory {
        public DottedLineRenderer SemaphoreConnector;
        public AutoSignalSensor AutoSignalSensor;
        public bool ConnectorVisible;
        
        public override void SetTrackAccessory(TrackAccessory trackAccessory) {
            // The cast throws if the accessory is not an AutoSignalSensor, and afterwards both
            // fields hold the same object.
            this.AutoSignalSensor = (AutoSignalSensor) trackAccessory;
            this.TrackAccessory = trackAccessory;
        }

        public override Vector3 GetPosition()
        {
            // Subtracting a negative y offset raises the position by three eighths of a tile; with
            // a tile size of 64 that is 24 units.
            return base.GetPosition() - new Vector3(0, -TilesMetrics.TileSize * 0.375f, 0);
        }

        public override Node GetNodeForVisualState() {
            return this.AutoSignalSensor;
        }

        public override void Refresh() {
            if (!ConnectorVisible && SemaphoreConnector != null) {
                SemaphoreConnector.UpdatePositions();
            }
            
            base.Refresh();
           
            if (AutoSignalSensor == null) {
                return;
            }
            // The sprite is tinted only once a sensor is assigned, and the colour comes from the
            // base class's CurrentColor.
            this.SpriteRenderer.color = CurrentColor;
            
            if (SemaphoreConnector == null) {
                return;
            }
            if (!ConnectorVisible || this.AutoSignalSensor.Semaphore == null ||
                this.AutoSignalSensor.Semaphore.GetBoardNode() == null) {
                SemaphoreConnector.UpdatePositions();
                return;
            }

            // The connector runs from the semaphore's board node to this sensor's raised position,
            // not to its transform.
            Vector3[] positions = {
                AutoSignalSensor.Semaphore.GetBoardNode().GetPosition(),
                this.GetPosition()
            };
            SemaphoreConnector.UpdatePositions(positions);
        }
    }
}
