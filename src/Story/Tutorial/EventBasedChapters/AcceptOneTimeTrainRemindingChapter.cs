/*
 * Plays a reminder narration about accepting a one-off train whenever its timer trigger fires. The
 * reminder only plays while the story holds the UnlockBasicTracksUpgradeChapter, no unfinished
 * OneOff contract is active and the secondary research points are zero. The chapter is reusable
 * and cannot be delayed, so each firing either activates it at once or is dropped. The nested
 * state class saves the timer trigger's state, and Load rebuilds the chapter through the private
 * constructor before LoadBase.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Narrations;
using Game.Story.Triggers;
using static Game.Contract.ContractStatus;
using static Game.Contract.ContractType;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class AcceptOneTimeTrainRemindingChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;
        public override bool Reusable => true;

        public AcceptOneTimeTrainRemindingChapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        // For deserialization
        private AcceptOneTimeTrainRemindingChapter() { }

        protected override bool OnTrigger(object context)
        {
            // If the story has no such chapter, CanNotBeActivated is set; nothing in this class
            // clears it, so the last return also yields false on every later firing.
            if (Ctx.Deps.StoryController.GetChapter<UnlockBasicTracksUpgradeChapter>() == null)
            {
                CanNotBeActivated = true;
                return false;
            }

            //Can't start new contract if there is another OneOff contract OR there is enough research points to upgrade (will be showed after contract is fulfilled)
            if (Ctx.Deps.GameControllers.ContractController.ActiveContracts.Any(contract => 
                 contract.ContractType == OneOff && contract.Status != FULFILLED) ||
                 Ctx.Deps.GameControllers.Wallet.ResearchPointsSecondary > 0)
            {
                // Example: one active OneOff contract with a status other than FULFILLED, or a
                // ResearchPointsSecondary of 1, skips this firing without marking the chapter as
                // unable to activate.
                return false;
            }
            
            return !CanNotBeActivated;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("accept_one_time_train_reminder").Immediately());
            
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new AcceptOneTimeTrainRemindingChapterState(this);
        }

        [System.Serializable]
        public class AcceptOneTimeTrainRemindingChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private AcceptOneTimeTrainRemindingChapterState() { }

            public AcceptOneTimeTrainRemindingChapterState(AcceptOneTimeTrainRemindingChapter item) : base(item)
            {
                // Stores the timer trigger's own state next to the base chapter state; the cast
                // relies on trigger holding the TimerTrigger set by the public constructor.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new AcceptOneTimeTrainRemindingChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
