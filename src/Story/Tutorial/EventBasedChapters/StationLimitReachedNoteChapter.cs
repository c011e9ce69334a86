/*
 * A reusable chapter that plays the station_limit_reached_note narration whenever the
 * StationLimitReachedTrigger fires, then clears the trigger so the next time the limit is reached
 * can fire it again. Saving keeps only the base state. Load relies on the constructor to install a
 * fresh trigger.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StationLimitReachedNoteChapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;
        
        public override bool Reusable => true;

        public StationLimitReachedNoteChapter()
        {
            SetTrigger(new StationLimitReachedTrigger());
        }

        protected override bool OnTrigger(object context)
        {
            // No condition is checked, so every report of the limit leads to activation.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("station_limit_reached_note").Immediately());
            // Because the chapter is reusable, clearing the trigger here is what lets a later
            // report activate it again.
            trigger.Clear();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StationLimitReachedNoteChapterState(this);
        }
        
        [Serializable]
        public class StationLimitReachedNoteChapterState : TriggerBasedChapterState
        {
            private StationLimitReachedNoteChapterState(){}

            public StationLimitReachedNoteChapterState(StationLimitReachedNoteChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // The constructor sets a new StationLimitReachedTrigger before LoadBase applies
                // the saved base state.
                var result = new StationLimitReachedNoteChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
