/*
 * Plays the "story_s7_p8" narration as soon as the chapter is active. On finish, it creates a
 * StoryS7P9Chapter and registers it with the story controller, extending the same chain.
 * Persistence uses the nested state class, which holds only what the base narrative state holds.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Plays its story narration as soon as it is current, then queues S7P9.
    /// </summary>
    public class StoryS7P8Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s7_p8").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // Ordering matters here: base.OnFinish runs first, and only then is StoryS7P9Chapter
            // handed to the story controller.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P9Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P8ChapterState(this);
        }

        [Serializable]
        public class StoryS7P8ChapterState : SavedNarrativeChapterState
        {
            private StoryS7P8ChapterState()
            {
            }

            public StoryS7P8ChapterState(StoryS7P8Chapter item) : base(item)
            {
            }

            /// <summary>
            /// The rebuilt chapter is always a new StoryS7P8Chapter. LoadBase supplies every piece
            /// of saved data, since this state class adds none.
            /// </summary>
            public override Chapter Load()
            {
                var chapter = new StoryS7P8Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
