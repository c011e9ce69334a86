/*
 * Plays the "story_s7_p5" narration on activation. On finish, it registers a new StoryS7P6Chapter
 * with the story controller, continuing the chapter chain. GetSavedState and the nested state's
 * Load form a round trip that recreates this exact chapter type.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Plays its story narration as soon as it is current, then queues S7P6.
    /// </summary>
    public class StoryS7P5Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s7_p5").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // Registration follows base.OnFinish, so the base finish handling always runs before
            // the next chapter exists.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P6Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P5ChapterState(this);
        }

        [Serializable]
        public class StoryS7P5ChapterState : SavedNarrativeChapterState
        {
            private StoryS7P5ChapterState()
            {
            }

            public StoryS7P5ChapterState(StoryS7P5Chapter item) : base(item)
            {
            }

            /// <summary>
            /// Load creates the chapter through its implicit public constructor, then uses LoadBase
            /// to copy back the base narrative state. The state class has nothing else to restore.
            /// </summary>
            public override Chapter Load()
            {
                var chapter = new StoryS7P5Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
