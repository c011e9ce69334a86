/*
 * Runs a branching offer conversation of narrations and modal dialogs that cannot be closed, then
 * a delayed return scene whose reward depends on the choice made. Each dialog button plays a
 * narration. The NarrationStopped handler maps the narration that just ended to the next dialog;
 * for the two closing narrations it instead resumes the timer that OnActivate left paused.
 * OnFixedUpdateCall waits for that timer and a finished offer, then plays the return narration
 * once. The current dialog and the choice flags live in fields that the saved state copies, so a
 * reload reopens an unanswered dialog.
 */
using System;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using static Game.Level.Campaign;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Game.Story.Tutorial.EventBasedChapters;

public class StoryS3P2Chapter : TriggerBasedChapter<object>
{
    /// <summary>
    /// The dialog currently shown and its localization keys, stored by ShowDialog so
    /// AfterActivationOrLoadAsActive can reopen it; 0 means no dialog has been shown yet.
    /// </summary>
    private int dialogNum;

    private string dialogDescriptionKey;

    private string dialogButton1Text;

    private string dialogButton2Text;

    /// <summary>
    /// Set by any closing choice in dialog 2 or 3; while false, activation or load reopens the
    /// stored dialog.
    /// </summary>
    private bool hasOfferFinished;

    /// <summary>
    /// True only when the money offer in dialog 2 was accepted. It selects the return narration and
    /// is copied to the campaign script in OnDestroy.
    /// </summary>
    private bool hasHelpedMilos;

    /// <summary>
    /// Guards OnFixedUpdateCall so the return narration and any reward happen once.
    /// </summary>
    private bool hasJozicReturned;

    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    protected override bool OnTrigger(object context)
    {
        return true;
    }

    public StoryS3P2Chapter(Timer timer)
    {
        SetTrigger(new TimerTrigger(timer));
    }

