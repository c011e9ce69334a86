/*
 * Places a departure sensor three eighths of a tile to the right of its initial point; otherwise
 * it behaves exactly like BoardTwoSignalSensor.
 */
using UnityEngine;

namespace Game.Board.Sensor {
    public class BoardDepartureSensor : BoardTwoSignalSensor {
        public override void InitPoint(Vector2 point) {
            base.InitPoint(point);
            transform.position += new Vector3(TilesMetrics.TileSize * 0.375f, 0, 0);
        }
    }
}
