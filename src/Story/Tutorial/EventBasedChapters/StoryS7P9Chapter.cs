/*
 * Plays the "story_s7_p9" narration immediately on activation. On finish, it registers a new
 * StoryS7P10Chapter with the story controller, linking this chapter to the next. The nested state
 * class saves the chapter and rebuilds it as the same type.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Plays its story narration as soon as it is current, then queues S7P10.
    /// </summary>
    public class StoryS7P9Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s7_p9").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // Registration comes after base.OnFinish, so the successor appears only once this
            // chapter's finish handling has run.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P10Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P9ChapterState(this);
        }

        [Serializable]
        public class StoryS7P9ChapterState : SavedNarrativeChapterState
        {
            private StoryS7P9ChapterState()
            {
            }

            public StoryS7P9ChapterState(StoryS7P9Chapter item) : base(item)
            {
            }

            /// <summary>
            /// Load relies entirely on LoadBase, because this state class carries no data beyond
            /// the base narrative state.
            /// </summary>
            public override Chapter Load()
            {
                var chapter = new StoryS7P9Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
