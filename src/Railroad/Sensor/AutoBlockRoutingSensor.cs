/*
 * Routing sensor variant that adds nothing to TwoSignalsSensor; its constructor passes both
 * arguments straight to the base.
 */
using Game.Board.Sensor;
using UnityEngine;

namespace Game.Railroad.Sensor
{
    public class AutoBlockRoutingSensor : TwoSignalsSensor
    {
        public AutoBlockRoutingSensor(Vector2 gridPoint, BoardTwoSignalSensor boardTwoSignalSensor)
            : base(gridPoint, boardTwoSignalSensor)
        {
        }
    }
}
