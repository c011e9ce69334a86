using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    /// <summary>
    /// One-off relief line played once the out-of-platforms warning has played and no station is
    /// out of platforms any more.
    /// </summary>
    public class PlatformsRiskFinishedChapter : NarrativeChapter
    {
        /// <summary>
        /// The warning chapter is not reusable, so it is gone from the story once it has played.
        /// </summary>
        public override bool ShouldActivate =>
            Ctx.Deps.StoryController.GetChapter<RunOutOfPlatformsRiskChapter>() == null &&
            !RunOutOfPlatformsRiskChapter.AnyStationOutOfPlatforms() &&
            !PlayerSettings.HasMutedRushNarrations();

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("platforms_risk_finished_woc").Immediately());
        }

        public override SavedChapterState GetSavedState()
        {
            return new PlatformsRiskFinishedChapterState(this);
        }

        [System.Serializable]
        public class PlatformsRiskFinishedChapterState : SavedNarrativeChapterState
        {
            // For deserialization
            private PlatformsRiskFinishedChapterState() { }

            public PlatformsRiskFinishedChapterState(PlatformsRiskFinishedChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new PlatformsRiskFinishedChapter();

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
