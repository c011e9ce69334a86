/*
 * Plays the unlock-sensors note once the AutoSignalClickedTrigger fires, with the click count and
 * timer given to the public constructor. OnTrigger accepts every event, and OnActivate starts the
 * narration immediately and clears the trigger. The click count is not kept by this chapter: the
 * saved state holds only a typed trigger state, and Load starts from the private constructor,
 * which sets no trigger.
 */
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UnlockSensorsNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public UnlockSensorsNoteChapter(int numOfClicksToTrigger, Timer timer) : this()
        {
            SetTrigger(new AutoSignalClickedTrigger(numOfClicksToTrigger, timer));
        }
        
        private UnlockSensorsNoteChapter(){}

        protected override bool OnTrigger(object context)
        {
            // The trigger's own conditions decide; no further check is made here.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("unlock_sensors_note").Immediately());
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() => new UnlockSensorsNoteChapterState(this);

        [System.Serializable]
        public class UnlockSensorsNoteChapterState : TriggerBasedChapterState
        {
            private UnlockSensorsNoteChapterState()
            {}

            public UnlockSensorsNoteChapterState(UnlockSensorsNoteChapter item) : base(item)
            {
                // The cast throws InvalidCastException if the chapter holds any other trigger
                // type.
                trigger = new AutoSignalClickedTrigger.AutoSignalClickedTriggerState((AutoSignalClickedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                UnlockSensorsNoteChapter item = new UnlockSensorsNoteChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
