/*
 * Plays "jozic_milos_dialog_c2_narration1" on activation and, when it stops, shows a two-button
 * modal that cannot be closed. Each button plays a reply narration immediately, runs a follow-up
 * narration through RunNarration, unlocks one of two story achievements, tweens music intensity to
 * 5 over 16 seconds, and marks the offer finished. ShowDialog stores the dialog's text keys and
 * they are saved, so a reload before a choice reopens the same modal. Any narration start hides
 * every GenericModal in the scene. Finishing registers StoryS8P1Chapter.
 */
using System;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using static Game.Level.Campaign;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS7P10Chapter : NarrativeChapter
    {
        /// <summary>
        /// These keys stay null until ShowDialog runs. That is how AfterActivationOrLoadAsActive
        /// tells that no dialog has been shown yet.
        /// </summary>
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;
        /// <summary>
        /// Either button sets this flag. Once it is true, the dialog is not reopened on load.
        /// </summary>
        private bool hasOfferFinished;

        public override bool ShouldActivate => true;
        public override int LevelOfPriority => 0;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
            
            // Both checks are needed. A null key means the opening narration has not ended yet,
            // and a finished offer must not be asked again. For example, a save taken after a
            // button press has hasOfferFinished true, so no modal appears.
            if (!hasOfferFinished && dialogDescriptionKey != null)
            {
                ShowDialog(
                dialogDescriptionKey,
                dialogButton1Text,
                dialogButton2Text,
                "modal_jozic_milos_c1_title");
            }
        }

        private void OnNarrationStarted(Narration narration)
        {
            // Every GenericModal object found in the scene is hidden whenever any narration
            // starts, not only this chapter's narrations.
            UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Only the opening narration opens the dialog; the narrations started by the buttons
            // use other keys.
            if (narration.Voiceover == "jozic_milos_dialog_c2_narration1")
            {
                ShowDialog(
                    "modal_jozic_milos_dialog2_c1_desc",
                    "modal_jozic_milos_dialog_c2_btn1_txt", 
                    "modal_jozic_milos_dialog2_c1_btn2_txt", 
                    "modal_jozic_milos_c1_title");
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog_c2_narration1").Immediately());
        }

        /// <summary>
        /// The title default equals the value every caller here passes.
        /// </summary>
        private void ShowDialog(
            string dialogDescriptionKey, 
            string dialogButton1Text,
            string dialogButton2Text,
            string dialogTitleKey = "modal_jozic_milos_c1_title")
        {
            // The keys are stored before the modal is built, so GetSavedState captures the dialog
            // that is on screen.
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;
            
            ModalDialogUiController.CreateStatic()
                .WithTitle(TutorialTableReference, dialogTitleKey)
                .WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, () =>
                {
                    // The reply plays immediately through the controller, while the follow-up goes
                    // through RunNarration without Immediately().
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration3").Immediately());
                    RunNarration(new NarrationDefinition("jozic_milos_dialog_c2_narration3"));

                    // The first button unlocks StoryManOfHonor; the second button unlocks
                    // StoryBetrayer instead.
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryManOfHonor);
                    
                    // This is the same intensity tween the other button runs: from the current
                    // value to 5 over 16 seconds.
                    DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 16f).Play();
                    
                    // The flag is set last in the callback, after the narrations, the achievement
                    // and the tween have been started.
                    hasOfferFinished = true;
                })
                .WithButton(TutorialTableReference, dialogButton2Text, () =>
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration4").Immediately());
                    // This branch runs a different follow-up narration from the first button's.
                    RunNarration(new NarrationDefinition("jozic_milos_dialog2_c1_narration6"));
                    
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBetrayer);
                    
                    DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 16f).Play();
                    
                    hasOfferFinished = true;
                })
                .IsCloseable(false)
                .Show();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P1Chapter());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Both handlers are removed here to match the two subscriptions. Otherwise the chapter
            // would keep reacting to narration events after it is destroyed.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P10ChapterState(this);
        }

        [Serializable]
        public class StoryS7P10ChapterState : SavedNarrativeChapterState
        {
            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;
            
            private bool hasOfferFinished;
            
            private StoryS7P10ChapterState()
            {
            }

            public StoryS7P10ChapterState(StoryS7P10Chapter item) : base(item)
            {
                // The three keys are copied so the same dialog can be rebuilt after a load.
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                hasOfferFinished = item.hasOfferFinished;
            }

            public override Chapter Load()
            {
                // The restored fields let AfterActivationOrLoadAsActive decide whether to reopen
                // the dialog, and with which keys.
                var chapter = new StoryS7P10Chapter
                {
                    dialogDescriptionKey = dialogDescriptionKey,
                    dialogButton1Text = dialogButton1Text,
                    dialogButton2Text = dialogButton2Text,
                    hasOfferFinished = hasOfferFinished
                };

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
