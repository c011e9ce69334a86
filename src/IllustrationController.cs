/*
 * Plays illustrations, each a PlayableDirector timeline, while normal play is suspended. Each
 * Start method goes through StartIllustration, which records the director, runs
 * BeforeAnyIllustration (render-texture camera on, blend camera raised, UI hidden, input off, game
 * time stopped, start event raised) and plays the timeline. The matching Stop method reverses this
 * through StopIllustration and AfterAnyIllustration. Most illustrations also pin music intensity
 * and tween it upward, and their Stop methods complete and kill that tween. The saved state holds
 * only the active director's name, so loading calls the matching Start method again.
 */
using System;
using Cinemachine;
using DG.Tweening;
using Game.Achievements;
using Game.Building;
using Game.Context;
using Game.Hud;
using Game.Narrations;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Train;
using UnityEngine;
using UnityEngine.Playables;

namespace Game
{
    public class IllustrationController : MonoBehaviour, IIllustrationController
    {
        [Serializable]
        public class SavedIllustrationController
        {
            /// <summary>
            /// Name of the director playing at save time, or null when none was active.
            /// </summary>
            private string currentlyPlayed;

            private SavedIllustrationController()
            {
            }

            public SavedIllustrationController(IllustrationController illustrationController)
            {
                currentlyPlayed = illustrationController.activeDirector?.name;
            }

            public void Load(IllustrationController illustrationController)
            {
                // Compares the saved name with each timeline's name in turn and calls the first
                // match's Start method; a null or unmatched name starts nothing.
                if (currentlyPlayed == illustrationController.OfficeIntroIllustrationTimeline.name)
                {
                    illustrationController.StartOfficeIntroIllustration();
                }
                else if (currentlyPlayed == illustrationController.TrainArrivalIllustrationTimeline.name)
                {
                    illustrationController.StartTrainArrivalIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicWatchIllustrationTimeline.name)
                {
                    illustrationController.StartJozicWatchIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicCreditsIllustrationTimeline.name)
                {
                    illustrationController.StartCreditsIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicOutIllustrationTimeline.name)
                {
                    illustrationController.StartJozicOutIllustration();
                }
                else if (currentlyPlayed == illustrationController.FullTrainsIllustrationTimeline.name)
                {
                    illustrationController.StartFullTrainsIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicEndIllustrationTimeline.name)
                {
                    illustrationController.StartJozicEndIllustration();
                }
            }
        }

        // Variables

        public RenderTexture RenderTexture;
        /// <summary>
        /// Optional: every use goes through ?. so it may be left unassigned.
        /// </summary>
        public UiHider UiHider;
        /// <summary>
        /// Set to priority 11 during an illustration and back to 0 after it, so it outranks virtual
        /// cameras of lower priority only while an illustration plays.
        /// </summary>
        public CinemachineVirtualCamera BlendCamera;

        [Header("Timelines")]
        public PlayableDirector OfficeIntroIllustrationTimeline;
        public PlayableDirector TrainArrivalIllustrationTimeline;
        public PlayableDirector JozicWatchIllustrationTimeline;
        public PlayableDirector JozicCreditsIllustrationTimeline;
        public PlayableDirector JozicOutIllustrationTimeline;
        public PlayableDirector FullTrainsIllustrationTimeline;
        public PlayableDirector JozicEndIllustrationTimeline;

        /// <summary>
        /// Each Start method that ramps music replaces this reference; Complete and Kill on it run
        /// in the Stop methods and in TrainArrivalContract.
        /// </summary>
        private Tween musicTween;

        // Unity lifecycle

        private Color defaultCameraBackgroundColor;

        /// <summary>
        /// Director currently playing; while it is null, PauseIllustration and ResumeIllustration
        /// do nothing and a save stores a null name.
        /// </summary>
        private PlayableDirector activeDirector;

