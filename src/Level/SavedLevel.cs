/*
 * Captures a level script's saved state, then later gives it back to the script and marks the
 * script running without calling Start.
 */
namespace Game.Level {
    using System;

    [Serializable]
    public class SavedLevel {
        private readonly LevelState state;

        private SavedLevel() { }

        public SavedLevel(Level level) {
            state = level.LevelScript.Save();
        }

        public void Load(Level level) {
            level.LevelScript.Load(state);
            level.LevelScript.RunAfterLoad();
        }
    }
}
