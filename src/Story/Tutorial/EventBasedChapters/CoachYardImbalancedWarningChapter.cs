/*
 * Shows a reusable note about an imbalanced coach yard whenever its timer-driven warning trigger
 * fires. OnTrigger accepts every firing, and activation is never delayed. OnActivate plays the
 * note immediately and clears the trigger. Saving captures the warning trigger's own state
 * alongside the base state, and Load builds the chapter through the private, trigger-less
 * constructor before LoadBase restores it.
 */
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class CoachYardImbalancedWarningChapter : TriggerBasedChapter<object>
    {
        public override bool Reusable => true;
        protected override bool DelayedActivationAllowed => false;
        
        public CoachYardImbalancedWarningChapter(Timer timer)
        {
            SetTrigger(new CoachYardImbalancedWarningTrigger(timer));
        }

        // For deserialization
        private CoachYardImbalancedWarningChapter() { }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("cy_imbalanced_note").Immediately());
            
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new CoachYardImbalancedWarningChapterState(this);
        }

        [System.Serializable]
        public class CoachYardImbalancedWarningChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private CoachYardImbalancedWarningChapterState() { }

            public CoachYardImbalancedWarningChapterState(CoachYardImbalancedWarningChapter item) : base(item)
            {
                // The cast relies on trigger holding the CoachYardImbalancedWarningTrigger that
                // the public constructor sets.
                trigger = new CoachYardImbalancedWarningTrigger.CoachYardImbalancedWarningTriggerState((CoachYardImbalancedWarningTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new CoachYardImbalancedWarningChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