    private StoryS3P2Chapter()
    {
    }

    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
        // On a fresh activation dialogNum is still 0, so ShowDialog matches no case and shows
        // nothing. After a load mid-offer, it reopens the saved dialog.
        if (!hasOfferFinished)
        {
            ShowDialog(dialogNum, dialogDescriptionKey, dialogButton1Text, dialogButton2Text);
        }
    }

    private void OnNarrationStarted(Narration narration)
    {
        // Hides every GenericModal found in the scene whenever any narration starts, so a dialog
        // is closed while the narration its button started plays.
        UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(delegate(GenericModal modal)
        {
            modal.Hide();
        });
    }

    private void OnNarrationStopped(Narration narration)
    {
        // Flow: narration1 opens dialog 1, whose buttons lead to dialog 2 or dialog 3, and dialog
        // 3 can loop back to dialog 2. dialog4_narration1 (accepted) and dialog2_narration2
        // (refused) are the closing narrations, and they resume the timer.
        switch (narration.Voiceover)
        {
        case "offer_dialog1_narration1":
            ShowDialog(1, "modal_offer_dialog1_desc", "modal_offer_dialog1_btn1_txt", "modal_offer_dialog1_btn2_txt");
            break;
        case "offer_dialog2_narration1":
            ShowDialog(2, "modal_offer_dialog2_desc", "modal_offer_dialog2_btn1_txt", "modal_offer_dialog2_btn2_txt");
            break;
        case "offer_dialog3_narration1":
            ShowDialog(3, "modal_offer_dialog3_desc", "modal_offer_dialog3_btn1_txt", "modal_offer_dialog3_btn2_txt");
            break;
        case "offer_dialog4_narration1":
        case "offer_dialog2_narration2":
            // Unpauses the timer paused in OnActivate, so OnFixedUpdateCall can start waiting on
            // it.
            trigger.Timer.Resume();
            break;
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog1_narration1").Immediately());
        // The timer is reset, adjusted with five minutes and zero, and paused, so it does not run
        // during the conversation.
        trigger.ResetTimer();
        trigger.AdjustTimer(TimeSpan.FromMinutes(5f), TimeSpan.Zero);
        trigger.PauseTimer();
    }

    private void ShowDialog(int dialogNum, string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_offer_title")
    {
        // Stores the arguments before the switch so the saved state can reopen this exact dialog.
        this.dialogNum = dialogNum;
        this.dialogDescriptionKey = dialogDescriptionKey;
        this.dialogButton1Text = dialogButton1Text;
        this.dialogButton2Text = dialogButton2Text;
        switch (dialogNum)
        {
        case 1:
            // Dialog 1: button 1 plays the dialog-2 narration and button 2 the dialog-3 narration;
            // the next dialog opens when that narration stops.
            ModalDialogUiController.CreateStatic().WithTitle(TutorialTableReference, dialogTitleKey).WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, delegate
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration1").Immediately());
                })
                .WithButton(TutorialTableReference, dialogButton2Text, delegate
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog3_narration1").Immediately());
                })
                .IsCloseable(isCloseable: false)
                .Show();
            break;
        case 2:
            ModalDialogUiController.CreateStatic().WithTitle(TutorialTableReference, dialogTitleKey).WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, delegate
                {
                    // Accepting pays the money reward at once, marks the offer finished and
                    // helped, and unlocks StoryGoldDigger; the timer resumes when this narration
                    // ends.
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog4_narration1").Immediately());
                    GiveRewardToPlayer(isItMoney: true);
                    hasOfferFinished = true;
                    hasHelpedMilos = true;
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryGoldDigger);
                })
                .WithButton(TutorialTableReference, dialogButton2Text, delegate
                {
                    // Refusing marks the offer finished with no reward here; the research reward
                    // comes later in OnFixedUpdateCall.
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration2").Immediately());
                    hasOfferFinished = true;
                    hasHelpedMilos = false;
                })
                .IsCloseable(isCloseable: false)
                .Show();
            break;
        case 3:
            ModalDialogUiController.CreateStatic().WithTitle(TutorialTableReference, dialogTitleKey).WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, delegate
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration1").Immediately());
                })
                .WithButton(TutorialTableReference, dialogButton2Text, delegate
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration2").Immediately());
                    hasOfferFinished = true;
                    hasHelpedMilos = false;
                })
                .IsCloseable(isCloseable: false)
                .Show();
            break;
        }
    }

    public override void OnFixedUpdateCall()
    {
        base.OnFixedUpdateCall();
        // All three checks are needed: the timer stays paused until a closing narration ends,
        // hasOfferFinished confirms a choice was made, and hasJozicReturned stops repeats on later
        // fixed updates.
        if (trigger.Timer.ShouldActivate && !hasJozicReturned && hasOfferFinished)
        {
            hasJozicReturned = true;
            if (hasHelpedMilos)
            {
                // The player who accepted already got money in dialog 2, so this branch returns
                // without a second reward.
                RunNarration(new NarrationDefinition("jozic_back_accepted_miso_offer").Immediately());
                return;
            }

            RunNarration(new NarrationDefinition("jozic_back_refused_miso_offer").Immediately());
            GiveRewardToPlayer(isItMoney: false);
        }
    }

    private void GiveRewardToPlayer(bool isItMoney)
    {
        if (isItMoney)
        {
            // Passes 30000 three times, 2f, and the screen's centre point to the wallet's animated
            // balance increase.
            Ctx.Deps.GameControllers.Wallet.AnimateBalanceIncrease(30000, 30000, 30000, 2f, new Vector2(Screen.width / 2f, Screen.height / 2f));
        }
        else
        {
            // Completes the StationColoring research and grants one secondary research point.
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.StationColoring);
            Ctx.Deps.GameControllers.Wallet.AddResearchPointsSecondary(1);
        }
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.StoryController.RegisterChapter(new StoryS4P1Chapter());
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        // Unsubscribes both handlers, then writes the final hasHelpedMilos into the current
        // level's CampaignScript; that cast throws if the level script is of another type.
        Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        ((CampaignScript)Ctx.Deps.LevelController.CurrentLevel.LevelScript).HasPlayerHelpedMilos = hasHelpedMilos;
    }

    public override SavedChapterState GetSavedState()
    {
        return new StoryS3P2ChapterState(this);
    }

    [Serializable]
    public class StoryS3P2ChapterState : TriggerBasedChapterState
    {
        private int dialogNum;

        private string dialogDescriptionKey;

        private string dialogButton1Text;

        private string dialogButton2Text;

        private bool hasOfferFinished;

        private bool hasHelpedMilos;

        private bool hasJozicReturned;

        private StoryS3P2ChapterState()
        {
        }

        public StoryS3P2ChapterState(StoryS3P2Chapter item)
            : base(item)
        {
            dialogNum = item.dialogNum;
            dialogDescriptionKey = item.dialogDescriptionKey;
            dialogButton1Text = item.dialogButton1Text;
            dialogButton2Text = item.dialogButton2Text;
            hasOfferFinished = item.hasOfferFinished;
            hasHelpedMilos = item.hasHelpedMilos;
            hasJozicReturned = item.hasJozicReturned;
            // Copies all seven chapter fields plus the timer trigger's state, so Load can restore
            // the dialog position, the choice and the return flag.
            trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            // Built with the private constructor, which sets no trigger; the trigger comes from
            // this state through LoadBase.
            StoryS3P2Chapter storyS3P2Chapter = new StoryS3P2Chapter
            {
                dialogNum = dialogNum,
                dialogDescriptionKey = dialogDescriptionKey,
                dialogButton1Text = dialogButton1Text,
                dialogButton2Text = dialogButton2Text,
                hasHelpedMilos = hasHelpedMilos,
                hasJozicReturned = hasJozicReturned,
                hasOfferFinished = hasOfferFinished
            };
            LoadBase(storyS3P2Chapter);
            return storyS3P2Chapter;
        }
    }
}
