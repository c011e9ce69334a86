/*
 * Plays the story_s4_p3 narration when an OnPlatformBoughtTrigger fires, then queues
 * StoryS4P4Chapter. ExpirationTime is 30 minutes, any firing is accepted, and the trigger is
 * cleared after the narration starts.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS4P3Chapter : TriggerBasedChapter<object>
{
    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    public override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30f);

    public StoryS4P3Chapter()
    {
        SetTrigger(new OnPlatformBoughtTrigger());
    }

    protected override bool OnTrigger(object context)
    {
        return true;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        RunNarration(new NarrationDefinition("story_s4_p3").Immediately());
        trigger.Clear();
    }

    public override void OnFinish()
    {
        base.OnFinish();
        // The follow-up's timer is built from three seconds and a default TimeSpan, which equals
        // TimeSpan.Zero.
        Ctx.Deps.StoryController.RegisterChapter(new StoryS4P4Chapter(new Timer(TimeSpan.FromSeconds(3.0), default(TimeSpan))));
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS4P3ChapterState(this);
    }

    [Serializable]
    public class StoryS4P3ChapterState : TriggerBasedChapterState
    {
        private StoryS4P3ChapterState()
        {
        }

        /// <summary>
        /// Records no trigger state of its own, unlike the timer and cycle chapters. Load gets a
        /// freshly constructed OnPlatformBoughtTrigger from the public constructor before LoadBase
        /// runs.
        /// </summary>
        public StoryS4P3ChapterState(StoryS4P3Chapter item)
            : base(item)
        {
        }

        public override Chapter Load()
        {
            StoryS4P3Chapter storyS4P3Chapter = new StoryS4P3Chapter();
            LoadBase(storyS4P3Chapter);
            return storyS4P3Chapter;
        }
    }
}
