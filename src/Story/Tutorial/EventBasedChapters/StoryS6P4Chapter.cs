/*
 * Activates through a timer trigger that it accepts unconditionally, then plays "story_s6_p4".
 * While the chapter is active, game time is paused, the speed constraint is locked to the pause
 * multiplier, and the overlay is faded in unless it already is. That setup sits in
 * AfterActivationOrLoadAsActive, so it is reapplied after a load as well as on first activation.
 * Finishing registers StoryS7P1Chapter with a new Timer.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P4Chapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        /// <summary>
        /// The Timer comes from StoryS6P3Chapter, which builds it from two seconds.
        /// </summary>
        public StoryS6P4Chapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        /// <summary>
        /// Only the saved state's Load uses this constructor. Unlike the public one, it sets no
        /// trigger.
        /// </summary>
        private StoryS6P4Chapter()
        {
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            
            Ctx.Deps.GameControllers.TimeController.PauseTime();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Game.Time.TimeController.PauseMultiplier;

            // IsFaded is checked first, so no second fade starts when the overlay is already
            // faded.
            if (!Ctx.Deps.OverlayController.IsFaded())
            {
                Ctx.Deps.OverlayController.FadeIn();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s6_p4").Immediately());

            // Time is paused again here, after the narration has started.
            Ctx.Deps.GameControllers.TimeController.PauseTime();
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P1Chapter(new Timer()));
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS6P4ChapterState(this);
        }

        [Serializable]
        public class StoryS6P4ChapterState : TriggerBasedChapterState
        {
            private StoryS6P4ChapterState()
            {
            }

            public StoryS6P4ChapterState(StoryS6P4Chapter item) : base(item)
            {
                // The cast assumes the trigger is the TimerTrigger set by the public constructor;
                // another type would throw InvalidCastException.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The private constructor is the only way to build this chapter without a Timer
                // argument.
                var chapter = new StoryS6P4Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
