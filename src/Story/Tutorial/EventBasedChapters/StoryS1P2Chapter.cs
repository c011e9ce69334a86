/*
 * Plays the story_s1_p2 narration when its timer trigger fires. On finish it registers
 * StoryS2P1Chapter with a Timer built from 20 and 5 minutes. The saved state holds the timer
 * trigger state, and Load starts from a chapter whose timer argument is null before LoadBase runs.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS1P2Chapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public override int LevelOfPriority => 0;

        /// <summary>
        /// A null timer is passed through to TimerTrigger. Load uses this path.
        /// </summary>
        public StoryS1P2Chapter(Timer timer = null)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("story_s1_p2").Immediately());
            // Cleared once the narration is queued.
            trigger.Clear();
        }
        
        public override void OnFinish()
        {
            base.OnFinish();

            // Registered from OnFinish, so the next story part starts its own timer only after
            // this narration ends.
            Ctx.Deps.StoryController.RegisterChapter(
                new StoryS2P1Chapter(new Timer(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5))));
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS1P2ChapterState(this);
        }
        
        [Serializable]
        public class StoryS1P2ChapterState : TriggerBasedChapterState
        {
            private StoryS1P2ChapterState(){}
            
            public StoryS1P2ChapterState(StoryS1P2Chapter item) : base(item)
            {
                // Saves the timer trigger state, so the countdown is kept across save and load.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new StoryS1P2Chapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
