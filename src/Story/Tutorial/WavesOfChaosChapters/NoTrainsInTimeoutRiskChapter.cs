using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    /// <summary>
    /// One-off relief line played once the almost-timed-out warning has played and no waiting
    /// train is close to the enter timeout any more.
    /// </summary>
    public class NoTrainsInTimeoutRiskChapter : NarrativeChapter
    {
        /// <summary>
        /// The warning chapter is not reusable, so it is gone from the story once it has played.
        /// </summary>
        public override bool ShouldActivate =>
            Ctx.Deps.StoryController.GetChapter<TrainAlmostTimedOutChapter>() == null &&
            !TrainAlmostTimedOutChapter.AnyTrainInTimeoutRisk() &&
            !PlayerSettings.HasMutedRushNarrations();

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("no_trains_in_timeout_risk_woc").Immediately());
        }

        public override SavedChapterState GetSavedState()
        {
            return new NoTrainsInTimeoutRiskChapterState(this);
        }

        [System.Serializable]
        public class NoTrainsInTimeoutRiskChapterState : SavedNarrativeChapterState
        {
            // For deserialization
            private NoTrainsInTimeoutRiskChapterState() { }

            public NoTrainsInTimeoutRiskChapterState(NoTrainsInTimeoutRiskChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new NoTrainsInTimeoutRiskChapter();

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
