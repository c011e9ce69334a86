/*
 * Drives three screen overlays with DOTween: a fade overlay that blocks input behind modal UI and,
 * in Play mode, stops game time; a transition overlay whose image and text fade and zoom; and a
 * blur overlay that animates a post-processing volume's weight together with the image's alpha.
 * Awake fills in missing references by scene tag, builds the reusable blur sequences and
 * subscribes to level-failed and board-cleared events, both of which hide the blur. Hiding the
 * fade overlay depends on open modal counts and the pause controller's state, and restores the
 * time-stopped flag saved when it was first shown.
 */
using DG.Tweening;
using Game.Context;
using Game.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class OverlayController : AbstractController, IOverlayController
    {
        public enum OverlayType
        {
            None,
            Fade,
            Blur
        }

        private readonly float defaultFontSize = 80;
        private readonly float zoomedFontSize = 100;

        /// <summary>
        /// Duration of the blur hide sequence. The show sequence instead lasts twice the fadeTime
        /// passed to CreateSequences, which is 2 seconds by default.
        /// </summary>
        private readonly float scoreOverlayHideFadeTime = 0.5f;

        [Header("Fade Overlay")]
        public Image FadeOverlay;
        public GraphicRaycaster FadeOverlayRaycaster;


        [Header("Transition Overlay")]
        public Image TransitionOverlay;
        public TMP_Text TransitionOverlayText;

        private readonly float scoreOverlayBackgroundAlpha = 0.7f;

        /// <summary>
        /// Volume weight the blur starts from when shown and returns to when hidden. A show tweens
        /// the weight from 0.85 to 1, and a hide tweens it from 1 back to 0.85 before the volume is
        /// disabled.
        /// </summary>
        private readonly float scoreOverlayBackgroundBlurMin = 0.85f;

        [Header("Blur Overlay")]
        public Image BlurOverlay;

        public UnityEngine.Rendering.Volume BlurVolume;

        public GraphicRaycaster BlurOverlayRaycaster;
        /// <summary>
        /// Both sequences are built with auto-kill off so Restart can replay them, and their OnKill
        /// handlers null these fields.
        /// </summary>
        private Sequence showBlurOverlaySequence;
        private Sequence hideBlurOverlaySequence;

        /// <summary>
        /// Set as soon as FadeIn starts its tween, not when the tween finishes.
        /// </summary>
        private bool fadedIn = false;
        private bool textFadedIn = false;

        /// <summary>
        /// Time controller's Stopped value, captured on the first ShowOverlay in Play mode and put
        /// back by HideOverlay.
        /// </summary>
        private bool stoppedBeforeOverlay = false;

        protected override void Awake()
        {
            base.Awake();

            // References left unassigned in the inspector are looked up by tag. If no tagged
            // object exists they stay null, and ShowOverlay and HideOverlay then return early.
            if (FadeOverlay == null || FadeOverlayRaycaster == null)
            {
                var fadeOverlayGO = GameObject.FindGameObjectWithTag("Overlay");
                if (fadeOverlayGO != null)
                {
                    FadeOverlay = fadeOverlayGO.GetComponent<Image>();
                    FadeOverlayRaycaster = fadeOverlayGO.GetComponent<GraphicRaycaster>();
                }
            }
            if (TransitionOverlay == null || TransitionOverlayText == null)
            {
                var transitionOverlayGO = GameObject.FindGameObjectWithTag("OverlayTransition");
                if (transitionOverlayGO != null)
                {
                    TransitionOverlay = transitionOverlayGO.GetComponent<Image>();
                    TransitionOverlayText = transitionOverlayGO.GetComponentInChildren<TMP_Text>();
                }
            }

            if (BlurOverlay != null)
            {
                CreateSequences();
                Deps.EventManager.StartListening(Deps.EventManager.LevelFailed, OnLevelFailed);
                Deps.EventManager.BoardCleared += OnBoardCleared;
            }

            HideOverlay();
            // The transition image starts enabled with its text hidden. FadeOut is what fades it
            // to transparent and disables it.
            if (TransitionOverlay != null)
            {
                TransitionOverlay.enabled = true;
                TransitionOverlayText.enabled = false;
            }
        }
        void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelFailed, OnLevelFailed);
            Deps.EventManager.BoardCleared -= OnBoardCleared;
        }

        private void OnBoardCleared()
        {
            CreateSequences();
            HideBlurOverlay();
        }

        private void OnLevelFailed(object[] args)
        {
            HideBlurOverlay();
        }

        public void ShowBlurOverlay()
        {
            showBlurOverlaySequence.Restart();
            Ctx.Deps.MusicController.SetReverb(1);
        }
        public void HideBlurOverlay()
        {
            // An unfinished show is jumped to its end first, so its tweens stop driving the alpha
            // and weight before the hide animates them back down.
            if (showBlurOverlaySequence.IsActive())
            {
                showBlurOverlaySequence.Complete();
            }
            hideBlurOverlaySequence.Restart();
            Ctx.Deps.MusicController?.SetReverb(0);
        }

        /// <summary>
        /// The show sequence's opening callback finishes pending tweens on the image, snaps its
        /// alpha to 0, and enables the image, raycaster and volume at the minimum weight. It then
        /// tweens weight to 1 and alpha to 0.7 in parallel. The hide sequence fades both back in
        /// parallel, then disables the image and volume.
        /// </summary>
        private void CreateSequences(float fadeTime = 1f)
        {
            showBlurOverlaySequence = DOTween.Sequence()
              .PrependCallback(() =>
              {
              BlurOverlay.DOComplete();
                  BlurOverlay.DOFade(0, 0).Play();
                  BlurOverlay.enabled = true;
                  BlurVolume.weight = scoreOverlayBackgroundBlurMin;
                  BlurVolume.enabled = true;
                  BlurOverlayRaycaster.enabled = false;
                  BlurOverlayRaycaster.enabled = true;
              })
              .Append(DOTween.To(
                  () => BlurVolume.weight,
                  value => BlurVolume.weight = value,
                  1,
                  fadeTime * 2)
              .SetEase(Ease.InOutQuad))
              .Join(
                  BlurOverlay.DOFade(scoreOverlayBackgroundAlpha, fadeTime * 2)
                      .SetEase(Ease.InOutQuad)
              )
              .SetAutoKill(false)
              .OnKill(() =>
              {
                  showBlurOverlaySequence = null;
              });
            hideBlurOverlaySequence = DOTween.Sequence()
              .Join(DOTween.Sequence()
                  .Join(BlurOverlay.DOFade(0, scoreOverlayHideFadeTime))
                  .Join(DOTween.To(
                      () => BlurVolume.weight,
                      value => BlurVolume.weight = value,
                      scoreOverlayBackgroundBlurMin,
                      scoreOverlayHideFadeTime)
                  .SetEase(Ease.InOutQuad)))
              .AppendCallback(() =>
              {
                  BlurOverlay.enabled = false;
                  BlurVolume.enabled = false;
              })
              .SetAutoKill(false)
              .OnKill(() =>
              {
                  hideBlurOverlaySequence = null;
              });
        }

        public void ShowOverlay()
        {
            if (FadeOverlay == null || FadeOverlayRaycaster == null)
            {
                return;
            }

            // Time state is recorded only when the overlay goes from hidden to shown. A second
            // ShowOverlay while already shown therefore does not overwrite the saved value with
            // true.
            if (Ctx.Deps.CurrentMode == GameMode.Play && FadeOverlay.enabled == false)
            {
                stoppedBeforeOverlay = Deps.GameControllers.TimeController.Stopped;
                Deps.GameControllers.TimeController.Stopped = true;
            }
            FadeOverlay.enabled = true;
            FadeOverlayRaycaster.enabled = false;
            FadeOverlayRaycaster.enabled = true;
        }

        public void HideOverlay()
        {
            if (FadeOverlay == null)
            {
                return;
            }
            // In Play mode the overlay stays up, and time stays stopped, while any fade-overlay
            // modal is open or the pause menu reports itself shown. The pause menu clears that
            // flag before calling here.
            if (Ctx.Deps.CurrentMode == GameMode.Play)
            {
                if (Deps.GameControllers.ModalDialog.ModalsWithFadeOverlayOpenCount() > 0 || Deps.GameControllers.PauseController.IsShown())
                {
                    return;
                }
                Deps.GameControllers.TimeController.Stopped = stoppedBeforeOverlay;
            }
            else if (Ctx.Deps.CurrentMode == GameMode.Menu)
            {
                // In the menu the check is for more than one open fade-overlay modal, so the
                // overlay is still hidden while exactly one is counted.
                if (Deps.MenuController.ModalDialog.ModalsWithFadeOverlayOpenCount() > 1)
                {
                    return;
                }
            }

            FadeOverlay.enabled = false;
        }

        public bool IsFaded()
        {
            return fadedIn;
        }

        /// <summary>
        /// Completing first snaps any running fade on the transition image to its end value, so a
        /// new fade never starts mid-way.
        /// </summary>
        public void FadeIn(float fadeTime = 0.5f, TweenCallback onComplete = null)
        {
            TransitionOverlay.DOComplete();
            TransitionOverlay.enabled = true;
            var fadeInSequence = TransitionOverlay.DOFade(1, fadeTime);
            if (onComplete != null)
            {
                fadeInSequence.OnComplete(onComplete);
            }

            fadeInSequence.Play();

            fadedIn = true;
        }

        public void FadeOut(float fadeTime = 0.5f)
        {
            TransitionOverlay.DOComplete();
            HideTransitionText();
            // The image is disabled only once the fade to 0 completes, so it keeps covering the
            // screen during the fade.
            TransitionOverlay.DOFade(0, fadeTime).OnComplete(() => { TransitionOverlay.enabled = false; }).Play();
            fadedIn = false;
        }

        /// <summary>
        /// If the text is already up only the string changes; otherwise it fades in at the default
        /// size. Either way the font size then tweens from 80 to 100 over zoomTime, which is 0.5
        /// seconds by default.
        /// </summary>
        public void SlowZoomText(string text, float zoomTime = 0.50f, float fadeTime = 0.50f)
        {
            if (textFadedIn)
            {
                TransitionOverlayText.text = text;
            }
            else
            {
                ShowTransitionText(text, fadeTime);
            }
            DOTween.Complete(TransitionOverlayText.fontSize);
            DOTween.To(x => TransitionOverlayText.fontSize = x, defaultFontSize, zoomedFontSize, zoomTime).Play();
        }

        public void ShowTransitionText(string text, float fadeTime = 0.50f)
        {
            TransitionOverlayText.DOComplete();
            TransitionOverlayText.fontSize = defaultFontSize;
            TransitionOverlayText.text = text;
            TransitionOverlayText.enabled = true;
            TransitionOverlayText.DOFade(1, fadeTime).Play();
            textFadedIn = true;
        }
        public void HideTransitionText(float fadeTime = 0.50f)
        {
            TransitionOverlayText.DOComplete();
            TransitionOverlayText.DOFade(0, fadeTime).OnComplete(() => { TransitionOverlayText.enabled = false; }).Play();
            textFadedIn = false;
        }

        /// <summary>
        /// The screen still fades to opaque, but fadedIn is reset right after, so IsFaded reports
        /// false.
        /// </summary>
        public void Clear()
        {
            FadeIn();
            fadedIn = false;
        }

        private void OnDestroy()
        {
            // The blur sequences are created with auto-kill off, so they stay alive until they are
            // killed here.
            showBlurOverlaySequence?.Kill();
            hideBlurOverlaySequence?.Kill();
        }
    }
}
