/*
 * Plays a note about creating commuter trains after the player has declined a given number of
 * offered contracts. That count comes from the constructor and is passed to
 * OfferedContractDeclinedTrigger. OnTrigger accepts every firing, and activation cannot be
 * delayed. OnActivate plays the note and clears the trigger, and OnFinish then destroys it. The
 * saved state records the trigger's state, so a loaded chapter gets that state back through
 * LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class CommuterCreationNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        /// <summary>
        /// The chapter keeps no copy of the threshold; it is held only by the trigger object, whose
        /// saved state is written by the nested state class.
        /// </summary>
        public CommuterCreationNoteChapter(int numOfDeclinedContractsToTrigger)
        {
            SetTrigger(new OfferedContractDeclinedTrigger(numOfDeclinedContractsToTrigger));
        }

        // For deserialization
        private CommuterCreationNoteChapter() { }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("commuter_creation_note").Immediately());
            
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            // Destroy runs after base.OnFinish, in addition to the Clear already done in
            // OnActivate.
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState()
        {
            return new CommuterCreationNoteChapterState(this);
        }

        [System.Serializable]
        public class CommuterCreationNoteChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private CommuterCreationNoteChapterState() { }

            public CommuterCreationNoteChapterState(CommuterCreationNoteChapter item) : base(item)
            {
                trigger = new OfferedContractDeclinedTrigger.OfferedContractDeclinedTriggerState(
                    (OfferedContractDeclinedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new CommuterCreationNoteChapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
