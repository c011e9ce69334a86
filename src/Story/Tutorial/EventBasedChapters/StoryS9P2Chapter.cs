using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Plays its story narration after the rush hour trial, then queues the closing chapters: the
    /// rush hour offer, the return from it and the end.
    /// </summary>
    public class StoryS9P2Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s9_p2").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // The timers match the fallbacks the two chapters use when loaded without one. The
            // offer chapter hands its choice to the return chapter, so both are registered
            // together.
            Ctx.Deps.StoryController.RegisterChapter(new TryWocModeChapter(new Timer(TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new AfterTryWocModeChapter(new Timer(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new EndChapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS9P2ChapterState(this);
        }

        [Serializable]
        public class StoryS9P2ChapterState : SavedNarrativeChapterState
        {
            private StoryS9P2ChapterState()
            {
            }

            public StoryS9P2ChapterState(StoryS9P2Chapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new StoryS9P2Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
