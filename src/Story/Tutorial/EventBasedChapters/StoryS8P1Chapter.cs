/*
 * Plays the "story_s8_p1" narration as soon as the chapter becomes current. On finish, it
 * registers a new StoryS8P2Chapter with the story controller, starting the next run of chained
 * chapters. A nested state class gives this chapter its save and load round trip.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Plays its story narration as soon as it is current, then queues S8P2.
    /// </summary>
    public class StoryS8P1Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s8_p1").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // This line runs after base.OnFinish, so StoryS8P2Chapter is created only once the
            // finish handling for this chapter is complete.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P2Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS8P1ChapterState(this);
        }

        [Serializable]
        public class StoryS8P1ChapterState : SavedNarrativeChapterState
        {
            private StoryS8P1ChapterState()
            {
            }

            public StoryS8P1ChapterState(StoryS8P1Chapter item) : base(item)
            {
            }

            /// <summary>
            /// Load makes a new chapter and lets LoadBase restore its base narrative state. Nothing
            /// else was saved, so nothing else needs restoring.
            /// </summary>
            public override Chapter Load()
            {
                var chapter = new StoryS8P1Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
