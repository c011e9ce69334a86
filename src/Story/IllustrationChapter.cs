/*
 * A story chapter that is always ready to activate and counts as finished once any illustration
 * ends after it was activated. It listens for the illustration-ended event only between activation
 * and finish. The illustration id is ignored here, and subclasses may override the handler.
 */
#nullable enable
using Game.Context;

namespace Game.Story
{
    public abstract class IllustrationChapter : Chapter
    {
        private bool illustrationFinished;

        public override bool ShouldActivate => true;

        public override bool IsFinished() => illustrationFinished;

        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
        }

        protected virtual void IllustrationEnded(string id)
        {
            illustrationFinished = true;
        }

        [System.Serializable]
        public abstract class IllustrationChapterSaveState : SavedChapterState
        {
            protected IllustrationChapterSaveState()
            {
            }

            public IllustrationChapterSaveState(Chapter item) : base(item)
            {
            }
        }
    }
}
