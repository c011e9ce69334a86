using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Runs the full trains illustration. The illustration's timeline calls ContinueStory to start
    /// the narration and IllustrationEnded when it stops; the chapter then queues the rush hour
    /// trial.
    /// </summary>
    public class StoryS8P5Chapter : NarrativeChapter
    {
        private bool storyContinued;
        private bool illustrationEnded;

        public override int LevelOfPriority => 0;

        /// <summary>
        /// The illustration controller looks this chapter up when the illustration stops, so it
        /// stays registered until then, and also waits for a narration that was started.
        /// </summary>
        public override bool IsFinished() =>
            illustrationEnded && (!storyContinued || base.IsFinished());

        public override void OnActivate()
        {
            base.OnActivate();

            // Started only here: a load restores a running illustration through the illustration
            // controller's own saved state.
            Ctx.Deps.IllustrationController.StartFullTrainsIllustration();
        }

        public void ContinueStory()
        {
            storyContinued = true;
            RunNarration(new NarrationDefinition("story_s8_p5").Immediately());
        }

        public void IllustrationEnded()
        {
            illustrationEnded = true;
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new RushHourTrialChapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS8P5ChapterState(this);
        }

        [Serializable]
        public class StoryS8P5ChapterState : SavedNarrativeChapterState
        {
            private bool storyContinued;
            private bool illustrationEnded;

            private StoryS8P5ChapterState()
            {
            }

            public StoryS8P5ChapterState(StoryS8P5Chapter item) : base(item)
            {
                storyContinued = item.storyContinued;
                illustrationEnded = item.illustrationEnded;
            }

            public override Chapter Load()
            {
                var chapter = new StoryS8P5Chapter
                {
                    storyContinued = storyContinued,
                    illustrationEnded = illustrationEnded
                };

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
