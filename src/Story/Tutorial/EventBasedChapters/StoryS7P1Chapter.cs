/*
 * Runs the record-offer sequence once its timer trigger fires. The overlay fades in, game time
 * pauses, and an opening narration leads into a chain of modals that cannot be closed. Dialog 1
 * branches to dialog 2 or 3 through the narration each button plays, and OnNarrationStopped maps
 * each opening narration to its dialog number. In dialogs 2 and 3 the player accepts, which
 * triggers a 45000 balance animation, or declines, and OnOfferFinished writes the choice to the
 * campaign script and may unlock an achievement. When the closing narration ends, the paused timer
 * resumes and time returns to normal. Once the timer reports ShouldActivate, OnFixedUpdateCall
 * fades out and runs the accepted or rejected narration.
 */
using System;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using static Game.Level.Campaign;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS7P1Chapter : TriggerBasedChapter<object>
    {
        /// <summary>
        /// Holds which dialog is showing. It is 0 until the first ShowDialog, and ShowDialog's
        /// switch has no case for 0.
        /// </summary>
        private int dialogNum;
        /// <summary>
        /// These keys are saved with dialogNum so the same modal can be rebuilt after a load.
        /// </summary>
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;

        /// <summary>
        /// Becomes true after a button in dialog 2 or 3 is pressed. It gates both the dialog
        /// restore on load and the return narration.
        /// </summary>
        private bool hasOfferFinished;
        /// <summary>
        /// Makes the return step run once, since OnFixedUpdateCall checks on every fixed update.
        /// </summary>
        private bool hasJozicReturned;

        /// <summary>
        /// Records the player's choice from OnOfferFinished, which later picks the accepted or
        /// rejected narration.
        /// </summary>
        private bool hasHelpedMilos;
        
        private EndOfDemoScreen modal;

        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;

        protected override bool OnTrigger(object context)
        {
            return true;
        }
        
        /// <summary>
        /// StoryS6P4Chapter passes a new Timer here.
        /// </summary>
        public StoryS7P1Chapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        /// <summary>
        /// Load uses this constructor; unlike the public one, it sets no trigger.
        /// </summary>
        private StoryS7P1Chapter()
        {
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;

            // Until the offer is finished, this method rebuilds the waiting screen: fade, last
            // dialog and paused time. If no dialog has been shown yet, dialogNum is 0, ShowDialog
            // matches no case and no modal appears. In that case the opening narration from
            // OnActivate leads to dialog 1.
            if (!hasOfferFinished)
            {
                Ctx.Deps.OverlayController.FadeIn();
                
                ShowDialog(
                    dialogNum,
                    dialogDescriptionKey,
                    dialogButton1Text,
                    dialogButton2Text,
                    "modal_record_offer_title");
                
                Ctx.Deps.GameControllers.TimeController.PauseTime();
                // The speed constraint is locked together with the pause. In this file, only the
                // closing-narration case in OnNarrationStopped undoes both.
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Game.Time.TimeController.PauseMultiplier;
            }
        }

        private void OnNarrationStarted(Narration narration)
        {
            // Every GenericModal in the scene is hidden when any narration starts. Each button
            // built in ShowDialog starts a narration.
            UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration)
        {
            // When an opening narration ends, the matching dialog is shown; when a closing
            // narration ends, the clock restarts. For example, dialog 1's second button plays
            // "record_offer_dialog3_narration1", and when that stops, dialog 3 is shown.
            switch (narration.Voiceover)
            {
                case "record_offer_dialog1_narration1":
                    ShowDialog(
                        1,
                        "modal_record_offer_dialog1_desc",
                        "modal_record_offer_dialog1_btn1_txt", 
                        "modal_record_offer_dialog1_btn2_txt", 
                        "modal_record_offer_title");
                    break;
                case "record_offer_dialog2_narration1":
                    ShowDialog(
                        2,
                        "modal_record_offer_dialog2_desc",
                        "modal_record_offer_dialog2_btn1_txt",
                        "modal_record_offer_dialog2_btn2_txt", 
                        "modal_record_offer_title");
                    break;
                case "record_offer_dialog3_narration1":
                    ShowDialog(
                        3,
                        "modal_record_offer_dialog3_desc",
                        "modal_record_offer_dialog3_btn1_txt",
                        "modal_record_offer_dialog3_btn2_txt", 
                        "modal_record_offer_title");
                    break;
                // These four are the narrations played by the accept and decline buttons of
                // dialogs 2 and 3.
                case "record_offer_dialog2_narration2":
                case "record_offer_dialog2_narration3":
                case "record_offer_dialog3_narration2":
                case "record_offer_dialog3_narration3":
                    // This resumes the timer paused in OnActivate, returns time to normal, and
                    // lifts the speed constraint by setting it to null, so the timer can reach
                    // ShouldActivate.
                    trigger.Timer.Resume();
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
                    break;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // The narration is started directly through the controller; its end opens dialog 1
            // through OnNarrationStopped.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog1_narration1").Immediately());

            // The timer is reset, adjusted with TimeSpan.FromSeconds(3) and TimeSpan.Zero, and
            // then paused. It stays paused until a closing narration ends.
            trigger.ResetTimer();
            trigger.AdjustTimer(TimeSpan.FromSeconds(3), TimeSpan.Zero);
            trigger.PauseTimer();
        }

        private void ShowDialog(
            int dialogNum,
            string dialogDescriptionKey, 
            string dialogButton1Text,
            string dialogButton2Text,
            string dialogTitleKey = "modal_record_offer_title")
        {
            // The fields are stored before the switch, so a save taken while the modal is open
            // reopens the same dialog.
            this.dialogNum = dialogNum;
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;

            // Only 1, 2 and 3 build a modal; any other number, including 0, just records the
            // fields.
            switch (dialogNum)
            {
                case 1:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog3_narration1").Immediately());
                        })
                        .WithButton(TutorialTableReference, dialogButton1Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog2_narration1").Immediately());
                        })
                        .IsCloseable(false)
                        .Show();
                    break;
                case 2:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () =>
                        {
                            // In dialog 2 the reply narration starts before the reward; dialog 3's
                            // accept button pays the reward first.
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog2_narration2").Immediately());
                            GiveRewardToPlayer();
                            
                            // Accepting passes true, so the campaign records help and the accepted
                            // narration is chosen later.
                            OnOfferFinished(true);
                        })
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog2_narration3").Immediately());

                            // Declining passes false, which leads to the rejected narration after
                            // the timer.
                            OnOfferFinished(false);
                        })
                        .IsCloseable(false)
                        .Show();
                    break;
                case 3:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () =>
                        {
                            // The reward comes first in dialog 3, then the reply narration.
                            GiveRewardToPlayer();
                            
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog3_narration2").Immediately());

                            OnOfferFinished(true);
                        })
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog3_narration3").Immediately());
                            
                            OnOfferFinished(false);
                        })
                        .IsCloseable(false)
                        .Show();
                    break;
            }
        }

        private void GiveRewardToPlayer()
        {
            // The call passes 45000 for three arguments, then 2f and the screen centre. On a
            // 1920×1080 screen, for example, the centre is (960, 540).
            Ctx.Deps.GameControllers.Wallet.AnimateBalanceIncrease(45000, 45000, 45000, 2f, new Vector2(Screen.width / 2f, Screen.height / 2f));
        }

        private void OnOfferFinished(bool hasHelpedMilos)
        {
            hasOfferFinished = true;
            this.hasHelpedMilos = hasHelpedMilos;

            // The current level's script is cast to CampaignScript; on a level with another script
            // type, the cast throws InvalidCastException.
            var campaignScript = (CampaignScript) Ctx.Deps.LevelController.CurrentLevel.LevelScript;

            // Accepting always unlocks StoryGoldDigger and sets HasPlayerHelpedMilos. Declining
            // unlocks StoryLoyal only while the campaign flag is still false. For example, if help
            // was recorded earlier and the player now declines, no achievement is unlocked and the
            // flag stays true.
            if (hasHelpedMilos)
            {
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryGoldDigger);
                campaignScript.HasPlayerHelpedMilos = true;
            }
            else
            {
                if (campaignScript.HasPlayerHelpedMilos == false)
                {
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryLoyal);
                }
            }
            
            // This flag is written for both outcomes, unlike HasPlayerHelpedMilos, which this
            // method never clears.
            campaignScript.HasPlayerGivenMilosPersonalRecords = hasHelpedMilos;
        }
        
        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();

            // All three conditions must hold: the timer is ready, the return step has not run yet,
            // and the offer is finished. Because the timer stays paused until a closing narration
            // ends, the return cannot come while a dialog is open.
            if (!trigger.Timer.ShouldActivate || hasJozicReturned || !hasOfferFinished)
                return;
            
            hasJozicReturned = true;
            // The fade-out reverses the overlay fade-in from AfterActivationOrLoadAsActive.
            Ctx.Deps.OverlayController.FadeOut();
            
            // The stored choice picks the narration, and both variants use Immediately().
            RunNarration(
                hasHelpedMilos 
                    ? new NarrationDefinition("record_offer_accepted_narration").Immediately() 
                    : new NarrationDefinition("record_offer_rejected_narration").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // StoryS7P2Chapter is registered next; it waits for an automatic signal to be built.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P2Chapter());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Both handlers are removed here to mirror the two subscriptions in
            // AfterActivationOrLoadAsActive.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P1ChapterState(this);
        }

        [Serializable]
        public class StoryS7P1ChapterState : TriggerBasedChapterState
        {
            private int dialogNum;

            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;

            private bool hasOfferFinished;
            private bool hasHelpedMilos;
            private bool hasJozicReturned;
            
            private StoryS7P1ChapterState()
            {
            }

            public StoryS7P1ChapterState(StoryS7P1Chapter item) : base(item)
            {
                // Every field that drives the restore and the return step is copied, including
                // which dialog was open.
                dialogNum = item.dialogNum;
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                hasOfferFinished = item.hasOfferFinished;
                hasHelpedMilos = item.hasHelpedMilos;
                hasJozicReturned = item.hasJozicReturned;
                // The cast assumes the trigger is the TimerTrigger from the public constructor;
                // another type would throw InvalidCastException.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The object initializer restores every key and flag before LoadBase. This lets
                // AfterActivationOrLoadAsActive reopen the dialog for the saved dialogNum, or skip
                // it once the offer is finished.
                var chapter = new StoryS7P1Chapter
                {
                    dialogNum = dialogNum,
                    dialogDescriptionKey = dialogDescriptionKey,
                    dialogButton1Text = dialogButton1Text,
                    dialogButton2Text = dialogButton2Text,
                    hasHelpedMilos = hasHelpedMilos,
                    hasJozicReturned = hasJozicReturned,
                    hasOfferFinished = hasOfferFinished
                };
                
                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
