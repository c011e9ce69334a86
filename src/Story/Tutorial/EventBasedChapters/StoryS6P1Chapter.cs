/*
 * Waits for a CycleFinishedTrigger, accepts whatever it delivers, and then plays "story_s6_p1"
 * immediately. On finish it registers StoryS6P2Chapter. The trigger is created in the public
 * constructor and saved as a CycleFinishedTriggerState next to the chapter state.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P1Chapter : TriggerBasedChapter<bool>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        public StoryS6P1Chapter()
        {
            SetTrigger(new CycleFinishedTrigger());
        }

        /// <summary>
        /// The bool passed in by the trigger is ignored and the result is always true, so no
        /// trigger event is filtered out.
        /// </summary>
        protected override bool OnTrigger(bool context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("story_s6_p1").Immediately());

            // The trigger is cleared only after base activation and the narration start have both
            // run.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P2Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS6P1ChapterState(this);
        }

        [Serializable]
        public class StoryS6P1ChapterState : TriggerBasedChapterState
        {
            private StoryS6P1ChapterState()
            {
            }

            public StoryS6P1ChapterState(StoryS6P1Chapter item) : base(item)
            {
                // The trigger field is cast back to CycleFinishedTrigger, the type the constructor
                // set; any other trigger type here would throw InvalidCastException.
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // Load goes through the public constructor, so the new chapter already has a fresh
                // CycleFinishedTrigger before LoadBase applies the saved data.
                var chapter = new StoryS6P1Chapter();
                
                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
