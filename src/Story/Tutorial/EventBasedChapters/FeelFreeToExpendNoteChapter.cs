/*
 * A narrative chapter that activates unconditionally and plays the feel_free_to_expend narration.
 * Registering the chapter resets the hints controller's DoNotShowAgain flag. When that narration
 * stops, the hints are toggled. The NarrationStopped subscription is made on activation or
 * load-as-active and removed in OnDestroy.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class FeelFreeToExpendNoteChapter : NarrativeChapter
    {
        public override bool ShouldActivate => true;
        public override int LevelOfPriority => 0;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            // Hooked here rather than in OnActivate, so a chapter loaded while already active
            // still reacts when the narration ends.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Matches on the voiceover key, so only this chapter's narration toggles hints; other
            // narrations stopping are ignored.
            if (narration.Voiceover.Equals("feel_free_to_expend"))
                Ctx.Deps.GameControllers.HintsController.ToggleHints();
        }

        public override void OnRegister()
        {
            base.OnRegister();

            // Cleared at registration, before the narration plays.
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = false;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("feel_free_to_expend").Immediately());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            // Pairs with the subscription made in AfterActivationOrLoadAsActive, so the handler
            // does not outlive the chapter.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new FeelFreeToExpendNoteChapterState(this);
        }
        
        [Serializable]
        public class FeelFreeToExpendNoteChapterState : SavedNarrativeChapterState
        {
            private FeelFreeToExpendNoteChapterState(){}

            public FeelFreeToExpendNoteChapterState(FeelFreeToExpendNoteChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var result = new FeelFreeToExpendNoteChapter();
                
                LoadBase(result);

                return result;
            }
        }
    }
}
