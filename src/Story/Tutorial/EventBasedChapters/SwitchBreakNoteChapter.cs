/*
 * Plays a one-off "switch_break_note" narration when its SwitchBreakNoteTrigger fires. The public
 * constructor builds that trigger from a click count. OnTrigger accepts every context, so the
 * trigger alone decides when the chapter activates, and activation clears the trigger right after
 * the narration starts. Saving stores the trigger's own state alongside the chapter state. Load
 * rebuilds the chapter without a trigger and leaves LoadBase to restore it.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// One-off note played when the player keeps clicking the same allocated switch.
    /// </summary>
    public class SwitchBreakNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public SwitchBreakNoteChapter(int numOfClicksToTrigger)
        {
            // The click count is passed straight to the trigger, and the chapter itself never
            // reads it.
            SetTrigger(new SwitchBreakNoteTrigger(numOfClicksToTrigger));
        }

        /// <summary>
        /// Used only by Load; the trigger comes back from the saved state through LoadBase.
        /// </summary>
        private SwitchBreakNoteChapter()
        {
        }

        /// <summary>
        /// This returns true for every context, null included, without inspecting it.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("switch_break_note").Immediately());
            // This runs after RunNarration has been called, so the trigger is cleared only once
            // the note has been started.
            trigger.Clear();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new SwitchBreakNoteChapterState(this);
        }

        [Serializable]
        public class SwitchBreakNoteChapterState : TriggerBasedChapterState
        {
            private SwitchBreakNoteChapterState(){}

            public SwitchBreakNoteChapterState(SwitchBreakNoteChapter item) : base(item)
            {
                // The cast assumes the chapter still holds the SwitchBreakNoteTrigger set by the
                // constructor or restored by LoadBase. Any other trigger type throws an
                // InvalidCastException here.
                trigger = new SwitchBreakNoteTrigger.SwitchBreakNoteTriggerState((SwitchBreakNoteTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new SwitchBreakNoteChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
