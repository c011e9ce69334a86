/*
 * A chapter that is always ready to activate and finishes when the narration it last started has
 * ended, or when the base chapter reports it finished. It keeps a handle to that narration for two
 * uses: skipping can stop it if it is still the one playing, and a save can store a reference to
 * it and restore it on load.
 */
#nullable enable
using Game.Context;
using Game.Narrations;

namespace Game.Story
{
    public abstract class NarrativeChapter : Chapter
    {
        private Narration? lastNarration;

        public override bool ShouldActivate => true;

        public override bool IsFinished() => lastNarration is not null && lastNarration.Finished || base.IsFinished();

        protected void RunNarration(NarrationDefinition definition)
        {
            lastNarration = Ctx.Deps.NarrationController.Play(definition);
        }

        public override void OnSkip()
        {
            base.OnSkip();

            // Only the narration this chapter started is stopped, not one begun elsewhere.
            if (Ctx.Deps.NarrationController.IsPlaying(lastNarration)) Ctx.Deps.NarrationController.StopPlaying();
        }

        [System.Serializable]
        public abstract class SavedNarrativeChapterState : SavedChapterState
        {
            protected readonly Narration.SavedNarrationReference? lastNarrationReference;

            protected SavedNarrativeChapterState()
            {
            }

            protected SavedNarrativeChapterState(NarrativeChapter item) : base(item)
            {
                if (item.lastNarration is not null)
                {
                    lastNarrationReference = new Narration.SavedNarrationReference(item.lastNarration);
                }
            }

            protected void LoadBase(NarrativeChapter item)
            {
                base.LoadBase(item);

                if (lastNarrationReference is not null)
                {
                    item.lastNarration = lastNarrationReference.Load();
                }
            }
        }
    }
}
