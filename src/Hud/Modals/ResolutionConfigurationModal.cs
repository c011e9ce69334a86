/*
 * Asks the player to confirm a resolution change within 20 seconds and keeps the resolution and
 * full-screen mode that were current before it. Show stores those values and restarts the
 * countdown. Yes keeps the new settings, while No or the countdown running out restores the stored
 * ones. Both paths refresh the Options passed to Show and then hide the modal.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class ResolutionConfigurationModal : AbstractModal
    {
        private Resolution previousResolution;
        private FullScreenMode previousFullScreenMode;
        private Options options;

        public TextMeshProUGUI CountdownText;
        private Coroutine countDownCoroutine;

        public void Show(Options options, Resolution currentResolution, FullScreenMode currentFullScreenMode)
        {
            this.options = options;
            previousResolution = currentResolution;
            previousFullScreenMode = currentFullScreenMode;
            Show();
            // Stops a countdown left from an earlier Show so two cannot run at once.
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            countDownCoroutine = StartCoroutine(Countdown());
        }

        private IEnumerator Countdown()
        {
            // Displays 20 down to 1, one per second; one second after showing 1, the change is
            // reverted.
            int time = 20;
            while (time > 0)
            {
                CountdownText.text = time.ToString();
                yield return new WaitForSeconds(1);
                time--;
            }

            NoClicked();
        }

        public void YesClicked()
        {
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            options.RefreshSettings();
            Hide();
        }

        public void NoClicked()
        {
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            Options.SetResolution(previousResolution, previousFullScreenMode);
            StartCoroutine(RefreshSettingsAfterUpdate());
        }

        private IEnumerator RefreshSettingsAfterUpdate()
        {
            // Refreshing and hiding wait one frame after the resolution is restored instead of
            // running in the same frame.
            yield return null;
            options.RefreshSettings();
            Hide();
        }
    }
}
