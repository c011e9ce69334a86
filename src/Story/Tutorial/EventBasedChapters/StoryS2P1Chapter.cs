/*
 * Plays the story_s2_p1 narration when its timer trigger fires. On finish it registers
 * RedPointsChapter with a Timer built from 15 and 2 minutes, which leads into the red points
 * offer. The saved state carries the timer trigger state, and Load builds the chapter with a null
 * timer before LoadBase.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS2P1Chapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public override int LevelOfPriority => 0;

        protected override bool OnTrigger(object context)
        {
            // Accepts every timer fire without any condition.
            return true;
        }

        public StoryS2P1Chapter(Timer timer = null)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s2_p1").Immediately());

            // Clears the trigger after queuing the narration, so one fire produces one narration.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // The red points chapter is registered only when this chapter finishes, so its timer
            // starts afterwards.
            Ctx.Deps.StoryController.RegisterChapter(
                new RedPointsChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(2))));
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS2P1ChapterState(this);
        }
        
        [Serializable]
        public class StoryS2P1ChapterState : TriggerBasedChapterState
        {
            private StoryS2P1ChapterState(){}

            public StoryS2P1ChapterState(StoryS2P1Chapter item) : base(item)
            {
                // The timer trigger's state is stored, so its progress carries over a load.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new StoryS2P1Chapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
