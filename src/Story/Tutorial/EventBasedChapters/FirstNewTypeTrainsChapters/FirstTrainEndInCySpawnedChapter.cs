/*
 * Shows a note when the FirstTrainEndInCyTrigger set in the constructor reports a train. OnTrigger
 * lets through any non-null train. OnActivate starts the narration immediately and then clears the
 * trigger, and OnFinish destroys the trigger after the base logic. Loading constructs a new
 * chapter, which installs a new trigger, before LoadBase is called.
 */
using Game.Narrations;
using Game.Story.Triggers.FirstTypeTrainTriggers;
using MessagePack;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstTrainEndInCySpawnedChapter : TriggerBasedChapter<Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;
        public FirstTrainEndInCySpawnedChapter()
        {
            SetTrigger(new FirstTrainEndInCyTrigger());
        }

        protected override bool OnTrigger(Train.Train context)
        {
            // Rejects only a null train.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("train_heading_coachyard_note").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() => new FirstTrainEndInCySpawnedChapterState(this);

        [System.Serializable]
        public class FirstTrainEndInCySpawnedChapterState : TriggerBasedChapterState
        {
            private FirstTrainEndInCySpawnedChapterState()
            { }

            public FirstTrainEndInCySpawnedChapterState(FirstTrainEndInCySpawnedChapter item) : base(item)
            { }

            public override Chapter Load()
            {
                FirstTrainEndInCySpawnedChapter item = new FirstTrainEndInCySpawnedChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
