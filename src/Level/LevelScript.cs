/*
 * Base class for per-level behaviour. Run binds the level, calls Start, and only then sets
 * Running. A restored save skips Start and only sets Running. Save returns an empty state by
 * default, and every other hook does nothing unless a subclass overrides it.
 */
namespace Game.Level {
    public abstract class LevelScript {
        protected virtual void Start() { }
        public virtual void OnFixedUpdate() { }
        protected string uuid => Level.LevelDefinition.Uuid;
        protected Level Level;
        public bool Running { get; private set; }

        public void Run(Level level) {
            Level = level;
            Start();
            Running = true;
        }

        public void RunAfterLoad() {
            Running = true;
        }

        public void StopLevel() {
            Running = false;
        }

        public virtual LevelState Save() {
            return new EmptyLevelState();
        }

        public virtual void Load(LevelState state) { }

        public virtual void OnLevelStart() { }

        public virtual void BeforeLevelCleared() { }
    }
}
