/*
 * Plays one of three contract-accepted hints each time its timer-driven trigger fires, for at most
 * three activations. The hint is picked at random through MultipleChapterNarrations.
 * numOfTimesPlayed counts activations, and Reusable turns false once the count reaches
 * NumOfReuseTimes. Both constructors register the same three narration keys, because the public
 * one chains to the private one. The saved state then carries the narration state, the play count
 * and the trigger's state back into a loaded chapter.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class ContractAcceptedHintChapter : TriggerBasedChapter<object>
    {
        private const int NumOfReuseTimes = 3;

        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();
        private int numOfTimesPlayed;

        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// Example: after the third OnActivate, numOfTimesPlayed is 3, and 3 &lt; 3 is false, so
        /// the chapter is no longer reusable.
        /// </summary>
        public override bool Reusable => numOfTimesPlayed < NumOfReuseTimes;

        public ContractAcceptedHintChapter(Timer timer) : this()
        {
            SetTrigger(new ContractAcceptedHintTrigger(timer));
        }

        // For deserialization
        private ContractAcceptedHintChapter()
        {
            narrations
                .WithNarration("contract_accepted_hint1")
                .WithNarration("contract_accepted_hint2")
                .WithNarration("contract_accepted_hint3");
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // The count rises before the narration runs, so Reusable already reflects this play.
            numOfTimesPlayed++;

            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());

            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new ContractAcceptedHintChapterState(this);
        }

        [Serializable]
        public class ContractAcceptedHintChapterState : TriggerBasedChapterState
        {
            private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
            private readonly int numOfTimesPlayed;

            // For deserialization
            private ContractAcceptedHintChapterState() { }

            public ContractAcceptedHintChapterState(ContractAcceptedHintChapter item) : base(item)
            {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                numOfTimesPlayed = item.numOfTimesPlayed;
                trigger = new ContractAcceptedHintTrigger.ContractAcceptedHintTriggerState(
                    (ContractAcceptedHintTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new ContractAcceptedHintChapter
                {
                    numOfTimesPlayed = numOfTimesPlayed
                };
                
                // A null saved narration state leaves in place the fresh rotation built by the
                // private constructor.
                narrations?.Load(chapter.narrations);

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
