/*
 * Plays the autoblocks introduction narration once an autoblock is bought, provided the story
 * holds either the UnlockAutoblocksChapter or the UnlockNewStationChapter. Activation cannot be
 * delayed, and the trigger is cleared after the narration starts. The saved state keeps only base
 * chapter data, and Load rebuilds the chapter through the public constructor, which also attaches
 * a fresh AutoblockBoughtTrigger.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class AutoblocksIntroductionChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public AutoblocksIntroductionChapter()
        {
            SetTrigger(new AutoblockBoughtTrigger());
        }

        protected override bool OnTrigger(object context)
        {
            // Both lookups must return null to block the chapter. Once CanNotBeActivated is set,
            // this class never clears it, so later purchases also return false.
            if (Ctx.Deps.StoryController.GetChapter<UnlockAutoblocksChapter>() == null  && Ctx.Deps.StoryController.GetChapter<UnlockNewStationChapter>() == null)
            {
                CanNotBeActivated = true;
            }

            return !CanNotBeActivated;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("autoblocks_intro").Immediately());
            
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new AutoblocksIntroductionChapterState(this);
        }

        [Serializable]
        public class AutoblocksIntroductionChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private AutoblocksIntroductionChapterState() { }

            public AutoblocksIntroductionChapterState(AutoblocksIntroductionChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new AutoblocksIntroductionChapter();
                
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
