/*
 * Plays the urban train note when the FirstUrbanTrainTrigger installed by the constructor reports
 * a train. A null context is refused by OnTrigger. OnActivate starts the narration immediately and
 * clears the trigger, and OnFinish destroys it after the base logic. The nested state rebuilds
 * through the public constructor, so the new trigger exists before LoadBase runs.
 */
using Game.Narrations;
using Game.Story.Triggers.FirstTypeTrainTriggers;
using MessagePack;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstUrbanTrainSpawnedChapter : TriggerBasedChapter<Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;
        public FirstUrbanTrainSpawnedChapter()
        {
            SetTrigger(new FirstUrbanTrainTrigger());
        }

        protected override bool OnTrigger(Train.Train context)
        {
            // False only when no train came with the event.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("urban_train_note").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() => new FirstUrbanTrainSpawnedChapterState(this);

        [System.Serializable]
        public class FirstUrbanTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstUrbanTrainSpawnedChapterState()
            { }

            public FirstUrbanTrainSpawnedChapterState(FirstUrbanTrainSpawnedChapter item) : base(item)
            { }

            public override Chapter Load()
            {
                FirstUrbanTrainSpawnedChapter item = new FirstUrbanTrainSpawnedChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
