/*
 * Plays the "story_s7_p4" narration immediately on activation. On finish, it hands the story
 * controller a new StoryS7P5Chapter, so each chapter in this chain creates its successor. Saving
 * and loading go through the nested state class, which carries only base narrative state.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Plays its story narration as soon as it is current, then queues S7P5.
    /// </summary>
    public class StoryS7P4Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s7_p4").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // The successor is created only here, after base.OnFinish, so a chapter that never
            // finishes never queues StoryS7P5Chapter.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P5Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P4ChapterState(this);
        }

        [Serializable]
        public class StoryS7P4ChapterState : SavedNarrativeChapterState
        {
            private StoryS7P4ChapterState()
            {
            }

            public StoryS7P4ChapterState(StoryS7P4Chapter item) : base(item)
            {
            }

            /// <summary>
            /// The restored object is always a new StoryS7P4Chapter, and all of its saved data
            /// comes back through LoadBase.
            /// </summary>
            public override Chapter Load()
            {
                var chapter = new StoryS7P4Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}
