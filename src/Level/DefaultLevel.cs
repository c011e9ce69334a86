
/*
 * Wraps a given level definition in a level whose script adds nothing beyond the base LevelScript.
 */
namespace Game.Level
{
    public class DefaultLevel : Level
    {
        public DefaultLevel(LevelDefinition levelDefinition)
        {
            LevelDefinition = levelDefinition;
            LevelScript = new DefaultLevelScript();
        }

        private class DefaultLevelScript : LevelScript
        {
        }
    }
}
