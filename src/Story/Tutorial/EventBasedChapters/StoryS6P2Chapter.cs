/*
 * Waits for a CycleFinishedTrigger, accepts any value it passes, and then plays "story_s6_p2"
 * immediately. When the chapter finishes, it registers StoryS6P3Chapter. The trigger's state is
 * saved as a CycleFinishedTriggerState next to the chapter's own state.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P2Chapter : TriggerBasedChapter<bool>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        public StoryS6P2Chapter()
        {
            SetTrigger(new CycleFinishedTrigger());
        }

        /// <summary>
        /// The bool context is never inspected; every call returns true.
        /// </summary>
        protected override bool OnTrigger(bool context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("story_s6_p2").Immediately());

            // Clearing comes last, after base activation and the narration start.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // This chapter links to StoryS6P3Chapter, which also waits for a cycle to finish.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P3Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS6P2ChapterState(this);
        }

        [Serializable]
        public class StoryS6P2ChapterState : TriggerBasedChapterState
        {
            private StoryS6P2ChapterState()
            {
            }

            public StoryS6P2ChapterState(StoryS6P2Chapter item) : base(item)
            {
                // The cast assumes the trigger is still the CycleFinishedTrigger from the
                // constructor; a different type would throw InvalidCastException.
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The public constructor runs here, so a new CycleFinishedTrigger exists before
                // LoadBase is called.
                var chapter = new StoryS6P2Chapter();
                
                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
