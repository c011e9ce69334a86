/*
 * A vehicle kind without a control post, identified by its own character constant P.
 */
using Game.Railroad;

namespace Game.Train
{
    public class PassengerCar : Vehicle
    {
        public const char Char = 'P';

        public override bool HasControlPost => false;

        public override char GetChar()
        {
            return Char;
        }
    }
}
