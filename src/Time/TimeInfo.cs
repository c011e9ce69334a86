/*
 * Shows the game clock and speed buttons in the HUD and turns player input into speed changes on
 * the time controller. Keyboard actions are bound in Awake and released in OnDestroy; their
 * handlers and the public Set methods call the controller and play a button sound. OnUiUpdate
 * polls the controller on each UI update. It writes the clock text and picks the running or
 * stopped icon. When the effective multiplier changes, it highlights the matching button and
 * passes the value to an FMOD global parameter. On rush-hour levels the text shows real play time,
 * and a flip-clock countdown replaces it while the wave score animates.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using FMODUnity;
using FMOD.Studio;
using Game.Hud.Score;
using Game.Controller;
using Utils;
using Game.Achievements;

namespace Game.Time {
    public class TimeInfo : AbstractUiView {
        const string StoppedTime = "\uF28D";
        const string RunningTime = "\uF017";

        public BenchmarkTimePanel BenchmarkTimePanel;
        public TimeFlipper TimeFlipper;
        public GameObject NormalTime;

        [Header("Time buttons")]

        public TimeButton NormalButton;
        public StudioEventEmitter NormalButtonSound;

        public TimeButton Fast5Button;
        public StudioEventEmitter Fast5ButtonSound;

        public TimeButton Fast15Button;
        public StudioEventEmitter Fast15ButtonSound;

        public TimeButton Fast25Button;
        public StudioEventEmitter Fast25ButtonSound;

        public TimeButton PauseButton;
        public StudioEventEmitter PauseButtonSound;

        [Header("Current time")]
        public TextMeshProUGUI TimeText;
        public TextMeshProUGUI TimeIcon;

        private TimeSpan startOfTime = TimeSpan.Zero;
        /// <summary>
        /// -1 matches no multiplier, so the first OnUiUpdate always highlights a button and sets
        /// the audio parameter.
        /// </summary>
        private int lastMultiplier = -1;
        private TimeButton[] allButtons;
        private PARAMETER_ID multiplierParamId;
        /// <summary>
        /// True while the flip-clock animation is on screen; it lets the start and end steps run
        /// once per animation.
        /// </summary>
        private bool animatedTimeWasLastShown = false;

        protected override void Awake() {
            base.Awake();
            // DeselectAll walks this array, so every button must be listed here.
            allButtons = new TimeButton[] { PauseButton, NormalButton, Fast5Button, Fast15Button, Fast25Button };

            // This only highlights the normal button; the controller's speed is not changed here.
            if (NormalButton != null)
            {
                TimeNormal();
            }
            Deps.InputActions.TimeControls.Time5.Enable();

            Deps.InputActions.TimeControls.TimeZeroToggle.performed += OnToggleTimeZero;
            Deps.InputActions.TimeControls.TimeNormal.performed += OnTimeNormal;
            Deps.InputActions.TimeControls.Time5.performed += OnTime5;
            Deps.InputActions.TimeControls.Time15.performed += OnTime15;
            Deps.InputActions.TimeControls.Time25.performed += OnTime25;
        }

        /// <summary>
        /// Removes each handler added in Awake so the shared input actions stop calling into a
        /// destroyed view.
        /// </summary>
        private void OnDestroy() {
            Deps.InputActions.TimeControls.Time5.Disable();

            Deps.InputActions.TimeControls.TimeZeroToggle.performed -= OnToggleTimeZero;
            Deps.InputActions.TimeControls.TimeNormal.performed -= OnTimeNormal;
            Deps.InputActions.TimeControls.Time5.performed -= OnTime5;
            Deps.InputActions.TimeControls.Time15.performed -= OnTime15;
            Deps.InputActions.TimeControls.Time25.performed -= OnTime25;
        }

        private void OnToggleTimeZero(InputAction.CallbackContext callbackContext) {
            if (CheckInput()) return;
            // The sound is chosen from the speed before the toggle: leaving a running speed plays
            // the pause sound, and leaving zero plays the normal sound.
            if (Deps.GameControllers.TimeController.TimeMultiplier != 0) {
                TimePauseSound();
            } else {
                TimeNormalSound();
            }
            Deps.GameControllers.TimeController.ToggleTimeZero();
        }

        /// <summary>
        /// Key handlers change only the controller and play the sound; the highlighted button
        /// follows on the next OnUiUpdate, when it sees the new multiplier.
        /// </summary>
        private void OnTimeNormal(InputAction.CallbackContext callbackContext) {
            if (CheckInput()) return;
            Deps.GameControllers.TimeController.TimeNormal();
            TimeNormalSound();
        }

        private void OnTime5(InputAction.CallbackContext callbackContext) {
            if (CheckInput()) return;
            Deps.GameControllers.TimeController.Time5();
            Time5Sound();
        }

        private void OnTime15(InputAction.CallbackContext callbackContext) {
            if (CheckInput()) return;
            Deps.GameControllers.TimeController.Time15();
            Time15Sound();
        }

        private void OnTime25(InputAction.CallbackContext callbackContext) {
            if (CheckInput()) return;
            Deps.GameControllers.TimeController.Time25();
            Time25Sound();
        }

        /// <summary>
        /// Returns true when a text input box has focus, so keys typed there do not change the
        /// speed.
        /// </summary>
        private bool CheckInput() {
            if (InputControl.InputController.IsInputBoxFocused()) return true;
            return false;
        }

        protected override void OnUiUpdate()
        {
            // A null current level yields null here, which is not RushHour, so the normal clock is
            // shown.
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Level.ScoringModel.RushHour)
            {
                if (Deps.WavesScore.AnimationInProgress)
                {
                    if (!animatedTimeWasLastShown)
                    {
                        // Example: with AnimatedTime 00:40:00 the digits are set to 00:20:00,
                        // single-flip to 00:40:00 as the custom start, then count down to
                        // 00:00:00.
                        TimeFlipper.InitTimeFlipper(System.TimeSpan.FromHours(1) - Deps.WavesScore.AnimatedTime);
                        NormalTime.SetActiveWithCheck(false);
                        TimeFlipper.gameObject.SetActiveWithCheck(true);
                        StartCoroutine(TimeFlipper.FlipToTime(TimeSpan.Zero, false, DigitFlipper.DigitAnimationStyle.EnumerateDown, Deps.WavesScore.AnimatedTime));
                    }
                    // Setting the flag after the first frame keeps the countdown from restarting
                    // while the score animation continues.
                    animatedTimeWasLastShown = true;
                }
                else
                {
                    SetTime(Deps.GameControllers.TimeController.RealPlayTime);

                    // Restores the text clock once, on the first update after the animation ends.
                    if (animatedTimeWasLastShown)
                    {
                        NormalTime.SetActiveWithCheck(true);
                        TimeFlipper.gameObject.SetActiveWithCheck(false);
                    }
                        
                    animatedTimeWasLastShown = false;
                }
            }
            else
            {
                // Days are dropped so the clock repeats each day. A negative time such as
                // -01:30:00 gets a day added and reads 22:30:00.
                var time = new System.TimeSpan(
                    Deps.GameControllers.TimeController.CurrentTime.Hours,
                    Deps.GameControllers.TimeController.CurrentTime.Minutes,
                    Deps.GameControllers.TimeController.CurrentTime.Seconds);
                time = time < TimeSpan.Zero ? time.Add(TimeSpan.FromDays(1)) : time;
                SetTime(time);
            }

            TimeIcon.text = Deps.GameControllers.TimeController.IsTimeRunning() ? RunningTime : StoppedTime;

            // Changes in the effective multiplier come through here, including those caused by
            // Paused, Stopped or the speed cap.
            if (lastMultiplier != Deps.GameControllers.TimeController.TimeMultiplier)
            {
                switch (Deps.GameControllers.TimeController.TimeMultiplier)
                {
                    case 0:
                        TimePause();
                        break;
                    case 1:
                        TimeNormal();
                        break;
                    case 5:
                        Time5();
                        break;
                    case 15:
                        Time15();
                        break;
                    case 25:
                        Time25();
                        break;
                    // Any other value, such as a cap not listed here, highlights the normal
                    // button.
                    default:
                        TimeNormal();
                        break;
                }

                lastMultiplier = Deps.GameControllers.TimeController.TimeMultiplier;
                // The parameter gets the effective value, so it is 0 while paused or stopped.
                RuntimeManager.StudioSystem.setParameterByName("time_multiplier", lastMultiplier);
            }
        }

        public void SetTime(TimeSpan currentTimeOfDay) {
            // startOfTime is taken from the first call while it is still zero; a zero argument
            // leaves it zero, so a later call can set it.
            if (startOfTime.CompareTo(TimeSpan.Zero) == 0)
                startOfTime = currentTimeOfDay;

            TimeText.text = StringUtils.TimeHHMMSS(currentTimeOfDay);
        }

        private void DeselectAll()
        {
            // Clearing every button before selecting one keeps a single button highlighted.
            foreach(TimeButton button in allButtons)
            {
                button.Deselect();
            }
        }


        // NORMAL

        public void TimeNormalSet()
        {
            // ResumeTime comes first because the controller ignores speed changes while Paused.
            // The button is highlighted at once rather than waiting for OnUiUpdate.
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.TimeNormal();
            TimeNormal();
            TimeNormalSound();
        }

        public void TimeNormal()
        {
            DeselectAll();
            NormalButton.Select();
        }


        private void TimeNormalSound()
        {
            NormalButtonSound.Play();
        }


        // FAST 5

        public void Time5Set()
        {
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.Time5();
            Time5();
            Time5Sound();
        }

        public void Time5()
        {
            DeselectAll();
            Fast5Button.Select();
        }

        private void Time5Sound()
        {
            Fast5ButtonSound.Play();
        }


        // FAST 15

        public void Time15Set()
        {
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.Time15();
            Time15();
            Time15Sound();
        }

        public void Time15()
        {
            DeselectAll();
            Fast15Button.Select();
        }

        private void Time15Sound()
        {
            Fast15ButtonSound.Play();
        }


        // FAST 25

        public void Time25Set()
        {
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.Time25();
            Time25();
            Time25Sound();
        }

        public void Time25()
        {
            DeselectAll();
            Fast25Button.Select();
        }

        private void Time25Sound()
        {
            Fast25ButtonSound.Play();
        }


        // PAUSE

        public void TimePauseSet()
        {
            // TimeZero is ignored while Paused, so a paused game is only resumed here, with no
            // sound; otherwise the speed goes to zero. In both cases the highlight follows in
            // OnUiUpdate.
            if (Deps.GameControllers.TimeController.Paused)
            {
                Deps.GameControllers.TimeController.ResumeTime();
            }
            else
            {
                Deps.GameControllers.TimeController.TimeZero();
                TimePauseSound();
            }
        }

        public void TimePause()
        {
            DeselectAll();
            PauseButton.Select();
        }
        
        private void TimePauseSound()
        {
            PauseButtonSound.Play();
        }
    }
}
