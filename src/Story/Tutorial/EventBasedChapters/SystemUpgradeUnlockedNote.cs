/*
 * Plays a one-off "system_upgrade_unlocked_note" narration when its SystemUpgradeUnlockedTrigger
 * fires. The public constructor builds that trigger from the given Timer. OnTrigger adds no
 * condition of its own, so the trigger alone decides when the chapter activates. Activation starts
 * the narration and then clears the trigger. Saving stores the trigger's state inside the chapter
 * state, and Load recreates the chapter without a trigger so that LoadBase can restore it.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// One-off note played when the first system upgrade research completes.
    /// </summary>
    public class SystemUpgradeUnlockedNote : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public SystemUpgradeUnlockedNote(Timer timer)
        {
            // The Timer is used only to construct the trigger, and the chapter keeps no reference
            // to it.
            SetTrigger(new SystemUpgradeUnlockedTrigger(timer));
        }

        /// <summary>
        /// Used only by Load; the trigger comes back from the saved state through LoadBase.
        /// </summary>
        private SystemUpgradeUnlockedNote()
        {
        }

        /// <summary>
        /// This returns true for any context, including null, and never looks at the value.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("system_upgrade_unlocked_note").Immediately());
            // The trigger is cleared only after RunNarration has been called for the note, so the
            // narration is always started first.
            trigger.Clear();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new SystemUpgradeUnlockedNoteState(this);
        }

        [Serializable]
        public class SystemUpgradeUnlockedNoteState : TriggerBasedChapterState
        {
            private SystemUpgradeUnlockedNoteState(){}

            public SystemUpgradeUnlockedNoteState(SystemUpgradeUnlockedNote item) : base(item)
            {
                // The cast requires the chapter's trigger to still be the
                // SystemUpgradeUnlockedTrigger set by the constructor or restored by LoadBase. Any
                // other type throws an InvalidCastException when saving.
                trigger = new SystemUpgradeUnlockedTrigger.SystemUpgradeUnlockedTriggerState(
                    (SystemUpgradeUnlockedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new SystemUpgradeUnlockedNote();
                LoadBase(result);
                return result;
            }
        }
    }
}
