/*
 * Plays the one-off train note when the FirstOneOffNotFreightTrainTrigger set in the constructor
 * reports a train. OnTrigger accepts the event only when that train is non-null. OnActivate starts
 * the narration immediately and clears the trigger, and OnFinish destroys the trigger after the
 * base finish logic. The nested state restores the chapter by constructing it, which installs a
 * new trigger, and then calling LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers.FirstTypeTrainTriggers;
using MessagePack;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstOneOffNotFreightTrainSpawnedChapter : TriggerBasedChapter<Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;
        public FirstOneOffNotFreightTrainSpawnedChapter()
        {
            SetTrigger(new FirstOneOffNotFreightTrainTrigger());
        }

        protected override bool OnTrigger(Train.Train context)
        {
            // A null context, for example from an event reported without a train, returns false.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("one_off_train_note").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() =>
            new FirstOneOffNotFreightTrainSpawnedChapterState(this);

        [System.Serializable]
        public class FirstOneOffNotFreightTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstOneOffNotFreightTrainSpawnedChapterState()
            { }

            public FirstOneOffNotFreightTrainSpawnedChapterState(FirstOneOffNotFreightTrainSpawnedChapter item) : base(item)
            { }

            public override Chapter Load()
            {
                FirstOneOffNotFreightTrainSpawnedChapter item = new FirstOneOffNotFreightTrainSpawnedChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
