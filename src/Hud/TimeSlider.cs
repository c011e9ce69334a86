/*
 * Keeps an hour-and-minute time of day for a HUD control. Buttons step the hour, a slider holds
 * the minutes, and a text field lets the player type the time directly. Every change goes through
 * UpdateText, which redraws the "HH:MM" label and pushes the minutes back into the slider. When a
 * level is loaded, UpdateText also stores both values in PlayerPrefs under keys built from that
 * level's Uuid. TimeClicked swaps the label for the input field, and TimeEditEnded parses the
 * typed digits and swaps back.
 */
using System;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class TimeSlider : MonoBehaviour
    {
        public TextMeshProUGUI CurrentTime;
        public TMP_InputField TimeInput;
        public Slider Slider;
        /// <summary>
        /// Starts at 08:00 whenever the component is created; nothing in this class reads the
        /// stored PlayerPrefs values back.
        /// </summary>
        int currentHour = 8;
        int currentMinutes;

        private void OnEnable()
        {
            UpdateText();
            TimeInput.gameObject.SetActive(false);
            CurrentTime.gameObject.SetActive(true);
        }

        public void SliderUpdated()
        {
            currentMinutes = (int) Slider.value;
            UpdateText();
        }

        void UpdateText()
        {
            // D2 pads to two digits, so hour 8 and minute 5 show as "08:05".
            CurrentTime.text = string.Format("{0:D2}:{1:D2}", currentHour, currentMinutes);
            // Writing the slider here keeps it in step when the minutes come from typed input or
            // SetCurrentTime, not only from the slider itself.
            Slider.value = currentMinutes;

            // Without a current level there is no Uuid for the keys, so the label updates but
            // nothing is stored.
            if(Ctx.Deps.LevelController.CurrentLevel == null)
                return;
            string PrefKeyHour = $"currentHour_{Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid}";
            string PrefKeyMinutes = $"currentMinutes_{Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid}";
            PlayerPrefs.SetInt(PrefKeyHour, currentHour);
            PlayerPrefs.SetInt(PrefKeyMinutes, currentMinutes);
        }

        public void PrevClicked()
        {
            if (currentHour == 0)
            {
                currentHour = 23;
            }
            else
            {
                currentHour--;
            }

            UpdateText();
        }

        public void TimeClicked()
        {
            // Stripping the colon leaves bare digits such as "0805". TimeEditEnded reads the last
            // two digits as minutes and anything before them as the hour.
            TimeInput.text = CurrentTime.text.Replace(":", "");
            TimeInput.gameObject.SetActive(true);
            CurrentTime.gameObject.SetActive(false);
            TimeInput.Select();
            TimeInput.ActivateInputField();
        }

        public void TimeEditEnded()
        {
            int inputLentgh = TimeInput.text.Length;
            if (inputLentgh <= 4)
            {
                int parsedHour = currentHour;
                int parsedMinute = currentMinutes;

                // Minutes come from the last two characters, or from the whole text when it is
                // shorter than that. For "945" this is "45", and for "7" it is "7"; empty text
                // fails to parse.
                bool result = int.TryParse(TimeInput.text.Substring(inputLentgh - 2 >= 0 ? inputLentgh - 2 : 0, Math.Min(2, inputLentgh)), out parsedMinute);

                // Only text longer than two characters carries an hour, so for "945" the hour part
                // is "9". With two or fewer characters the previous hour is kept.
                if (result && inputLentgh > 2)
                    result &= int.TryParse(TimeInput.text.Substring(0, inputLentgh - 2), out parsedHour);

                // Only the upper bound is clamped, so "2575" becomes 23:59.
                if (parsedHour > 23)
                    parsedHour = 23;

                if (parsedMinute > 59)
                    parsedMinute = 59;

                // After a failed parse, or text longer than four characters, the old time stays,
                // but the label is still restored and redrawn below.
                if (result)
                {
                    currentHour = parsedHour;
                    currentMinutes = parsedMinute;
                    Slider.value = parsedMinute;
                }
            }

            TimeInput.gameObject.SetActive(false);
            CurrentTime.gameObject.SetActive(true);
            UpdateText();
        }

        public void NextClicked()
        {
            if (currentHour == 23)
            {
                currentHour = 0;
            }
            else
            {
                currentHour++;
            }

            UpdateText();
        }

        public void PrevMinute()
        {
            // The tolerance compares the slider's float value. At the minimum, stepping back moves
            // to the previous hour at the slider's maximum, so with a 0–59 slider 08:00 becomes
            // 07:59.
            if (Math.Abs(Slider.value - Slider.minValue) < 0.01)
            {
                PrevClicked();
                Slider.value = Slider.maxValue;
            }
            else
            {
                Slider.value--;
            }

            SliderUpdated();
        }

        public void NextMinute()
        {
            // Mirror of PrevMinute: at the maximum the hour advances and the minutes wrap to the
            // slider's minimum, so 07:59 becomes 08:00.
            if (Math.Abs(Slider.value - Slider.maxValue) < 0.01)
            {
                NextClicked();
                Slider.value = Slider.minValue;
            }
            else
            {
                Slider.value++;
            }

            SliderUpdated();
        }

        public TimeSpan GetCurrentTime()
        {
            return new TimeSpan(currentHour, currentMinutes, 0);
        }

        public void SetCurrentTime(int newCurrentHour, int newCurrentMinutes)
        {
            currentHour = newCurrentHour;
            currentMinutes = newCurrentMinutes;
            UpdateText();
        }
    }
}
