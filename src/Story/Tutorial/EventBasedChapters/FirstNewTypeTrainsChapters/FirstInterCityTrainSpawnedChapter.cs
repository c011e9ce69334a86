/*
 * Plays the intercity note when the FirstIntercityTrainTrigger set in the constructor reports a
 * train. OnTrigger admits any non-null train, and OnActivate starts the narration immediately and
 * clears the trigger. OnFinish destroys the trigger after the base finish logic. To load, the
 * nested state builds a new chapter, which installs a new trigger, and then calls LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers.FirstTypeTrainTriggers;
using MessagePack;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstInterCityTrainSpawnedChapter : TriggerBasedChapter<Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;
        public FirstInterCityTrainSpawnedChapter()
        {
            SetTrigger(new FirstIntercityTrainTrigger());
        }

        protected override bool OnTrigger(Train.Train context)
        {
            // Only a null context is refused; any real train passes.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("intercity_train_note").Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() =>
            new FirstInterCityTrainSpawnedChapterState(this);

        public override void OnFinish()
        {
            base.OnFinish();
            trigger.Destroy();
        }

        [System.Serializable]
        public class FirstInterCityTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstInterCityTrainSpawnedChapterState()
            { }

            public FirstInterCityTrainSpawnedChapterState(FirstInterCityTrainSpawnedChapter item) : base(item)
            { }

            public override Chapter Load()
            {
                FirstInterCityTrainSpawnedChapter item = new FirstInterCityTrainSpawnedChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
