/*
 * Plays the story_s5_p1 narration when a ContractMenuOpenedTrigger built around the given timer
 * fires, then queues StoryS5P2Chapter. ExpirationTime is 30 minutes, any firing is accepted, and
 * the trigger is cleared after the narration starts.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS5P1Chapter : TriggerBasedChapter<object>
{
    public override int LevelOfPriority => 0;

    protected override bool DelayedActivationAllowed => false;

    public override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30f);

    public StoryS5P1Chapter(Timer timer)
    {
        SetTrigger(new ContractMenuOpenedTrigger(timer));
    }

    /// <summary>
    /// Used only by Load, and it sets no trigger, so the trigger comes from the saved
    /// ContractMenuOpenedTriggerState passed through LoadBase.
    /// </summary>
    private StoryS5P1Chapter()
    {
    }

    protected override bool OnTrigger(object context)
    {
        return true;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        RunNarration(new NarrationDefinition("story_s5_p1").Immediately());
        trigger.Clear();
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.StoryController.RegisterChapter(new StoryS5P2Chapter());
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS5P1ChapterState(this);
    }

    [Serializable]
    public class StoryS5P1ChapterState : TriggerBasedChapterState
    {
        private StoryS5P1ChapterState()
        {
        }

        public StoryS5P1ChapterState(StoryS5P1Chapter item)
            : base(item)
        {
            // Captures the ContractMenuOpenedTrigger's own state, cast from the base trigger
            // field; the cast throws if the trigger is of another type.
            trigger = new ContractMenuOpenedTrigger.ContractMenuOpenedTriggerState((ContractMenuOpenedTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            StoryS5P1Chapter storyS5P1Chapter = new StoryS5P1Chapter();
            LoadBase(storyS5P1Chapter);
            return storyS5P1Chapter;
        }
    }
}
