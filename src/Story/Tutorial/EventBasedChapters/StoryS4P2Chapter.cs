/*
 * Plays the story_s4_p2 narration after a CycleFinishedTrigger built with 1 fires, then queues
 * StoryS4P3Chapter. Any firing is accepted, and the trigger is cleared once the narration starts.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS4P2Chapter : TriggerBasedChapter<bool>
{
    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    public StoryS4P2Chapter()
    {
        SetTrigger(new CycleFinishedTrigger(1));
    }

    protected override bool OnTrigger(bool context)
    {
        // Accepts every firing whatever the bool context holds.
        return true;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        RunNarration(new NarrationDefinition("story_s4_p2").Immediately());
        trigger.Clear();
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.StoryController.RegisterChapter(new StoryS4P3Chapter());
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS4P2ChapterState(this);
    }

    [Serializable]
    public class StoryS4P2ChapterState : TriggerBasedChapterState
    {
        private StoryS4P2ChapterState()
        {
        }

        public StoryS4P2ChapterState(StoryS4P2Chapter item)
            : base(item)
        {
            // Saves the cycle trigger's state; Load creates a new trigger through the public
            // constructor before passing the chapter to LoadBase.
            trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            StoryS4P2Chapter storyS4P2Chapter = new StoryS4P2Chapter();
            LoadBase(storyS4P2Chapter);
            return storyS4P2Chapter;
        }
    }
}
