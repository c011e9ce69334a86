/*
 * A vehicle kind with no control post, identified by the character constant C.
 */
using Game.Railroad;

namespace Game.Train
{
    public class CargoCar : Vehicle
    {
        public const char Char = 'C';

        public override bool HasControlPost => false;

        public override char GetChar()
        {
            return Char;
        }
    }
}
