/*
 * Runs the red points offer after its timer fires, unless either one-time contract research is
 * already done. Activation plays an intro narration. A non-closeable two-button dialog lets the
 * player complete one of the two researches, and each button plays its own follow-up narration.
 * Every GenericModal is hidden whenever a narration starts, and the dialog is shown again when the
 * intro narration stops. Destroying the chapter registers StoryS2P2Chapter.
 */
using System;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class RedPointsChapter : TriggerBasedChapter<object>
    {
        /// <summary>
        /// Set by either dialog button. While false, activating or loading as active shows the
        /// dialog again.
        /// </summary>
        private bool hasOfferFinished;

        protected override bool DelayedActivationAllowed => false;

        public override int LevelOfPriority => 0;

        public RedPointsChapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }
        
        /// <summary>
        /// Installs no trigger. Load uses it and leaves the trigger to the saved state and
        /// LoadBase.
        /// </summary>
        private RedPointsChapter(){}

        protected override bool OnTrigger(object context)
        {
            // Once either research is done the chapter is marked as unable to activate. Nothing
            // here clears that mark, so later triggers are refused too.
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr) ||
                Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsIc))
            {
                CanNotBeActivated = true;
            }

            return !CanNotBeActivated;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;

            // After a load taken mid-offer the dialog reappears. After a button was pressed it
            // does not.
            if (!hasOfferFinished)
            {
                ShowDialog("modal_red_points_dialog_desc", "modal_red_points_dialogue_btn1_txt",
                    "modal_red_points_dialogue_btn2_txt");
            }
        }

        private void OnNarrationStarted(Narration narration)
        {
            // Hides every GenericModal in the scene, this dialog included, so modals do not stay
            // up over a narration.
            UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Only the intro narration brings the dialog back. The follow-up narrations stopping
            // leave it closed.
            if (narration.Voiceover == "red_points_dialogue_narration1")
            {
                ShowDialog("modal_red_points_dialog_desc", "modal_red_points_dialogue_btn1_txt",
                    "modal_red_points_dialogue_btn2_txt");
            }                
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("red_points_dialogue_narration1").Immediately());
        }

        /// <summary>
        /// The title key defaults to the red points title, and every text is read from
        /// TutorialTableReference.
        /// </summary>
        private void ShowDialog(string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_red_points_title")
        {
            ModalDialogUiController.CreateStatic()
                .WithTitle(TutorialTableReference, dialogTitleKey)
                .WithText(TutorialTableReference, dialogDescriptionKey)
                .WithButton(TutorialTableReference, dialogButton1Text, () =>
                {
                    // Set before the research and narration calls, so a save taken after this
                    // point will not show the dialog again.
                    hasOfferFinished = true;
                    Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.OneTimeContractsFr);

                    RunNarration(
                        new NarrationDefinition("red_points_dialogue_narration2").Immediately());
                })
                .WithButton(TutorialTableReference, dialogButton2Text, () =>
                {
                    // The second button mirrors the first but completes the other research and
                    // plays the third narration.
                    hasOfferFinished = true;
                    Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.OneTimeContractsIc);

                    RunNarration(
                        new NarrationDefinition("red_points_dialogue_narration3").Immediately());
                })
                .IsCloseable(false)
                .Show();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // The follow-up chapter is registered whenever this chapter is destroyed, with a Timer
            // built from 15 and 2 minutes.
            Ctx.Deps.StoryController.RegisterChapter(
                new StoryS2P2Chapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(2))));
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new RedPointsChapterState(this);
        }
        
        [Serializable]
        public class RedPointsChapterState : TriggerBasedChapterState
        {
            private bool hasOfferFinished;
            
            private RedPointsChapterState(){}
            public RedPointsChapterState(RedPointsChapter item) : base(item)
            {
                hasOfferFinished = item.hasOfferFinished;
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new RedPointsChapter
                {
                    hasOfferFinished = hasOfferFinished,
                };
                
                LoadBase(result);

                return result;
            }
        }
    }
}
