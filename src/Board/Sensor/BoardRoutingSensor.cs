/*
 * Declares a board sensor type that adds nothing to BoardAutoSignalSensor and inherits all its
 * behaviour.
 */
namespace Game.Board.Sensor {
    public class BoardRoutingSensor : BoardAutoSignalSensor {
    }
}
