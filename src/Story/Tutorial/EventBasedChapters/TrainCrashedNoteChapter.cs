using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// One-off note played after the first train crash. The trigger skips the chapter running at
    /// the time, and the higher priority lets this note take its place.
    /// </summary>
    public class TrainCrashedNoteChapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        public TrainCrashedNoteChapter()
        {
            SetTrigger(new TrainCrashedTrigger());
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("train_crashed_note").Immediately());
            trigger.Clear();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new TrainCrashedNoteChapterState(this);
        }

        [Serializable]
        public class TrainCrashedNoteChapterState : TriggerBasedChapterState
        {
            private TrainCrashedNoteChapterState(){}

            /// <summary>
            /// The crash trigger has no saved state; the constructor builds a fresh one on load.
            /// </summary>
            public TrainCrashedNoteChapterState(TrainCrashedNoteChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var result = new TrainCrashedNoteChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
