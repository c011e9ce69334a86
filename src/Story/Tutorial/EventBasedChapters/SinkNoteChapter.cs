/*
 * Plays the sink_note narration once the SinkNoteTrigger fires and then clears the trigger. Saving
 * keeps only the base chapter state. Load builds a new chapter with a fresh trigger from the
 * constructor and hands it to LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class SinkNoteChapter : TriggerBasedChapter<object>
    {
        public SinkNoteChapter()
        {
            SetTrigger(new SinkNoteTrigger());
        }
        
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context)
        {
            // Accepts every trigger without inspecting the context.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("sink_note").Immediately());
            // Clearing right after queuing the narration keeps the same trigger state from
            // activating the chapter again.
            trigger.Clear();
        }
        
        public override Chapter.SavedChapterState GetSavedState()
        {
            return new SinkNoteChapterState(this);
        }
        
        [Serializable]
        public class SinkNoteChapterState : TriggerBasedChapterState
        {
            private SinkNoteChapterState(){}

            public SinkNoteChapterState(SinkNoteChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var result = new SinkNoteChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