        private void Awake()
        {
            // Each timeline object starts inactive, so none plays until its Start method activates
            // it.
            OfficeIntroIllustrationTimeline.gameObject.SetActive(false);
            TrainArrivalIllustrationTimeline.gameObject.SetActive(false);
            JozicWatchIllustrationTimeline.gameObject.SetActive(false);
            JozicCreditsIllustrationTimeline.gameObject.SetActive(false);
            JozicOutIllustrationTimeline.gameObject.SetActive(false);
            FullTrainsIllustrationTimeline.gameObject.SetActive(false);
            JozicEndIllustrationTimeline.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // RenderTexture.active here is the static, globally active render target; when one is
            // set, the render-texture camera is turned off, the target reset and this field's
            // texture released.
            if (RenderTexture.active)
            {
                Ctx.Deps.CameraController.DisableRenderTextureCamera();
                RenderTexture.active = null;
                RenderTexture.Release();
            }
        }

        // Private methods

        private void BeforeAnyIllustration(string id)
        {
            Ctx.Deps.CameraController.EnableRenderTextureCamera(this.RenderTexture);
            BlendCamera.Priority = 11;
            UiHider?.HideUI();
            Ctx.Deps.InputController.DisableControls();
            // TimeController is reached only through GameControllers, which may be null, and
            // stopping time is skipped in that case.
            if (Ctx.Deps.GameControllers != null) Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.EventManager.TriggerIllustrationStarted(id);
            Ctx.Deps.GameButtons?.CloseAll();
            Ctx.Deps.GameControllers?.PauseController.ClosePauseMenu();
        }

        /// <summary>
        /// Restores what BeforeAnyIllustration changed except the closed buttons and pause menu; it
        /// neither stops the director nor clears activeDirector, which StopIllustration does.
        /// </summary>
        public void AfterAnyIllustration(string id)
        {
            BlendCamera.Priority = 0;
            Ctx.Deps.CameraController.DisableRenderTextureCamera();
            UiHider?.ShowUI();
            Ctx.Deps.InputController.EnableControls();
            if (Ctx.Deps.GameControllers != null) Ctx.Deps.GameControllers.TimeController.Stopped = false;
            Ctx.Deps.EventManager.TriggerIllustrationEnded(id);
        }

        private void StartIllustration(PlayableDirector director)
        {
            // Recorded before anything else, so a save taken during playback stores this
            // director's name.
            this.activeDirector = director;
            BeforeAnyIllustration(director.name);
            director.gameObject.SetActive(true);
            director.Play();
        }

        private void StopIllustration(PlayableDirector director)
        {
            // Teardown and the end event come first, then the director is stopped and deactivated,
            // and activeDirector is cleared last.
            AfterAnyIllustration(director.name);
            director.Stop();
            director.gameObject.SetActive(false);
            this.activeDirector = null;
        }

        public void PauseIllustration()
        {
            if (this.activeDirector == null)
            {
                return;
            }
            // Pausing brings the UI back while the timeline holds; ResumeIllustration hides it
            // again.
            this.activeDirector.Pause();
            this.UiHider?.ShowUI();
        }

        public void ResumeIllustration()
        {
            if (this.activeDirector == null)
            {
                return;
            }
            this.activeDirector.Resume();
            this.UiHider?.HideUI();
        }

        public void StartOfficeIntroIllustration()
        {
            StartIllustration(OfficeIntroIllustrationTimeline);

            var brain = Ctx.Deps.MainCamera.GetComponent<CinemachineBrain>();
            // Camera blends become instant cuts for this illustration; StopOfficeIntroIllustration
            // then sets a one-second EaseIn default blend.
            brain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0.0f);

        }

