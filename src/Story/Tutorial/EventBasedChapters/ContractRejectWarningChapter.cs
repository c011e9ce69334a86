/*
 * Warns about rejecting a contract whenever its timer-driven trigger fires, choosing between two
 * narrations by the trigger's boolean context. The chapter is reusable, accepts every firing and
 * cannot be delayed. OnActivate reads the context before clearing the trigger. The nested state
 * saves the trigger's own state, and Load rebuilds the chapter via the private constructor before
 * LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class ContractRejectWarningChapter : TriggerBasedChapter<bool>
    {
        public override bool Reusable => true;
        
        public ContractRejectWarningChapter(Timer timer)
        {
            SetTrigger(new ContractRejectWarningTrigger(timer));
        }

        // For deserialization
        private ContractRejectWarningChapter() { }

        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(bool context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Context is read here, before trigger.Clear runs. True selects the coach yard
            // variant; false selects the ongoing-contract variant.
            RunNarration(trigger.Context ? 
                new NarrationDefinition("contract_reject_warning_cy").Immediately() : 
                new NarrationDefinition("ongoing_contract_reject_warning").Immediately());
            
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new ContractRejectWarningChapterState(this);
        }

        [System.Serializable]
        public class ContractRejectWarningChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private ContractRejectWarningChapterState() { }

            public ContractRejectWarningChapterState(ContractRejectWarningChapter item) : base(item)
            {
                trigger = new ContractRejectWarningTrigger.ContractRejectWarningTriggerState((ContractRejectWarningTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new ContractRejectWarningChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
