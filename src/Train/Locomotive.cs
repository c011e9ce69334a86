/*
 * A vehicle kind that has a control post, identified by the character constant L.
 */
using Game.Railroad;

namespace Game.Train
{
    public class Locomotive : Vehicle
    {
        public const char Char = 'L';

        public override bool HasControlPost => true;

        public override char GetChar()
        {
            return Char;
        }
    }
}
