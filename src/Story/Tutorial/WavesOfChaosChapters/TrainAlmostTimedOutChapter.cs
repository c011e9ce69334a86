using System;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    /// <summary>
    /// One-off warning played when a train waiting to enter the board is one minute short of the
    /// level's enter timeout.
    /// </summary>
    public class TrainAlmostTimedOutChapter : TriggerBasedChapter<Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;

        /// <summary>
        /// Waiting is reported once per whole minute, so one minute short of the timeout is the
        /// last report before the wave fails.
        /// </summary>
        public static TimeSpan TimeoutRiskTime =>
            Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value - TimeSpan.FromMinutes(1);

        public static bool AnyTrainInTimeoutRisk() =>
            Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.Any(train =>
                Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince >= TimeoutRiskTime);

        public TrainAlmostTimedOutChapter()
        {
            SetTrigger(new TrainWaitingToSpawnTooLongTrigger(TimeoutRiskTime));
        }

        protected override bool OnTrigger(Train.Train train)
        {
            return !PlayerSettings.HasMutedRushNarrations();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("train_almost_timed_out_woc").Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState()
        {
            return new TrainAlmostTimedOutChapterState(this);
        }

        [Serializable]
        public class TrainAlmostTimedOutChapterState : TriggerBasedChapterState
        {
            // For deserialization
            private TrainAlmostTimedOutChapterState() { }

            /// <summary>
            /// The trigger is not saved, because its train context would not survive a load; the
            /// constructor builds a fresh one.
            /// </summary>
            public TrainAlmostTimedOutChapterState(TrainAlmostTimedOutChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new TrainAlmostTimedOutChapter();

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