        public void StopOfficeIntroIllustration()
        {
            StopIllustration(OfficeIntroIllustrationTimeline);

            var brain = Ctx.Deps.MainCamera.GetComponent<CinemachineBrain>();
            brain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseIn, 1.0f);
        }

        public void StartTrainArrivalIllustration()
        {
            StartIllustration(TrainArrivalIllustrationTimeline);
            // Intensity is pinned at 0.1, then DOTween reads its start value from Intensity and
            // writes each step through SetIntensityOverride, reaching 5 after 12 seconds.
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5.0f, 12.0f).Play();
        }

        public void StopTrainArrivalIllustration()
        {
            StopIllustration(TrainArrivalIllustrationTimeline);
            // Complete jumps the tween to its final value of 5 before Kill, and the override is
            // cleared afterwards.
            this.musicTween?.Complete();
            this.musicTween?.Kill();
            Ctx.Deps.MusicController.ClearIntensityOverride();
        }

        public void StartJozicWatchIllustration()
        {
            StartIllustration(JozicWatchIllustrationTimeline);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5.0f, 12.0f).Play();
        }

        public void StopJozicWatchIllustration()
        {
            StopIllustration(JozicWatchIllustrationTimeline);
            this.musicTween?.Complete();
            this.musicTween?.Kill();
            Ctx.Deps.MusicController.ClearIntensityOverride();
            // Ending this illustration through its Stop method also unlocks an achievement.
            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryPocketWatch);
        }

        public void StartCreditsIllustration()
        {
            StartIllustration(JozicCreditsIllustrationTimeline);
            // Switches the music track before the intensity ramp, which here lasts 70 seconds.
            Ctx.Deps.MusicController.PlayByName("From Wanderlust to Dawn", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5.0f, 70.0f).Play();
        }

        public void StopCreditsIllustration()
        {
            // Unlike the train arrival and watch Stop methods, this leaves the intensity override
            // set after the tween completes at 5; the same holds for the other track-switching
            // Stop methods.
            StopIllustration(JozicCreditsIllustrationTimeline);
            this.musicTween?.Complete();
            this.musicTween?.Kill();
        }

        public void StartJozicOutIllustration()
        {
            StartIllustration(JozicOutIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("Brittle Omens", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5.0f, 70.0f).Play();
        }

        public void StopJozicOutIllustration()
        {
            StopIllustration(JozicOutIllustrationTimeline);
            this.musicTween?.Complete();
            this.musicTween?.Kill();
        }

        public void StartJozicEndIllustration()
        {
            StartIllustration(JozicEndIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("By Passage", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5.0f, 70.0f).Play();
        }

        public void StopJozicEndIllustration()
        {
            StopIllustration(JozicEndIllustrationTimeline);
            this.musicTween?.Complete();
            this.musicTween?.Kill();
        }

        public void StartFullTrainsIllustration()
        {
            StartIllustration(FullTrainsIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("Lower Locus", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            // The ramp here takes 20 seconds instead of the 70 used by the other track-switching
            // illustrations.
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5.0f, 20.0f).Play();
        }

        public void StopFullTrainsIllustration()
        {
            // The chapter is told that the illustration ended before the shared teardown runs.
            Ctx.Deps.StoryController.GetChapter<StoryS8P5Chapter>().IllustrationEnded();
            StopIllustration(FullTrainsIllustrationTimeline);
            this.musicTween?.Complete();
            this.musicTween?.Kill();
        }

        /// <summary>
        /// These remaining public methods keep no state of their own; they forward to story
        /// chapters or narration while an illustration runs.
        /// </summary>
        public void RushHour()
        {
            Ctx.Deps.StoryController.GetChapter<StoryS8P5Chapter>().ContinueStory();
        }

        public void Hello()
        {
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("hello1"));
        }

        public void TrainArrivalCoffee()
        {
            Ctx.Deps.StoryController.GetChapter<BeforeFirstTrainChapter>().Coffee();
        }

        public void TrainArrivalContract()
        {
            Ctx.Deps.StoryController.GetChapter<BeforeFirstTrainChapter>().Contract();
            // Ends the music ramp at its final value and clears the override without stopping the
            // timeline.
            this.musicTween?.Complete();
            this.musicTween?.Kill();
            Ctx.Deps.MusicController.ClearIntensityOverride();
        }

        public void Stretch()
        {
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("stretch2_end").Immediately());
        }
    }
}
