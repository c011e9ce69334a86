/*
 * Drives a HUD button for a waiting train: the icon is tinted by the next station's sign and a
 * radial fill shows the timeout. UpdateInfo binds a train and decides whether the timeout is
 * shown. Each UI update recomputes the fill from the level's scoring model and the game clock, and
 * pulses with sound whenever the fill passes the next threshold. Pointer hover adds a temporary
 * tint and animation.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Train;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements
{
    public class WaitingTrainButton : AbstractUiView, IPointerEnterHandler, IPointerExitHandler, IFocusable
    {
        public Image TimeoutImage;
        public Image TimeoutCircle;
        public Image IconBackground;

        public StudioEventEmitter NotificationAudio;
        public StudioEventEmitter PulseAudio;

        private Train train;
        private bool showTimeout;

        private Sequence pulseAnimation;
        private Sequence hoverAnimation;
        /// <summary>
        /// False at first, so the first show is silent; OnHide sets it so the next show plays the
        /// notification once.
        /// </summary>
        private bool soundNotificationOnShow;

        /// <summary>
        /// Ascending fill levels that trigger a pulse. A fill capped at 1 never exceeds the final
        /// 100, so nextPulse stops there and never indexes past the array.
        /// </summary>
        private float[] pulseOnReach = { 0.01f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.85f, 0.9f, 0.92f, 0.94f, 0.96f, 0.98f, 100 };
        /// <summary>
        /// Index of the next threshold; -1 makes the next update search for the first threshold at
        /// or above the current fill.
        /// </summary>
        private int nextPulse = -1;

        protected override void Awake()
        {
            base.Awake();
            Color transparent = new Color(0, 0, 0, 0);
            // SetAutoKill(false) keeps both sequences alive after they finish so they can be
            // restarted for each pulse or hover. OnKill clears the field so OnDestroy's null
            // checks skip an already killed sequence.
            pulseAnimation = DOTween.Sequence().Append(TimeoutImage.transform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.4f).SetEase(Ease.InExpo)).Append(TimeoutCircle.transform.DOScale(new Vector3(5f, 5f, 5f), 1.5f).SetEase(Ease.OutQuint)).Join(TimeoutCircle.DOColor(transparent, 1.5f).SetEase(Ease.OutQuint)).Join(TimeoutImage.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack)).SetAutoKill(false).OnKill(() => pulseAnimation = null);
            hoverAnimation = DOTween.Sequence().Append(TimeoutImage.DOColor(Deps.Colors.DefaultColor, 0.5f).SetEase(Ease.InExpo)).Join(TimeoutImage.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.15f, 10, 1)).SetAutoKill(false).OnKill(() => hoverAnimation = null);
        }

        private void OnDestroy()
        {
            pulseAnimation?.Kill();
            hoverAnimation?.Kill();
        }

        protected override void OnShow()
        {
            base.OnShow();
            if (soundNotificationOnShow)
            {
                NotificationAudio.Play();
            }
            soundNotificationOnShow = false;
        }

        protected override void OnHide()
        {
            base.OnHide();
            soundNotificationOnShow = true;
        }

        /// <summary>
        /// The color is refreshed on every call, but the timeout settings and pulse progress reset
        /// only when a different train is bound.
        /// </summary>
        public void UpdateInfo(Train buttonTrain, bool showAcceptButtonTimeout)
        {
            SetDefaultColor();
            if (train == buttonTrain)
            {
                return;
            }
            train = buttonTrain;
            showTimeout = showAcceptButtonTimeout;
            TimeoutImage.enabled = showTimeout;
            nextPulse = 0;
        }

        private void SetDefaultColor()
        {
            if (train == null)
            {
                return;
            }
            var visit = train.NextStationVisitForDispatching();
            IconBackground.color = visit?.Station.StationSign?.DefaultColor ?? Deps.Colors.DefaultColor;
        }

        protected override void OnUiUpdate()
        {
            if (train == null || !showTimeout)
            {
                return;
            }

            float fill;

            // In rush hour the fill is the share of the enter timeout spent since the train
            // stopped moving, capped at 1; 30 s of a 120 s timeout gives 0.25.
            if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == Game.Level.ScoringModel.RushHour)
            {
                if (train.OnBoard)
                {
                    fill = 0;
                }
                else
                {
                    var timeout = Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout!.Value;
                    var timePassed = Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince!.Value;

                    fill = Math.Min((float)(timePassed.TotalSeconds / timeout.TotalSeconds), 1);
                }
            }
            else
            {
                if (train.OnBoard)
                {
                    fill = 0;
                }
                else if (train.IsPrototype && train.Contract.ContractType == ContractType.Tutorial)
                {
                    // Tutorial prototypes count down one minute from when the train stopped: with
                    // 45 s left the fill is 1 - 45/60 = 0.25, and once the minute is over the fill
                    // is 0.
                    var timePassed = (train.NotMovingSince!.Value + TimeSpan.FromMinutes(1)) - Deps.GameControllers.TimeController.CurrentTime;
                    fill = timePassed.TotalSeconds < 0 ? 0 : 1 - Math.Min((float)(timePassed.TotalSeconds / 60), 1);
                }
                else if (train.FirstScheduled.From < Deps.GameControllers.TimeController.CurrentTime)
                {
                    fill = 0;
                }
                else
                {
                    // Fills over the last 60 seconds before the first scheduled time: 20 s ahead
                    // gives 1 - 20/60 ≈ 0.67, and more than a minute ahead gives 0.
                    var timePassed = train.FirstScheduled.From - Deps.GameControllers.TimeController.CurrentTime;
                    fill = 1 - Math.Min((float)(timePassed.TotalSeconds / 60), 1);
                }
            }

            if (nextPulse == -1)
            {
                for (int i = 0; i < pulseOnReach.Length; i++)
                {
                    if (pulseOnReach[i] >= fill)
                    {
                        nextPulse = i;
                        break;
                    }
                }
            }
            else
            {
                // At most one threshold is passed per update, so a jump pulses on consecutive
                // updates. With nextPulse 0 and fill 0.15, one update pulses and moves to 0.1, and
                // the next pulses again and stops at 0.2.
                if (fill > pulseOnReach[nextPulse])
                {
                    PulseAnimation(fill);
                    nextPulse++;
                }
            }

            TimeoutImage.fillAmount = fill;
        }

        private void PulseAnimation(float percentage)
        {
            pulseAnimation.Restart();
            // The current fill is passed as the sound event's pitch parameter.
            PulseAudio.SetParameter("pitch", percentage);
            PulseAudio.Play();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Color hoverColor = IconBackground.color;
            // The tint is added to the current color; OnPointerExit removes it by recomputing the
            // default color rather than subtracting.
            hoverColor += Deps.Colors.HoverColorAdjustment;
            IconBackground.color = hoverColor;
            hoverAnimation.Restart();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetDefaultColor();
            hoverAnimation.Rewind();
        }

        public Bounds GetBounds() => new Bounds(IconBackground.rectTransform.position, IconBackground.rectTransform.sizeDelta);
    }
}
