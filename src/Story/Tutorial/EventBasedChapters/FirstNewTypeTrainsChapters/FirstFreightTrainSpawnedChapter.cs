/*
 * Shows a one-time note when the FirstFreightTrainTrigger installed by the constructor fires with
 * a train as context. OnTrigger accepts any non-null train. OnActivate starts the note at once and
 * clears the trigger, and OnFinish destroys the trigger. The nested state rebuilds the chapter
 * through its public constructor, so a new trigger exists before LoadBase runs.
 */
using Game.Narrations;
using Game.Story.Triggers.FirstTypeTrainTriggers;
using MessagePack;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstFreightTrainSpawnedChapter : TriggerBasedChapter<Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;
        public FirstFreightTrainSpawnedChapter() {
            SetTrigger(new FirstFreightTrainTrigger());
        }

        protected override bool OnTrigger(Train.Train context)
        {
            // Returns false for a null train, such as the default context stored when an event is
            // reported without one.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("freight_train_note").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() => new FirstFreightTrainSpawnedChapterState(this);

        [System.Serializable]
        public class FirstFreightTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstFreightTrainSpawnedChapterState()
            { }

            public FirstFreightTrainSpawnedChapterState(FirstFreightTrainSpawnedChapter item) : base(item)
            { }

            public override Chapter Load()
            {
                FirstFreightTrainSpawnedChapter item = new FirstFreightTrainSpawnedChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
