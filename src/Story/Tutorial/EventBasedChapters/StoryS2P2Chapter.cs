/*
 * Plays the story_s2_p2 narration once a timer-driven trigger fires, then queues two follow-up
 * chapters, each with its own new timer. Any firing is accepted without looking at the context,
 * and the trigger is cleared once the narration starts. On finish it registers a one-time train
 * reminder and a basic-tracks upgrade unlock. Saving keeps the timer trigger's state, and loading
 * builds the chapter with a null timer before passing it to LoadBase.
 */
using System;
using Game.Context;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS2P2Chapter : TriggerBasedChapter<object>
{
    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    protected override bool OnTrigger(object context)
    {
        return true;
    }

    public StoryS2P2Chapter(Timer timer = null)
    {
        SetTrigger(new TimerTrigger(timer));
    }

    public override void OnActivate()
    {
        base.OnActivate();
        RunNarration(new NarrationDefinition("story_s2_p2").Immediately());
        trigger.Clear();
    }

    public override void OnFinish()
    {
        base.OnFinish();
        // Both follow-ups get a fresh Timer built from TimeSpan.Zero and a duration: 15 minutes
        // here, 5 minutes on the next line.
        Ctx.Deps.StoryController.RegisterChapter(new AcceptOneTimeTrainRemindingChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(15f))));
        Ctx.Deps.StoryController.RegisterChapter(new UnlockBasicTracksUpgradeChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5f))));
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS2P2ChapterState(this);
    }

    [Serializable]
    public class StoryS2P2ChapterState : TriggerBasedChapterState
    {
        private StoryS2P2ChapterState()
        {
        }

        public StoryS2P2ChapterState(StoryS2P2Chapter item)
            : base(item)
        {
            trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            StoryS2P2Chapter storyS2P2Chapter = new StoryS2P2Chapter();
            LoadBase(storyS2P2Chapter);
            return storyS2P2Chapter;
        }
    }
}
