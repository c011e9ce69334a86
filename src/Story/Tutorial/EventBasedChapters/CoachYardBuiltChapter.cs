/*
 * Plays the coach yard narration as soon as a coach yard is built. OnTrigger accepts every firing,
 * activation cannot be delayed, and OnActivate starts the narration immediately and then clears
 * the trigger. The nested state stores only base chapter data. Load recreates the chapter with the
 * public constructor, which attaches a new CoachYardBuiltTrigger before LoadBase applies the saved
 * values.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class CoachYardBuiltChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public CoachYardBuiltChapter()
        {
            SetTrigger(new CoachYardBuiltTrigger());            
        }

        protected override bool OnTrigger(object context)
        {
            // No extra condition applies here; the trigger firing alone decides activation.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("coach_yard_built").Immediately());
            
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new CoachYardBuiltChapterState(this);
        }

        [Serializable]
        public class CoachYardBuiltChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private CoachYardBuiltChapterState() { }

            public CoachYardBuiltChapterState(CoachYardBuiltChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new CoachYardBuiltChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
