/*
 * Plays the story_s5_p2 narration as a plain narrative chapter with no trigger, and on finish
 * picks the next chapter from research progress. If the OfferedContracts research item selected
 * with 5 is not researched, UnlockMoreOfferedContractsChapter is queued; otherwise
 * StoryS5P3C2Chapter is.
 */
using System;
using Game.Context;
using Game.Narrations;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS5P2Chapter : NarrativeChapter
{
    public override int LevelOfPriority => 0;

    public override void OnActivate()
    {
        base.OnActivate();
        RunNarration(new NarrationDefinition("story_s5_p2").Immediately());
    }

    public override void OnFinish()
    {
        base.OnFinish();
        // The check runs when the chapter finishes, not when it activates, so research completed
        // during the narration counts.
        if (!Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OfferedContracts, 5).Researched)
        {
            Ctx.Deps.StoryController.RegisterChapter(new UnlockMoreOfferedContractsChapter());
        }
        else
        {
            Ctx.Deps.StoryController.RegisterChapter(new StoryS5P3C2Chapter());
        }
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS5P2ChapterState(this);
    }

    [Serializable]
    public class StoryS5P2ChapterState : SavedNarrativeChapterState
    {
        private StoryS5P2ChapterState()
        {
        }

        /// <summary>
        /// Holds nothing beyond the narrative base state; Load rebuilds the chapter and passes it
        /// to LoadBase.
        /// </summary>
        public StoryS5P2ChapterState(StoryS5P2Chapter item)
            : base(item)
        {
        }

        public override Chapter Load()
        {
            StoryS5P2Chapter storyS5P2Chapter = new StoryS5P2Chapter();
            LoadBase(storyS5P2Chapter);
            return storyS5P2Chapter;
        }
    }
}
