using System;
using Game.Context;
using Game.Level;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    /// <summary>
    /// Registered for the last wave of the rush hour trial. When that wave is passed, it loads the
    /// campaign save the trial started from, flagged as passed, so the trial chapter there can
    /// finish.
    /// </summary>
    public class RushHourTrialPassedChapter : TriggerBasedChapter<Tuple<int, bool>>
    {
        private bool returnStarted;

        /// <summary>
        /// Delayed activation lets the wave-finished line play first.
        /// </summary>
        protected override bool DelayedActivationAllowed => true;

        public RushHourTrialPassedChapter()
        {
            SetTrigger(new WaveFinishedTrigger());
        }

        protected override bool OnTrigger(Tuple<int, bool> wave)
        {
            // Item2 is the failed flag; a failed wave ends the trial through the game-over screen.
            return wave != null && wave.Item2 == false;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            trigger.Clear();

            returnStarted = true;

            var saveFile = Ctx.Deps.StorageController.GetSaveFile(Ctx.Deps.LevelController.StartSettings.PreviousSave);
            var settings = new MapStartSettings.MapSettingsBuilder()
                .ContinuationFlag(Campaign.RushHourPassed)
                .Build();

            Ctx.Deps.GameController.LoadGame(saveFile, settings);
        }

        public override bool IsFinished()
        {
            return returnStarted;
        }

        public override SavedChapterState GetSavedState()
        {
            return new RushHourTrialPassedChapterState(this);
        }

        [Serializable]
        public class RushHourTrialPassedChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private RushHourTrialPassedChapterState() { }

            /// <summary>
            /// The wave trigger has no saved state; the constructor builds a fresh one on load.
            /// </summary>
            public RushHourTrialPassedChapterState(RushHourTrialPassedChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new RushHourTrialPassedChapter();

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
