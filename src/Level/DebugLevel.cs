/*
 * Defines a debug level with a fixed definition whose script activates everything on the game
 * board when it starts.
 */
using static Game.Context.Ctx;

namespace Game.Level
{
    public class DebugLevel : Level
    {
        public DebugLevel()
        {
            LevelDefinition = new LevelDefinition("debug", "debug", null,
                0, true, true, true, true, true, false);
            LevelScript = new DebugLevelScript();
        }

        private class DebugLevelScript : LevelScript
        {
            protected override void Start()
            {
                Deps.GameBoard.ActivateAll();
            }
        }
    }
}
