/*
 * Plays the train-enter-button narration once the trigger built from numOfTrainToActivate fires,
 * unless the OverviewEnter research item is already finished. The research item is looked up once
 * in the constructor. OnActivate checks it before playing the narration, and IsFinished also
 * checks it, so the chapter counts as finished as soon as that research completes. The saved state
 * keeps the train count so Load can rebuild through the same constructor, and it stores a typed
 * trigger state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Train;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class TrainEnterButtonUpdateChapter : TriggerBasedChapter<Train.Train>
    {
        private readonly int numOfTrainToActivate;
        private readonly ResearchController.ResearchItem researchItem;
        protected override bool DelayedActivationAllowed => false;

        public TrainEnterButtonUpdateChapter(int numOfTrainToActivate)
        {
            this.numOfTrainToActivate = numOfTrainToActivate;
            // Looked up at construction, including when loading, so the research controller must
            // be available before any constructor call.
            researchItem = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OverviewEnter);
            SetTrigger(new TrainEnterButtonUpdateTrigger(numOfTrainToActivate));
        }

        protected override bool OnTrigger(Train.Train context)
        {
            // Every event is accepted; the train context is not checked.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // With the research already finished, activation returns before the narration, and the
            // trigger is not cleared.
            if (researchItem.IsFinished())
            {
                return;
            }
            RunNarration(new NarrationDefinition("train_enter_button_update", false));
            trigger.Clear();
        }

        public override bool IsFinished()
        {
            // Either condition is enough. For example, an unfinished base chapter with finished
            // research reports true.
            return base.IsFinished() || researchItem.IsFinished();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() => new TrainEnterButtonUpdateChapterState(this);

        [System.Serializable]
        public class TrainEnterButtonUpdateChapterState : TriggerBasedChapterState
        {
            private int numOfTrainToActivate;

            private TrainEnterButtonUpdateChapterState()
            {}

            public TrainEnterButtonUpdateChapterState(TrainEnterButtonUpdateChapter item) : base(item)
            {
                numOfTrainToActivate = item.numOfTrainToActivate;
                // The cast throws InvalidCastException if the chapter holds a trigger of any other
                // type.
                trigger = new TrainEnterButtonUpdateTrigger.TrainEnterButtonUpdateTriggerState((TrainEnterButtonUpdateTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                TrainEnterButtonUpdateChapter item = new TrainEnterButtonUpdateChapter(numOfTrainToActivate);
                LoadBase(item);
                return item;
            }
        }
    }
}
