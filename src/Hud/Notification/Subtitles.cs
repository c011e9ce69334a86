/*
 * Shows the narration line that is playing now on a separate canvas and slides the text up while
 * an illustration is showing. Update polls the NarrationController every frame, while the subtitle
 * setting is cached and refreshed only when settings change. Event handlers are added in Awake and
 * removed in OnDestroy.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class Subtitles : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Canvas Canvas;

        private RectTransform rectTransform;
        /// <summary>
        /// Captured in Awake so IllustrationEnded can tween back to the original position.
        /// </summary>
        private Vector3 defaultAnchoredPosition;
        private bool subtitlesEnabled;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            Text.text = "";
            defaultAnchoredPosition = rectTransform.anchoredPosition;

            // Hidden until Update finds both the setting on and a line playing.
            Canvas.enabled = false;

            Context.Ctx.Deps.EventManager.IllustrationStarted += IllustrationStarted;
            Context.Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;

            Context.Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            // The SettingsChanged event only reports later changes, so the current value is read
            // once here.
            UpdateSettings();
        }

        private void OnDestroy()
        {
            Context.Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            Context.Ctx.Deps.EventManager.IllustrationStarted -= IllustrationStarted;
            Context.Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
        }

        private void Update()
        {
            bool hasSubtitles = Context.Ctx.Deps.NarrationController.SubtitlesForPlayingNow != null;
            Canvas.enabled = subtitlesEnabled && hasSubtitles;

            // With no line playing, the old text is kept but stays hidden because the canvas is
            // off.
            if(!hasSubtitles)
                return;

            Text.text = Context.Ctx.Deps.NarrationController.SubtitlesForPlayingNow;
        }

        private void UpdateSettings()
        {
            subtitlesEnabled = PlayerSettings.GetSubtitlesEnabled();
        }

        private void IllustrationStarted(string id = "")
        {
            // Tweens y to 10 over 0.5 seconds and keeps x and z unchanged.
            rectTransform.DOAnchorPos(new Vector3(defaultAnchoredPosition.x, 10, defaultAnchoredPosition.z), 0.5f).Play();
        }

        private void IllustrationEnded(string id = "")
        {
            rectTransform.DOAnchorPos(new Vector3(defaultAnchoredPosition.x, defaultAnchoredPosition.y, defaultAnchoredPosition.z), 0.5f).Play();
        }
    }
}
