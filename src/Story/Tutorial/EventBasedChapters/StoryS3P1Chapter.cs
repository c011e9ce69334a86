/*
 * Plays the story_s3_p1 narration and keeps the chapter open until a five-minute timer runs out;
 * the timer stays paused while that narration plays. OnActivate starts the narration, then resets,
 * adjusts and pauses the trigger's timer. The NarrationStopped handler is subscribed on activation
 * or on load as active, and removed in OnDestroy. When that narration ends, the handler resumes
 * the timer and starts an illustration. IsFinished then reports true once the timer says it should
 * activate, and OnFinish queues StoryS3P2Chapter.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS3P1Chapter : TriggerBasedChapter<object>
{
    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    public override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30f);

    public StoryS3P1Chapter(Timer timer)
    {
        SetTrigger(new StoryS3P1Trigger(timer));
    }

    /// <summary>
    /// Used only by Load, and it sets no trigger, so the chapter's trigger comes from the saved
    /// state handed to LoadBase.
    /// </summary>
    private StoryS3P1Chapter()
    {
    }

    protected override bool OnTrigger(object context)
    {
        return true;
    }

    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("story_s3_p1").Immediately());
        trigger.Clear();
        // The timer is reset, adjusted with five minutes and TimeSpan.Zero, then paused, so it
        // does not run while the narration plays.
        trigger.ResetTimer();
        trigger.AdjustTimer(TimeSpan.FromMinutes(5f), TimeSpan.Zero);
        trigger.PauseTimer();
    }

    private void OnNarrationStopped(Narration narration)
    {
        // Other narrations ending are ignored; only the end of story_s3_p1 lets the timer run.
        if (narration.Voiceover.Equals("story_s3_p1"))
        {
            trigger.ResumeTimer();
            Ctx.Deps.IllustrationController.StartJozicOutIllustration();
        }
    }

    public override bool IsFinished()
    {
        if (!base.IsFinished())
        {
            return active && trigger.Timer.ShouldActivate;
        }

        return true;
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.StoryController.RegisterChapter(new StoryS3P2Chapter(new Timer(TimeSpan.Zero, default(TimeSpan))));
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS3P1ChapterState(this);
    }

    [Serializable]
    public class StoryS3P1ChapterState : TriggerBasedChapterState
    {
        private StoryS3P1ChapterState()
        {
        }

        public StoryS3P1ChapterState(StoryS3P1Chapter item)
            : base(item)
        {
            trigger = new StoryS3P1Trigger.StoryS3P1TriggerState((StoryS3P1Trigger)item.trigger);
        }

        public override Chapter Load()
        {
            StoryS3P1Chapter storyS3P1Chapter = new StoryS3P1Chapter();
            LoadBase(storyS3P1Chapter);
            return storyS3P1Chapter;
        }
    }
}
