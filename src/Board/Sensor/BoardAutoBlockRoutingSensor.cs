/*
 * Declares a board sensor type that adds nothing to BoardTwoSignalSensor and inherits all its
 * behaviour.
 */
namespace Game.Board.Sensor {
    public class BoardAutoBlockRoutingSensor : BoardTwoSignalSensor {
    }
}
