/*
 * Plays the "story_s5_p3_c2" narration as soon as the chapter activates. When the chapter
 * finishes, it registers StoryS6P1Chapter as the next chapter. Its saved state adds nothing to the
 * base narrative chapter state, so loading builds a fresh instance and hands it to LoadBase.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS5P3C2Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            // Immediately() is requested, so the narration is not queued behind anything through
            // this definition.
            RunNarration(new NarrationDefinition("story_s5_p3_c2").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // Registering happens after the base finish logic, which hands control to the
            // cycle-finished chapter that follows.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P1Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS5P3C2ChapterState(this);
        }

        [Serializable]
        public class StoryS5P3C2ChapterState : SavedNarrativeChapterState
        {
            public StoryS5P3C2ChapterState(StoryS5P3C2Chapter item) : base(item)
            {
            }

            /// <summary>
            /// This parameterless constructor is private, so code outside the class can only build
            /// a state from a live chapter through the public constructor.
            /// </summary>
            private StoryS5P3C2ChapterState()
            {
            }

            public override Chapter Load()
            {
                var chapter = new StoryS5P3C2Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
