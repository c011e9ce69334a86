/*
 * Asks the player to confirm a UI scale change within 20 seconds and keeps the scale that was in
 * effect before it. Show stores that scale and the Options instance and restarts the countdown.
 * Yes keeps the new scale, while No or the countdown running out reapplies the stored one, and
 * both paths then refresh the options and hide. Awake fills a reminder text with the current
 * binding of the reset-UI-scale action.
 */
using System.Collections;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Hud.Modals
{
    public class UIScaleConfigurationModal : AbstractModal
    {
        private float previousScale;
        private Options options;
        
        public TextMeshProUGUI CountdownText;
        public TextMeshProUGUI KeybindReminderText;
        public CachedLocalizedString LsKeybindReminder;
        
        private Coroutine countDownCoroutine;

        protected override void Awake()
        {
            base.Awake();
            LsKeybindReminder.FillLocalizedString(s => KeybindReminderText.text = StringUtils.ReplaceHighlight(s), Ctx.Deps.InputActions.UiControls.ResetUIScale.GetBindingDisplayString());
        }

        public void Show(Options options, float currentScale)
        {
            this.options = options;
            previousScale = currentScale;
            Show();
            // Stops any countdown from an earlier Show so only one runs.
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            countDownCoroutine = StartCoroutine(Countdown());
        }

        private IEnumerator Countdown()
        {
            // Displays 20 down to 1, one per second, and then reverts the scale.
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
            // Unlike the resolution modal, the refresh runs in the same frame as restoring the
            // previous value.
            Options.ApplyUIScale(previousScale);
            options.RefreshSettings();
            Hide();
        }
    }
}
