/*
 * Plays the double_switch_built narration once its trigger fires, then clears the trigger. Saving
 * keeps only the base chapter state. On Load, the constructor installs a fresh
 * DoubleSwitchBuiltTrigger before LoadBase applies that state.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class DoubleSwitchBuiltChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public DoubleSwitchBuiltChapter()
        {
            SetTrigger(new DoubleSwitchBuiltTrigger());
        }

        /// <summary>
        /// Accepts every trigger context without inspecting it.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("double_switch_built").Immediately());
            // Cleared after the narration is queued, so the same trigger state does not reactivate
            // the chapter.
            trigger.Clear();
        }
        
        public override Chapter.SavedChapterState GetSavedState()
        {
            return new DoubleSwitchBuiltChapterState(this);
        }
        
        [Serializable]
        public class DoubleSwitchBuiltChapterState : TriggerBasedChapterState
        {
            private DoubleSwitchBuiltChapterState(){}
            
            public DoubleSwitchBuiltChapterState(DoubleSwitchBuiltChapter item) : base(item)
            {
            }

            /// <summary>
            /// The new chapter's constructor has already set its trigger by the time LoadBase runs.
            /// </summary>
            public override Chapter Load()
            {
                var result = new DoubleSwitchBuiltChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
