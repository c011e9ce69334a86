/*
 * Starts the one-off freight note when the FirstOneOffFreightTrainTrigger passed to SetTrigger in
 * the constructor reports a train. A null train is rejected by OnTrigger, and OnActivate plays the
 * narration immediately and then clears the trigger. OnFinish calls the base logic before
 * destroying the trigger. Loading builds the chapter through the public constructor, so the
 * trigger is set before LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers.FirstTypeTrainTriggers;
using MessagePack;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstOneOffFreightTrainSpawnedChapter : TriggerBasedChapter<Train.Train> {

        public FirstOneOffFreightTrainSpawnedChapter()
        {
            SetTrigger(new FirstOneOffFreightTrainTrigger());
        }
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(Train.Train context)
        {
            // Any non-null train is accepted; a default or missing context is rejected.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("one_off_freight_train_note").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() => new FirstOneOffFreightTrainSpawnedChapterState(this);

        [System.Serializable]
        public class FirstOneOffFreightTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstOneOffFreightTrainSpawnedChapterState()
            { }

            public FirstOneOffFreightTrainSpawnedChapterState(FirstOneOffFreightTrainSpawnedChapter item) : base(item)
            { }

            public override Chapter Load()
            {
                FirstOneOffFreightTrainSpawnedChapter item = new FirstOneOffFreightTrainSpawnedChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
