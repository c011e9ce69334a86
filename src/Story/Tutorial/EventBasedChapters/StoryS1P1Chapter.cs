/*
 * Plays the story_s1_p1 narration on the first cycle finish reported by a CycleFinishedTrigger.
 * Finishing destroys that trigger and registers SwitchBuiltChapter as the next chapter. The saved
 * state keeps the cycle trigger state, so a load before the trigger fires still waits for the next
 * cycle.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS1P1Chapter : TriggerBasedChapter<bool>
    {
        public override int LevelOfPriority => 0;

        public StoryS1P1Chapter()
        {
            SetTrigger(new CycleFinishedTrigger());
        }

        protected override bool DelayedActivationAllowed => false;

        /// <summary>
        /// The good/bad cycle flag is ignored, so either kind of cycle starts this chapter.
        /// </summary>
        protected override bool OnTrigger(bool context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("story_s1_p1").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            // The trigger is destroyed, not just cleared, because this chapter does not run again.
            trigger.Destroy();

            // Chains to the next tutorial chapter only after this one finishes.
            Ctx.Deps.StoryController.RegisterChapter(
                new SwitchBuiltChapter());
        }
        
        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS1P1ChapterState(this);
        }
        
        [Serializable]
        public class StoryS1P1ChapterState : TriggerBasedChapterState
        {
            private StoryS1P1ChapterState(){}

            public StoryS1P1ChapterState(StoryS1P1Chapter item) : base(item)
            {
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new StoryS1P1Chapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
