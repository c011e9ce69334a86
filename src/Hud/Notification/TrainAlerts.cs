/*
 * Shows one train's HUD alert when that train starts braking for a signal, waits at a signal, or
 * arrives at its next scheduled station. The alert is a pulsing ring over the train while the
 * train is in view, or a pointer held at the screen border while it is out of view. Event handlers
 * choose the alert type and call ShowAlert, which checks the per-type setting and waits one frame
 * in ShowAlertLate before picking the on-screen or off-screen form. OnUiUpdate then keeps the
 * alert in place, switches form when visibility changes, and replays the pulse at growing
 * intervals. activeAlert, activeDisabledAlert and onScreen are the state shared by all of these
 * paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Controller;
using Game.Hud.Notification;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Linq = System.Linq.Enumerable;

namespace Game.Hud.Notification
{
    /// <summary>
    /// The train event handlers and OnUiUpdate do nothing until Init has set the train.
    /// </summary>
    public class TrainAlerts: AbstractUiView
    {
        [Header("Objects changing visibility or position")]
        public Canvas AlertOnScreen;
        public Canvas AlertOffScreen;
        public CanvasScaler AlertOffScreenScaler;
        public RectTransform AlertOnScreenRect;
        public RectTransform AlertOffScreenRect;
        public RectTransform AlertOffScreenPointerRect;
        
        [Header("Animated elements")]
        public Image AlertOnScreenRing;
        public Image AlertOnScreenRingShadow;
        public Image AlertOnScreenColoredRing;
        public Image AlertOnScreenArrow;
        public Image AlertOnScreenBackground;
        public Image AlertOffScreenRing;
        public Image AlertOffScreenRingShadow;
        public Image AlertOffScreenColoredRing;
        public Image AlertOffScreenArrow;
        public Image AlertOffScreenBackground;
        
        [Header("Alert type indicators")]
        public GameObject OffScreenIconBraking;
        public GameObject OffScreenIconWaitingOnSignal;
        public GameObject OffScreenIconNewArrival;
        public GameObject OnScreenIconBraking;
        public GameObject OnScreenIconWaitingOnSignal;
        public GameObject OnScreenIconNewArrival;
        
        [Header("Audio")]
        public EventReference BrakingAlertClip;
        public EventReference StoppedAlertClip;
        public EventReference ArrivedAlertClip;

        [Header("Alert colors")] 
        public Color BrakingAlertColor;
        public Color StoppedAlertColor;
        public Color ArrivedAlertColor;
        public Color AlertShadowColor;

        // Constants
        private Color alphaColor = new Color(0,0,0,0);
        /// <summary>
        /// Local offset of the on-screen alert inside its parent, used whenever no position
        /// override is set.
        /// </summary>
        private Vector3 defaultOnScreenAlertPosition = new Vector3(50, 50, 0);
        /// <summary>
        /// Built once in Awake with auto-kill off so they can be restarted many times; each OnKill
        /// callback sets its field back to null.
        /// </summary>
        private Sequence showAlertOnScreenSequence;
        private Sequence hideAlertOnScreenSequence;
        private Sequence showAlertOffScreenSequence;
        private Sequence hideAlertOffScreenSequence;
        
        /// <summary>
        /// Base replay delay in seconds; OnUiUpdate doubles it for each replay.
        /// </summary>
        private const float defaultAlertInterval = 1.0f;
        /// <summary>
        /// Pixel margin that keeps the off-screen pointer inside the screen edges; also the
        /// horizontal shift of the position override.
        /// </summary>
        private const float borderSize = 60f;
        
        // Variables
        private double timeOfLastAlert;
        /// <summary>
        /// Exponent of the replay delay, set to 1 each time a new alert type starts.
        /// </summary>
        private int alertShownTimes;
        /// <summary>
        /// Last measured visibility; it decides which canvas and which show/hide sequence pair is
        /// in use.
        /// </summary>
        private bool onScreen;
        private AlertType activeAlert;
        /// <summary>
        /// Alert that was requested while its setting was off, or hidden because its setting was
        /// turned off; ShowAlertLate clears it once an alert is really shown.
        /// </summary>
        private AlertType activeDisabledAlert;
        private Train.Train train;
        /// <summary>
        /// World position above the train's first visible car, set as a side effect of
        /// IsObjectVisibleByCamera; null while the head itself is checked.
        /// </summary>
        private Vector3? alertPositionOverride;
        
        /// <summary>
        /// None means no alert, and ShowAlert(None) hides the current one.
        /// </summary>
        public enum AlertType
        {
            None,
            TrainBraking,
            WaitingOnSignal,
            NewArrival
        }

        /// <summary>
        /// Builds the four sequences, then hides and scales the alert so it starts invisible at the
        /// right size.
        /// </summary>
        private void Awake()
        {
            // Show timing: the ring grows to 1.6 over 0.4 s, then the shadow spreads to 8 and
            // fades over 1.5 s while the ring springs back to 1 over 0.5 s.
            showAlertOnScreenSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // Each show sequence first jumps the matching hide sequence to its end without
                    // callbacks, so the hide's final callback that disables both canvases never
                    // runs over the new alert.
                    hideAlertOnScreenSequence.Complete(false);
                })
                .Join(AlertOnScreenRing.transform.DOScale(new Vector3(1.6f, 1.6f, 1.6f), 0.4f).SetEase(Ease.InExpo))
                .Append(AlertOnScreenRingShadow.transform.DOScale(new Vector3(8, 8, 8), 1.5f).SetEase(Ease.OutQuint))
                .Join(AlertOnScreenRingShadow.DOColor(alphaColor, 1.5f).SetEase(Ease.OutQuint))
                .Join(AlertOnScreenRing.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack))
                .SetAutoKill(false)
                .OnKill(() =>
                {
                    showAlertOnScreenSequence = null;
                });
            
            // Hide: the ring and shadow shrink to zero over 0.3 s, then the shadow expands to 5
            // and fades over 0.5 s, and the last callback disables the canvases.
            hideAlertOnScreenSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // Completing with callbacks stops the show tweens from scaling the ring while
                    // it is being hidden.
                    showAlertOnScreenSequence.Complete();
                })
                .Join(AlertOnScreenRing.transform.DOScale(Vector3.zero, 0.3f))
                .Join(AlertOnScreenRingShadow.transform.DOScale(Vector3.zero, 0.3f))
                .Append(AlertOnScreenRingShadow.transform.DOScale(new Vector3(5, 5, 5), 0.5f))
                .Join(AlertOnScreenRingShadow.DOColor(alphaColor, 0.5f).SetEase(Ease.OutQuint))
                .AppendCallback(() =>
                {
                    // Both canvases are disabled whichever form was hidden, so neither stays
                    // visible after a switch of form.
                    AlertOnScreen.enabled = false;
                    AlertOffScreen.enabled = false;
                })
                .SetAutoKill(false)
                .OnKill(() =>
                {
                    hideAlertOnScreenSequence = null;
                });
            
            // The off-screen pair mirrors the on-screen pair with the same timings, applied to the
            // off-screen images.
            showAlertOffScreenSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    hideAlertOffScreenSequence.Complete(false);
                })
                .Join(AlertOffScreenRing.transform.DOScale(new Vector3(1.6f, 1.6f, 1.6f), 0.4f).SetEase(Ease.InExpo))
                .Append(AlertOffScreenRingShadow.transform.DOScale(new Vector3(8, 8, 8), 1.5f).SetEase(Ease.OutQuint))
                .Join(AlertOffScreenRingShadow.DOColor(alphaColor, 1.5f).SetEase(Ease.OutQuint))
                .Join(AlertOffScreenRing.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack))
                .SetAutoKill(false)
                .OnKill(() =>
                {
                    showAlertOffScreenSequence = null;
                });
            
            hideAlertOffScreenSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    showAlertOffScreenSequence.Complete();
                })
                .Join(AlertOffScreenRing.transform.DOScale(Vector3.zero, 0.3f))
                .Join(AlertOffScreenRingShadow.transform.DOScale(Vector3.zero, 0.3f))
                .Append(AlertOffScreenRingShadow.transform.DOScale(new Vector3(5, 5, 5), 0.5f))
                .Join(AlertOffScreenRingShadow.DOColor(alphaColor, 0.5f).SetEase(Ease.OutQuint))
                .AppendCallback(() =>
                {
                    AlertOnScreen.enabled = false;
                    AlertOffScreen.enabled = false;
                })
                .SetAutoKill(false)
                .OnKill(() =>
                {
                    hideAlertOffScreenSequence = null;
                });
            
            // activeAlert is still None here, so this only disables both canvases without playing
            // an animation.
            HideAlert();
            OnSettingsChanged();
        }
        
        /// <summary>
        /// Evaluates an on-board train at once, using an empty previous set, so a train already
        /// held at a signal gets its alert without waiting for a change.
        /// </summary>
        public void Init(Train.Train train)
        {
            this.train = train;
            if(!train.OnBoard) return;
            TrainStopReasonsChanged(train, new HashSet<StopReason>(), false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Each subscription is undone in OnDisable, so a disabled view stops reacting to train
            // and settings events.
            Deps.EventManager.TrainStopReasonsChanged += TrainStopReasonsChanged;
            Deps.EventManager.StartListening(Deps.EventManager.TrainStoppedAtSemaphore, TrainStoppedAtSignal);
            Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            Deps.EventManager.SettingsChanged += OnSettingsChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            Deps.EventManager.TrainStopReasonsChanged -= TrainStopReasonsChanged;
            Deps.EventManager.StopListening(Deps.EventManager.TrainStoppedAtSemaphore, TrainStoppedAtSignal);
            Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
            Deps.EventManager.SettingsChanged -= OnSettingsChanged;
        }

        /// <summary>
        /// Checks run in a fixed order: moving, then station arrival, then the first stop at a
        /// semaphore.
        /// </summary>
        private void TrainStopReasonsChanged(Train.Train train, ISet<StopReason> oldStopReason, bool sameSignalAsBefore)
        {
            if(this.train == null) return;
            if(this.train != train) return;

            // When the train is moving and nothing is shown, control falls through, and the
            // Contains checks below all fail, ending at the semaphore return.
            if (train.StopReasons.Count == 0)
            {
                // If train is moving and there is some alert already showing, end the alert
                if (activeAlert != AlertType.None || AlertOnScreen.enabled)
                {
                    HideAlert();
                    return;
                }
            }
            
            // Arrival needs a station stop, the head on a Track of the first scheduled visit's
            // station, and that visit being the next station visit.
            if(train.StopReasons.Contains(StopReason.Station) && 
               train.Head is Track track &&
               track.Station == train.ScheduledVisits.First().Station && 
               train.NextStationVisit() == train.FirstScheduled)
            {
                // Show arrival alert only if the train is arriving to the next needed station and the tracks aren't already allocated
                // AND there is no valid departure sensor on the stop
                
                // Check if current train track stop has departure sensor
                if (track.Station.DepartureSensors.ContainsKey(track.StationNumber) &&
                    track.Station.DepartureSensors[track.StationNumber].ConfigurationIsValid)
                {
                    return;
                }
                
                // An allocated node ahead means the train can already go on, so no arrival alert
                // is shown.
                if (train.HeadsTowards.AllocationState == Node.State.Allocated)
                {
                    return;
                }
                ShowAlert(AlertType.NewArrival);
                return;
            }
            
            // A station stop that fails the arrival test raises no alert, even if a semaphore is
            // also a stop reason.
            if(train.StopReasons.Contains(StopReason.Station)) return;
            
            // If train has started braking because of a semaphore
            if(!train.StopReasons.Contains(StopReason.Semaphore)) return;
            
            // Alerts fire only on the change into a semaphore stop, not while the stop continues.
            if(oldStopReason.Contains(StopReason.Semaphore)) return;
            
            // Do not trigger an alert if the train stopped because of the same signal again
            if (sameSignalAsBefore) return;
            
            // Below 0.01 counts as standing: a speed of 0.005 gives WaitingOnSignal, while 3.2
            // gives TrainBraking.
            if (train.CurrentSpeed < 0.01)
            {
                ShowAlert(AlertType.WaitingOnSignal);
                return;
            }
            
            ShowAlert(AlertType.TrainBraking);
        }
        
        /// <summary>
        /// args[0] carries the train. This turns a braking alert into a waiting one; if
        /// WaitingOnSignal is already active, ShowAlertLate only refreshes the visuals.
        /// </summary>
        private void TrainStoppedAtSignal(object[] args)
        {
            Train.Train argTrain = (Train.Train)args[0];

            if(train != argTrain) return;
            
            if(train.StopReasons.Count == 0) return;
            
            ShowAlert(AlertType.WaitingOnSignal);
        }
        
        private void InterfaceConfigurationChanged()
        {
            // A disabled alert that is now allowed again is shown
            // An active alert that is now disallowed is hidden and remembered as disabled
            if (activeDisabledAlert != AlertType.None)
            {
                // Any value not listed falls through to ShowAlert, which handles None by hiding.
                switch (activeDisabledAlert)
                {
                    case AlertType.TrainBraking:
                        if (!Deps.InterfaceController.BrakingTrainAlerts) return;
                        break;
                    case AlertType.WaitingOnSignal:
                        if (!Deps.InterfaceController.StoppedTrainAlerts) return;
                        break;
                    case AlertType.NewArrival:
                        if (!Deps.InterfaceController.ArrivingTrainAlerts) return;
                        break;
                }
                
                // ShowAlertLate clears activeDisabledAlert once the alert appears.
                ShowAlert(activeDisabledAlert);
                return;
            }
            
            if (activeAlert != AlertType.None)
            {
                switch (activeAlert)
                {
                    case AlertType.TrainBraking:
                        if (Deps.InterfaceController.BrakingTrainAlerts) return;
                        break;
                    case AlertType.WaitingOnSignal:
                        if (Deps.InterfaceController.StoppedTrainAlerts) return;
                        break;
                    case AlertType.NewArrival:
                        if (Deps.InterfaceController.ArrivingTrainAlerts) return;
                        break;
                }
            
                // Stored before HideAlert, because HideAlert resets activeAlert to None.
                activeDisabledAlert = activeAlert;
                HideAlert();
            }
        }
        
        /// <summary>
        /// The off-screen canvas uses twice the UI scale, so a UI scale of 1.5 gives a scale factor
        /// of 3.
        /// </summary>
        private void OnSettingsChanged()
        {
            AlertOffScreenScaler.scaleFactor = 2 * UiScalingUtils.GetUiScale();
        }
        
        /// <summary>
        /// Runs only while an alert is active and a train is set.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (activeAlert == AlertType.None || train == null) return;

            if (activeAlert == AlertType.NewArrival)
            {
                // An arrival alert ends as soon as the station is no longer a stop reason or the
                // node ahead becomes allocated.
                if(!train.StopReasons.Contains(StopReason.Station) || train.HeadsTowards.AllocationState == Node.State.Allocated)
                {
                    HideAlert();
                    return;
                }
            }

            // A change in visibility reruns ShowAlert. Because activeAlert keeps the same type,
            // only the form and colors switch, with no sound and no reset of the replay counter.
            if (IsObjectVisibleByCamera(AlertOnScreen.gameObject) != onScreen)
            {
                // if they are showed on screen and the position changed, they changed from off to on-screen, call the show alert
                onScreen = IsObjectVisibleByCamera(AlertOnScreen.gameObject);
                ShowAlert(activeAlert);
                return;
            }

            if (onScreen)
            {
                if (!alertPositionOverride.HasValue)
                {
                    // The default is a local offset, while the override is a world position, so
                    // different properties are set.
                    AlertOnScreenRect.localPosition = defaultOnScreenAlertPosition;
                }
                else
                {
                    AlertOnScreenRect.position = alertPositionOverride.Value;
                }
            }
            else
            {
                // Off screen, the pointer follows the train every update so it tracks camera
                // moves.
                UpdateOffScreenAlertTransform();
            }
            
            // timeOfLastAlert is not moved on replay, so replays come 2, 4, 8, 16 s after the
            // alert began, as alertShownTimes rises from 1.
            if (UnityEngine.Time.time > timeOfLastAlert + defaultAlertInterval * Mathf.Pow(2, alertShownTimes))
            {
                alertShownTimes++;
                // Restart animation to show it again
                if (onScreen)
                {
                    showAlertOnScreenSequence.Restart();
                }
                else
                {
                    showAlertOffScreenSequence.Restart();
                }
            }
        }

        private void OnDestroy()
        {
            // Each OnKill nulls its field, and the null-conditional calls skip sequences that are
            // already gone.
            showAlertOnScreenSequence?.Kill();
            hideAlertOnScreenSequence?.Kill();
            showAlertOffScreenSequence?.Kill();
            hideAlertOffScreenSequence?.Kill();
        }

        /// <summary>
        /// A type whose setting is off is only remembered in activeDisabledAlert; the current
        /// activeAlert and visuals stay as they are.
        /// </summary>
        public void ShowAlert(AlertType newAlertType)
        {
            switch (newAlertType)
            {
                // Don't alert if no alert is specified
                case AlertType.None:
                    HideAlert();
                    return;
                case AlertType.TrainBraking:
                    if (!Deps.InterfaceController.BrakingTrainAlerts)
                    {
                        activeDisabledAlert = newAlertType;
                        return;
                    }
                    break;
                case AlertType.WaitingOnSignal:
                    if (!Deps.InterfaceController.StoppedTrainAlerts)
                    {
                        activeDisabledAlert = newAlertType;
                        return;
                    }
                    break;
                case AlertType.NewArrival:
                    if (!Deps.InterfaceController.ArrivingTrainAlerts)
                    {
                        activeDisabledAlert = newAlertType;
                        return;
                    }
                    break;
            }

            // Restores scales and shadow color, which the show and hide sequences leave changed.
            ResetAlertVisuals();
            
            AlertOnScreen.enabled = true; // Needed to know if it's on screen in the first place
            // HideAlert stops all coroutines, so a show still waiting for its frame is cancelled.
            StartCoroutine(ShowAlertLate(newAlertType));
        }
        
        private IEnumerator ShowAlertLate(AlertType newAlertType)
        {
            yield return null; // Needed for the RectTransform to update
            // Check if the train is visible
            onScreen = IsObjectVisibleByCamera(AlertOnScreen.gameObject);
            if (onScreen)
            {
                // Train is visible at normal zoom, display analogous message
                OnScreenIconBraking.SetActive(newAlertType == AlertType.TrainBraking);
                OnScreenIconWaitingOnSignal.SetActive(newAlertType == AlertType.WaitingOnSignal);
                OnScreenIconNewArrival.SetActive(newAlertType == AlertType.NewArrival);
                
                Image currentAlertCircle = AlertOnScreenColoredRing;
                Image currentAlertArrow = AlertOnScreenArrow;
                
                // None never reaches this switch, because ShowAlert returns for it.
                currentAlertArrow.color = currentAlertCircle.color = newAlertType switch
                {
                    AlertType.TrainBraking => BrakingAlertColor,
                    AlertType.WaitingOnSignal => StoppedAlertColor,
                    AlertType.NewArrival => ArrivedAlertColor
                };
                
                // The on-screen canvas stays enabled from ShowAlert; only the off-screen one is
                // turned off.
                AlertOffScreen.enabled = false;
                
                // The same type again only refreshes icons and colors, without animation, sound,
                // or a new replay schedule.
                if (activeAlert != newAlertType)
                {
                    showAlertOnScreenSequence.Restart();
                    PlayAlertSound(newAlertType);
                    timeOfLastAlert = UnityEngine.Time.time;
                    alertShownTimes = 1;
                }
            }
            else
            {
                // Train is not visible, so show off-screen alert
                OffScreenIconBraking.SetActive(newAlertType == AlertType.TrainBraking);
                OffScreenIconWaitingOnSignal.SetActive(newAlertType == AlertType.WaitingOnSignal);
                OffScreenIconNewArrival.SetActive(newAlertType == AlertType.NewArrival);
                
                Image currentAlertCircle = AlertOffScreenColoredRing;
                Image currentAlertArrow = AlertOffScreenArrow;
                
                currentAlertArrow.color = currentAlertCircle.color = newAlertType switch
                {
                    AlertType.TrainBraking => BrakingAlertColor,
                    AlertType.WaitingOnSignal => StoppedAlertColor,
                    AlertType.NewArrival => ArrivedAlertColor
                };
                
                // Positioned before the canvas is enabled, so it first appears at the clamped
                // border point.
                UpdateOffScreenAlertTransform();
                
                AlertOffScreen.enabled = true;
                
                if (activeAlert != newAlertType)
                {
                    showAlertOffScreenSequence.Restart();
                    PlayAlertSound(newAlertType);
                    timeOfLastAlert = UnityEngine.Time.time;
                    alertShownTimes = 1;
                }
            }
            
            // Showing any alert clears the remembered disabled one.
            activeDisabledAlert = AlertType.None;
            activeAlert = newAlertType;
        }

        public void HideAlert()
        {
            // Cancels a pending ShowAlertLate so it cannot bring the alert back after the hide.
            StopAllCoroutines();
            if (activeAlert != AlertType.None)
            {
                ResetAlertVisuals();
                
                // onScreen picks the sequence for the form last shown, and its last callback
                // disables both canvases.
                if (onScreen)
                {
                    hideAlertOnScreenSequence.Restart();
                }
                else
                {
                    hideAlertOffScreenSequence.Restart();
                }

                activeAlert = AlertType.None;
            }
            else
            {
                // With no active alert, both canvases are turned off at once, without an
                // animation.
                AlertOnScreen.enabled = false;
                AlertOffScreen.enabled = false;
            }
        }
        
        public void AlertClicked()
        {
            // Moves the camera onto this alert's train, passing the three flags as given.
            Deps.CameraController.FocusCameraToTrain(train, false, false, true);
        }

        /// <summary>
        /// Plays the clip for the type at this component's position; None plays nothing.
        /// </summary>
        private void PlayAlertSound(AlertType alert)
        {
            switch (alert)
            {
                case AlertType.TrainBraking:
                    RuntimeManager.PlayOneShot(BrakingAlertClip, transform.position);
                    return;
                case AlertType.WaitingOnSignal:
                    RuntimeManager.PlayOneShot(StoppedAlertClip, transform.position);
                    return;
                case AlertType.NewArrival:
                    RuntimeManager.PlayOneShot(ArrivedAlertClip, transform.position);
                    return;
            }
        }

        /// <summary>
        /// Show and hide fade the shadows to transparent and shrink the rings to zero, so both
        /// forms are put back to scale 1 and the shadow color before a sequence restarts.
        /// </summary>
        private void ResetAlertVisuals()
        {
            AlertOnScreenRingShadow.color = AlertShadowColor;
            AlertOnScreenRing.transform.localScale = Vector3.one;
            AlertOnScreenRingShadow.transform.localScale = Vector3.one;
            AlertOffScreenRingShadow.color = AlertShadowColor;
            AlertOffScreenRing.transform.localScale = Vector3.one;
            AlertOffScreenRingShadow.transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Returns whether the checked object, or the train's first visible car in an AutoBlock,
        /// lies on screen, and sets alertPositionOverride to match.
        /// </summary>
        private bool IsObjectVisibleByCamera(GameObject checkedObject)
        {
            // If the train is not visible, the alert should go to it's first visible car  
            if (!train.HeadIsVisible && train.Head is AutoBlock autoBlock)
            {
                // The key of the TrainInBlock entry whose value is this train is used as the block
                // index in BoardAutoBlock.
                int trainCarPos =
                    autoBlock.TrainInBlock.First(pair => train.Equals(pair.Value)).Key;
                checkedObject = autoBlock.BoardAutoBlock.GetBlock(trainCarPos).gameObject;
                // The override sits borderSize (60) units right of and 50 units above that block,
                // with z set to 0.
                alertPositionOverride = new Vector3(checkedObject.transform.position.x + borderSize,
                    checkedObject.transform.position.y + 50, 0); // Needs to be above it
            }
            else
            {
                alertPositionOverride = null;
            }
            
            // Visible means inside 0 to the screen width and 0 to the screen height, and in front
            // of the camera; a point behind the camera has z at or below 0.
            Vector3 screenPoint = Deps.MainCamera.WorldToScreenPoint(checkedObject.transform.position);
            return screenPoint.x >= 0 && screenPoint.x <= Screen.width && screenPoint.y >= 0 && screenPoint.y <= Screen.height && screenPoint.z > 0;
        }

        /// <summary>
        /// Aims the pointer from the camera toward the train and places it at the train's screen
        /// point, held within the border.
        /// </summary>
        private void UpdateOffScreenAlertTransform()
        {
            // Points at the override car when one is set, and otherwise at this component's own
            // position.
            Vector3 checkedSpawn = alertPositionOverride ?? transform.position;
            // Set rotation towards train
            float angle = MathUtils.GetAngleFromVectorFloat((checkedSpawn - Deps.MainCamera.transform.position).normalized);
            AlertOffScreenPointerRect.localEulerAngles = new Vector3(0, 0, angle);

            // Set position to closest available in the border of the screen
            Vector3 screenPoint = Deps.MainCamera.WorldToScreenPoint(checkedSpawn);
            // On a 1920×1080 screen, a point at (-300, 500) becomes (60, 500), and one at (2500,
            // 1200) becomes (1860, 1020).
            if (screenPoint.x <= borderSize)
            {
                screenPoint.x = borderSize;
            }
            if (screenPoint.x >= Screen.width - borderSize)
            {
                screenPoint.x = Screen.width - borderSize;
            }
            if (screenPoint.y <= borderSize)
            {
                screenPoint.y = borderSize;
            }
            if (screenPoint.y >= Screen.height - borderSize)
            {
                screenPoint.y = Screen.height - borderSize;
            }
            
            AlertOffScreenRect.position = screenPoint;
        }
    }
}
