/*
 * Runs a branching singing conversation of narrations and modal dialogs that cannot be closed,
 * unlocks achievements according to the buttons chosen, then queues StoryS5P1Chapter. OnActivate
 * plays the opening narration. The NarrationStopped handler turns the end of each dialog narration
 * into the matching dialog. The closing choices play their narration through RunNarration and set
 * hasChapterFinished. Open dialogs are hidden whenever a narration starts, and the current dialog
 * is kept in fields the saved state copies, so a reload reopens it.
 */
using System;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS4P4Chapter : TriggerBasedChapter<object>
{
    /// <summary>
    /// Current dialog number and its localization keys, written by ShowDialog; 0 means no dialog
    /// has been shown, and ShowDialog then matches no case.
    /// </summary>
    private int dialogNum;

    private string dialogDescriptionKey;

    private string dialogButton1Text;

    private string dialogButton2Text;

    /// <summary>
    /// Set by any closing choice in dialog 2 or 3; while false, activation or load reopens the
    /// stored dialog. It is saved as hasSingFinished.
    /// </summary>
    private bool hasChapterFinished;

    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    public StoryS4P4Chapter(Timer timer)
    {
        SetTrigger(new TimerTrigger(timer));
    }

    private StoryS4P4Chapter()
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
        Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
        // On a fresh activation dialogNum is 0 and nothing is shown; after a load mid-conversation
        // the saved dialog reappears.
        if (!hasChapterFinished)
        {
            ShowDialog(dialogNum, dialogDescriptionKey, dialogButton1Text, dialogButton2Text);
        }
    }

    private void OnNarrationStarted(Narration narration)
    {
        // Closes every GenericModal in the scene when any narration starts, so a dialog does not
        // stay up over the narration its button began.
        UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(delegate(GenericModal modal)
        {
            modal.Hide();
        });
    }

    private void OnNarrationStopped(Narration narration)
    {
        // There is no timer to resume here; narrations other than the three dialog openers are
        // ignored.
        switch (narration.Voiceover)
        {
        case "sing_dialog1_narration1":
            ShowDialog(1, "modal_sing_dialog1_desc", "modal_sing_dialog1_btn1_txt", "modal_sing_dialog1_btn2_txt");
            break;
        case "sing_dialog2_narration1":
            ShowDialog(2, "modal_sing_dialog2_desc", "modal_sing_dialog2_btn1_txt", "modal_sing_dialog2_btn2_txt");
            break;
        case "sing_dialog3_narration1":
            ShowDialog(3, "modal_sing_dialog3_desc", "modal_sing_dialog3_btn1_txt", "modal_sing_dialog3_btn2_txt");
            break;
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();
        // Played directly rather than through RunNarration; the first dialog appears when it
        // stops.
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("sing_dialog1_narration1").Immediately());
    }

    private void ShowDialog(int dialogNum, string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_sing_title")
    {
        this.dialogNum = dialogNum;
        this.dialogDescriptionKey = dialogDescriptionKey;
        this.dialogButton1Text = dialogButton1Text;
        this.dialogButton2Text = dialogButton2Text;
        switch (dialogNum)
        {
        // Dialog 1: button 1 leads to dialog 2, and button 2 leads to dialog 3 and already unlocks
        // StoryBoringPerson.
        case 1:
            ModalDialogUiController.CreateStatic().WithTitle(TutorialTableReference, dialogTitleKey).WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, delegate
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("sing_dialog2_narration1").Immediately());
                })
                .WithButton(TutorialTableReference, dialogButton2Text, delegate
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("sing_dialog3_narration1").Immediately());
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBoringPerson);
                })
                .IsCloseable(isCloseable: false)
                .Show();
            break;
        case 2:
            ModalDialogUiController.CreateStatic().WithTitle(TutorialTableReference, dialogTitleKey).WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, delegate
                {
                    // Closing choices use RunNarration and mark the chapter finished, so a reload
                    // shows no dialog. This button unlocks StorySinger and the other unlocks
                    // StoryBoringPerson.
                    RunNarration(new NarrationDefinition("sing_dialog2_narration2").Immediately());
                    hasChapterFinished = true;
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StorySinger);
                })
                .WithButton(TutorialTableReference, dialogButton2Text, delegate
                {
                    RunNarration(new NarrationDefinition("sing_dialog2_narration3").Immediately());
                    hasChapterFinished = true;
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBoringPerson);
                })
                .IsCloseable(isCloseable: false)
                .Show();
            break;
        case 3:
            // Dialog 3 adds first the button labelled by the second text key, which ends the
            // chapter with narration3 and no achievement. The button with the first key plays
            // narration2 and unlocks StoryRiddlesSolver.
            ModalDialogUiController.CreateStatic().WithTitle(TutorialTableReference, dialogTitleKey).WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton2Text, delegate
                {
                    RunNarration(new NarrationDefinition("sing_dialog3_narration3").Immediately());
                    hasChapterFinished = true;
                })
                .WithButton(TutorialTableReference, dialogButton1Text, delegate
                {
                    RunNarration(new NarrationDefinition("sing_dialog3_narration2").Immediately());
                    hasChapterFinished = true;
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryRiddlesSolver);
                })
                .IsCloseable(isCloseable: false)
                .Show();
            break;
        }
    }

    public override void OnFinish()
    {
        base.OnFinish();
        // The next chapter gets a Timer built from TimeSpan.Zero and five minutes.
        Ctx.Deps.StoryController.RegisterChapter(new StoryS5P1Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5f))));
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the handlers added in AfterActivationOrLoadAsActive so they stop firing for a
        // destroyed chapter.
        Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS4P4ChapterState(this);
    }

    [Serializable]
    public class StoryS4P4ChapterState : TriggerBasedChapterState
    {
        private int dialogNum;

        private string dialogDescriptionKey;

        private string dialogButton1Text;

        private string dialogButton2Text;

        private bool hasSingFinished;

        private StoryS4P4ChapterState()
        {
        }

        public StoryS4P4ChapterState(StoryS4P4Chapter item)
            : base(item)
        {
            dialogNum = item.dialogNum;
            dialogDescriptionKey = item.dialogDescriptionKey;
            dialogButton1Text = item.dialogButton1Text;
            dialogButton2Text = item.dialogButton2Text;
            // The chapter's hasChapterFinished is saved under the name hasSingFinished and
            // restored into it by Load.
            hasSingFinished = item.hasChapterFinished;
            trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            // The private constructor sets no trigger; the saved timer trigger state reaches the
            // chapter through LoadBase.
            StoryS4P4Chapter storyS4P4Chapter = new StoryS4P4Chapter
            {
                dialogNum = dialogNum,
                dialogDescriptionKey = dialogDescriptionKey,
                dialogButton1Text = dialogButton1Text,
                dialogButton2Text = dialogButton2Text,
                hasChapterFinished = hasSingFinished
            };
            LoadBase(storyS4P4Chapter);
            return storyS4P4Chapter;
        }
    }
}
