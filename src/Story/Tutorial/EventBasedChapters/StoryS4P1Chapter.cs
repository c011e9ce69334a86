/*
 * Plays the story_s4_p1 narration after a CycleFinishedTrigger built with 1 fires, then queues
 * StoryS4P2Chapter. Any firing is accepted, and the trigger is cleared once the narration starts.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS4P1Chapter : TriggerBasedChapter<bool>
{
    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    public StoryS4P1Chapter()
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
        RunNarration(new NarrationDefinition("story_s4_p1").Immediately());
        trigger.Clear();
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.StoryController.RegisterChapter(new StoryS4P2Chapter());
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS4P1ChapterState(this);
    }

    [Serializable]
    public class StoryS4P1ChapterState : TriggerBasedChapterState
    {
        private StoryS4P1ChapterState()
        {
        }

        public StoryS4P1ChapterState(StoryS4P1Chapter item)
            : base(item)
        {
            // Saves the cycle trigger's state; Load builds a chapter with a fresh
            // CycleFinishedTrigger(1) through the public constructor, then hands it to LoadBase.
            trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            StoryS4P1Chapter storyS4P1Chapter = new StoryS4P1Chapter();
            LoadBase(storyS4P1Chapter);
            return storyS4P1Chapter;
        }
    }
}
