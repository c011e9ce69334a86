/*
 * Arrival sensor variant that adds nothing to ArrivalSensor; its constructor passes both arguments
 * to the base.
 */
using Game.Board.Sensor;
using UnityEngine;

namespace Game.Railroad.Sensor
{
    public class AutoBlockArrivalSensor : ArrivalSensor
    {

        public AutoBlockArrivalSensor(Vector2 gridPoint, BoardArrivalSensor boardAutoBlockArrivalSensor)
            : base(gridPoint, boardAutoBlockArrivalSensor)
        {
        }
    }
}
