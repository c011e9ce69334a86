/*
 * Plays the story_s5_p3_c1 narration as a plain narrative chapter with no trigger, and queues
 * StoryS6P1Chapter when it finishes. Saving keeps only the narrative base state, and loading
 * rebuilds the chapter through LoadBase.
 */
using System;
using Game.Context;
using Game.Narrations;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS5P3C1Chapter : NarrativeChapter
{
    public override int LevelOfPriority => 0;

    public override void OnActivate()
    {
        base.OnActivate();
        RunNarration(new NarrationDefinition("story_s5_p3_c1").Immediately());
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.StoryController.RegisterChapter(new StoryS6P1Chapter());
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS5P3C1ChapterState(this);
    }

    [Serializable]
    public class StoryS5P3C1ChapterState : SavedNarrativeChapterState
    {
        private StoryS5P3C1ChapterState()
        {
        }

        /// <summary>
        /// No fields of its own are copied; everything saved lives in SavedNarrativeChapterState.
        /// </summary>
        public StoryS5P3C1ChapterState(StoryS5P3C1Chapter item)
            : base(item)
        {
        }

        public override Chapter Load()
        {
            StoryS5P3C1Chapter storyS5P3C1Chapter = new StoryS5P3C1Chapter();
            LoadBase(storyS5P3C1Chapter);
            return storyS5P3C1Chapter;
        }
    }
}
