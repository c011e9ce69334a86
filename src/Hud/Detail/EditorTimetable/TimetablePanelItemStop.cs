/*
 * Edits one scheduled stop of a train in the timetable editor: station, platform, arrival time and
 * duration. SetStop binds the train, the visit and the parent panel, then fills the row. Every
 * time edit goes through AdjustVisitFrom, which keeps the typed duration by recomputing To and
 * then redraws the row. Each edit raises TimetableStopChanged, and every shown row is subscribed
 * to it, so all rows recheck their overlap with their neighbours. The perpetual and action
 * modifier keys extend a shift to all earlier or all later rows through the parent panel. Track
 * clicks on the board are listened for only while the platform selector is active.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Game.Automation;
using Game.Context;
using Game.Hud.LeftPanel;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.EditorTimetable {
    
    public class TimetablePanelItemStop : AbstractListPanelItem<StationVisit>, IPointerEnterHandler, IPointerExitHandler {
    
        /// <summary>
        /// The visit is edited in place; each change writes straight into the train's schedule.
        /// </summary>
        public StationVisit stationVisit { get; private set; }

        public TextMeshProUGUI From;
        public Tooltip FromConflictTooltip;
        public SelectObject StationSelect;
        public TMP_InputField Duration;
        public TimeSlider TimeSlider;
        public Toggle AnyPlatform;
        public CachedLocalizedString LsAnyPlatform;
        public Tooltip AnyPlatformDisabledTooltip;

        [Header("Time shift buttons")]
        public TimetableDetailPanel timetableDetailPanel;
        public MultiTargetButton ButtonMinus;
        public MultiTargetButton ButtonPlus;
        public Tooltip ButtonMinusTooltip;
        public Tooltip ButtonPlusTooltip;

        [Header("Localisations")] 
        public CachedLocalizedString LsConflictOverlapPreviousTooltip;
        public CachedLocalizedString LsConflictOverlapNextTooltip;
        public CachedLocalizedString LsShiftModifierTooltip;

        private Train.Train train;
        private Platform selectedTrack; //because if we match anything, value is set as null, but we still want to keep track of the selected platform
        private TweenerCore<Color, Color, ColorOptions> changeBackgroundTween;
        private Color buttonBgNormalColor;
        /// <summary>
        /// Modifier states from the previous hover call. The hover methods compare against these to
        /// act only when a key goes down or up. Both buttons share them.
        /// </summary>
        private bool perpetualKeyWasPressed = false;
        private bool secondaryModifKeyWasPressed = false;

        protected override void Awake()
        {
            base.Awake();
            // Captured before any Flash, so every flash tween ends on the button's own normal
            // colour.
            buttonBgNormalColor = ButtonBg.colors.normalColor;
        
            string strPerpetual = Deps.InputActions.Modifiers.PerpetualRouteModifier.GetBindingDisplayString();
            string strSecondary = Deps.InputActions.Modifiers.ActionModifier.GetBindingDisplayString();

            // Both tooltips receive the display strings of the two modifier bindings as
            // parameters.
            ButtonMinusTooltip.LocalizationParameters = new object[] { strPerpetual, strSecondary };
            ButtonPlusTooltip.LocalizationParameters = new object[] { strPerpetual, strSecondary };
        }

        protected override void OnShow()
        {
            // Paired with the unsubscribe in OnHide. Without it, a hidden row would keep reacting
            // or would register twice.
            Deps.EventManager.TimetableStopChanged += UpdateTimeShiftOptions;
        }

        public void SetStop(Train.Train train, StationVisit stationVisit, TimetableDetailPanel timetableDetailPanel)
        {
            this.train = train;
            this.stationVisit = stationVisit;
            this.timetableDetailPanel = timetableDetailPanel;
        
            // Copied before UpdateStop, because in rush hour UpdateStop clears the visit's
            // platform.
            selectedTrack = stationVisit.Platform;
         
            UpdateStop();
            UpdateTimeShiftOptions();
        }

        private void UpdateStop()
        {
            // Rush hour locks the any-platform toggle and clears any platform on the visit.
            if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel==Game.Level.ScoringModel.RushHour)
            {
                AnyPlatform.interactable = false;
                AnyPlatformDisabledTooltip.enabled = true;
                stationVisit.Platform = null;
            }
            else
            {
                AnyPlatform.interactable = true;
                AnyPlatformDisabledTooltip.enabled = false;
            }
            if (stationVisit.Station != null)
            {
                AnyPlatform.isOn = stationVisit.Platform == null;
                UpdateTrack();
            }
            else
            {
                // With no station chosen yet, the selector is reset and opened so the user picks
                // one.
                StationSelect.Reset();
                StationSelect.Select();
            }

            // Only Hours and Minutes are printed, so a time past midnight such as 1.01:00 (25h)
            // shows as "01:00".
            From.text = $"{stationVisit.From.Hours:D2}:{stationVisit.From.Minutes:D2}";
            // Runs as a coroutine so the duration is read after the frame ends (see
            // UpdateDuration).
            StartCoroutine(UpdateDuration());
        }

        private void UpdateTimeShiftOptions()
        {
            // Neighbours are null when the train has a single visit or this visit is at that end.
            // For visits [A, B, C] with this = B, previous is A and next is C.
            StationVisit previousStop = train.ScheduledVisits.Count > 1 && train.ScheduledVisits.First() != stationVisit ? train.ScheduledVisits[train.ScheduledVisits.IndexOf(stationVisit) - 1] : null;
            StationVisit nextStop = train.ScheduledVisits.Count > 1 && train.ScheduledVisits.Last() != stationVisit ? train.ScheduledVisits[train.ScheduledVisits.IndexOf(stationVisit) + 1] : null;

            bool colorOrange = false;
            
            // A conflict means arriving at or before the previous stop's departure, or leaving at
            // or after the next stop's arrival. Example: previous To 10:05 and this From 10:05 is
            // a conflict.
            if (previousStop != null && stationVisit.From <= previousStop.To)
            {
                colorOrange = true;
            }
            else if (nextStop != null && stationVisit.To >= nextStop.From)
            {
                colorOrange = true;
            }

            if (colorOrange)
            {
                FromConflictTooltip.enabled = true;
                From.color = Ctx.Deps.Colors.UiOrange;
            }
            else
            {
                FromConflictTooltip.enabled = false;
                From.color = Ctx.Deps.Colors.DefaultColor;
            }
            
            // The tooltip shows the modifier hint while a button is enabled, and the overlap
            // reason while it is disabled.
            ButtonMinus.interactable = CanBeEarlier(previousStop);
            ButtonPlus.interactable = CanBeLater(nextStop);
            
            ButtonMinusTooltip.DynamicLocalizedText = ButtonMinus.interactable ? LsShiftModifierTooltip : LsConflictOverlapPreviousTooltip;
            ButtonPlusTooltip.DynamicLocalizedText = ButtonPlus.interactable ? LsShiftModifierTooltip : LsConflictOverlapNextTooltip;
        }

        /// <summary>
        /// Single-visit and first-visit cases return before previousStop is used, so it is non-null
        /// below. Moving earlier is blocked once the previous departure is within a minute:
        /// previous To 10:04 with From 10:05 gives 10:04 &gt;= 10:04, so disabled; From 10:06 is
        /// enabled.
        /// </summary>
        private bool CanBeEarlier(StationVisit previousStop)
        {
            if (train.ScheduledVisits.Count == 1)
            {
                return true;
            }
            if (train.ScheduledVisits.First() == stationVisit)
            {
                return true;
            }
            if (previousStop.To >= stationVisit.From.Subtract(TimeSpan.FromMinutes(1)))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Mirror of CanBeEarlier: with To 10:10, a next stop arriving at 10:11 or earlier disables
        /// the button.
        /// </summary>
        private bool CanBeLater(StationVisit nextStop)
        {
            if (train.ScheduledVisits.Count == 1)
            {
                return true;
            }
            if (train.ScheduledVisits.Last() == stationVisit)
            {
                return true;
            }
            if (nextStop.From <= stationVisit.To.Add(TimeSpan.FromMinutes(1)))
            {
                return false;
            }
            return true;
        }

        private IEnumerator UpdateDuration()
        {
            //give the game time to update the duration if the stop has just been created
            yield return new WaitForEndOfFrame();
            // Duration is To minus From in whole minutes, with the fraction truncated by the int
            // cast.
            Duration.text = $"{(int)stationVisit.To.Subtract(stationVisit.From).TotalMinutes}";
        }

        public void OnPlatformSelect()
        {
            // Track clicks are taken only while the selector is open. TrackClicked,
            // OnPlatformDeselect and OnHide each stop listening.
            Deps.EventManager.StartListening("trackClickedEditor", TrackClicked);
        }
        
        public void OnPlatformDeselect()
        {
            Deps.EventManager.StopListening("trackClickedEditor", TrackClicked);
        }

        public void OnAnyUpdated()
        {
            UpdateTrack();
        }

        private void TrackClicked(object[] arg0)
        {
            Track selected = (Track)arg0[0];
            if (selected == null)
            {
                //for now, only works with tracks
                return;
            }

            // The clicked track sets both the station and the remembered platform. Listening then
            // stops, so each selection takes exactly one click.
            StationSelect.DeselectFromCallback();
            stationVisit.Station = selected.Station;
            selectedTrack = selected;
        
            UpdateTrack();

            Deps.EventManager.StopListening("trackClickedEditor", TrackClicked);
            Deps.EventManager.TriggerTimetableStopChanged();
        }

        private void UpdateTrack()
        {
            if (stationVisit == null)
            {
                return;
            }
            // Any-platform clears the visit's platform but keeps selectedTrack, so turning the
            // toggle off restores it. The label shows the station with the localized any-platform
            // text.
            if (AnyPlatform.isOn)
            {
                stationVisit.Platform = null;
                if (stationVisit.Station == null)
                {
                    return;
                }
                LsAnyPlatform.FillLocalizedString(s =>
                {
                    StationSelect.Text = $"{stationVisit.Station.Name} ({s})";
                    // The callback reads AnyPlatform.isOn again when it runs, and selectedTrack
                    // may be null, hence the null-conditional connection.
                    StationSelect.OnNodeSelected(selectedTrack?.Connection, $"{stationVisit.Station.Name} ({(AnyPlatform.isOn ? s : selectedTrack.StationNumber.ToString())})", false);
                });
            }
            else
            {
                // Without a remembered track, the selector is reopened so one can be picked on the
                // board.
                stationVisit.Platform = selectedTrack;
                if (selectedTrack == null)
                {
                    StationSelect.Select();
                }
                else
                {
                    LsAnyPlatform.FillLocalizedString(s => StationSelect.OnNodeSelected(selectedTrack.Connection, $"{stationVisit.Station.Name} ({(AnyPlatform.isOn ? s : selectedTrack.StationNumber.ToString())})", false));
                }
            }
        }
        
        [UsedImplicitly]
        public void TimePlusClicked()
        {
            // This row always shifts. The perpetual key also shifts all earlier rows, and the
            // action modifier also shifts all later rows, so holding both moves the whole
            // timetable by one minute. Each shifted row raises its own change event.
            TimePlus();
            if (Ctx.Deps.InputController.PerpetualKeyPressed())
            {
                timetableDetailPanel.ActionOnAllPreviousStopItems(this, stop =>
                {
                    stop.TimePlus();
                });
            }
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                timetableDetailPanel.ActionOnAllNextStopItems(this, stop =>
                {
                    stop.TimePlus();
                });
            }
        }

        public void TimePlus()
        {
            // Shifting From also moves To, because AdjustVisitTo keeps the typed duration.
            AdjustVisitFrom(stationVisit.From.Add(TimeSpan.FromMinutes(1)));
            Ctx.Deps.EventManager.TriggerTimetableStopChanged();
        }

        [UsedImplicitly]
        public void TimeMinusClicked()
        {
            TimeMinus();
            if (Ctx.Deps.InputController.PerpetualKeyPressed())
            {
                timetableDetailPanel.ActionOnAllPreviousStopItems(this, stop =>
                {
                    stop.TimeMinus();
                });
            }
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                timetableDetailPanel.ActionOnAllNextStopItems(this, stop =>
                {
                    stop.TimeMinus();
                });
            }
        }

        public void TimeMinus()
        {
            AdjustVisitFrom(stationVisit.From.Subtract(TimeSpan.FromMinutes(1)));
            Ctx.Deps.EventManager.TriggerTimetableStopChanged();
        }

        [UsedImplicitly]
        public void SetTimeClicked()
        {
            // Jumps straight to the slider's time; the duration is kept as in the plus and minus
            // shifts.
            AdjustVisitFrom(TimeSlider.GetCurrentTime());
            Ctx.Deps.EventManager.TriggerTimetableStopChanged();
        }

        [UsedImplicitly]
        public void RemoveClicked()
        {
            // The visit is removed from the model before the row is destroyed. The event lets the
            // remaining rows recheck their neighbours.
            train.RemoveScheduledVisit(stationVisit);
            Destroy(gameObject);
            Deps.EventManager.TriggerTimetableStopChanged();
        }

        [UsedImplicitly]
        public void OnDurationUpdated()
        {
            // Recomputes To from the new duration text, then redraws the row.
            AdjustVisitTo();
            UpdateStop();
            Ctx.Deps.EventManager.TriggerTimetableStopChanged();
        }
    
        [UsedImplicitly]
        public void MoveUp()
        {
            // The model is reordered first. For the top row, the view move, refresh, flash and
            // event are skipped.
            train.ChangeScheduledVisitsOrder(stationVisit, true);
            int siblingIndex = transform.GetSiblingIndex();
            if (siblingIndex == 0)
            {
                return;
            }
        
            transform.SetSiblingIndex(siblingIndex - 1);
            timetableDetailPanel.RefreshDisplayedStopsReference();
            Flash();
            Ctx.Deps.EventManager.TriggerTimetableStopChanged();
        }

        [UsedImplicitly]
        public void MoveDown()
        {
            train.ChangeScheduledVisitsOrder(stationVisit, false);
            int siblingIndex = transform.GetSiblingIndex();
        
            transform.SetSiblingIndex(siblingIndex + 1);
            // Resynchronises the panel's list of rows with the new sibling order. Its
            // ActionOnAll... helpers use that list to choose earlier and later rows.
            timetableDetailPanel.RefreshDisplayedStopsReference();
            Flash();
            Ctx.Deps.EventManager.TriggerTimetableStopChanged();
        }

        private void Flash()
        {
            // ColorBlock is a struct, so the copy is edited and assigned back to ButtonBg.colors
            // on each tween step.
            ColorBlock buttonBgColors = ButtonBg.colors;

            if (changeBackgroundTween != null)
            {
                // Completing the running tween first keeps two flashes from fighting over the
                // colour.
                changeBackgroundTween.Complete();
            }

            // From() makes the tween start at the highlight colour and fade back to the normal
            // colour over 2 seconds.
            changeBackgroundTween = DOTween.To(() => buttonBgNormalColor, value =>
            {
                buttonBgColors.normalColor = value;
                ButtonBg.colors = buttonBgColors;
            }, Ctx.Deps.Colors.UiTableHighlightColor, 2).From().SetEase(Ease.OutQuint).Play();
        }

        /// <summary>
        /// Order matters: From is set first, so AdjustVisitTo can add the duration to it before the
        /// row is redrawn.
        /// </summary>
        private void AdjustVisitFrom(TimeSpan newVisitFrom)
        {
            stationVisit.From = newVisitFrom;
            AdjustVisitTo();
            UpdateStop();
        }

        private void AdjustVisitTo()
        {
            // A blank or non-integer duration leaves To unchanged. Example: From 10:00 with
            // duration "5" gives To 10:05.
            if (string.IsNullOrWhiteSpace(Duration.text))
            {
                return;
            }

            if (!int.TryParse(Duration.text, out int durationMinutes))
            {
                return;
            }

            stationVisit.To = stationVisit.From.Add(TimeSpan.FromMinutes(durationMinutes));
            Ctx.Deps.EventManager.TriggerTrainScheduleChanged(train, stationVisit);
        }

        protected override void OnHide()
        {
            // Also stops track listening, in case the row is hidden while platform selection is
            // still active.
            Deps.EventManager.StopListening("trackClickedEditor", TrackClicked);
            Deps.EventManager.TimetableStopChanged -= UpdateTimeShiftOptions;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only a stop with a fixed platform highlights its node bounds on the board;
            // any-platform stops highlight nothing.
            if (stationVisit.Station == null || stationVisit.Platform == null)
            {
                return;
            }
        
            MainControllerHolder.Current.Highlight(stationVisit.Platform.Connection.GetBoardNode().GetBounds());
        }

        /// <summary>
        /// Shows which other rows a click would also shift, by highlighting their plus buttons. A
        /// disabled button previews nothing.
        /// </summary>
        public void OnPointerEnterShiftPlusButton()
        {
            if (!ButtonPlus.interactable)
            {
                return;
            }
            if (Ctx.Deps.InputController.PerpetualKeyPressed())
            {
                timetableDetailPanel.ActionOnAllPreviousStopItems(this, stop =>
                {
                    stop.ButtonPlus.Highlight();
                });
            }
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                timetableDetailPanel.ActionOnAllNextStopItems(this, stop =>
                {
                    stop.ButtonPlus.Highlight();
                });
            }
        }

        public void OnPointerEnterShiftMinusButton()
        {
            if (!ButtonMinus.interactable)
            {
                return;
            }
            if (Ctx.Deps.InputController.PerpetualKeyPressed())
            {
                timetableDetailPanel.ActionOnAllPreviousStopItems(this, stop =>
                {
                    stop.ButtonMinus.Highlight();
                });
            }
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                timetableDetailPanel.ActionOnAllNextStopItems(this, stop =>
                {
                    stop.ButtonMinus.Highlight();
                });
            }
        }

        public void OnPointerExitShiftButton()
        {
            // Clears all neighbour highlights and restores both tooltips, which hovering may have
            // hidden.
            timetableDetailPanel.ClearNextAndPreviousHighlights();
            ButtonMinusTooltip.enabled = true;
            ButtonPlusTooltip.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MainControllerHolder.Current.ClearHighlight();
        }

        public void OnPointerHoveringPlus()
        {
            if (!ButtonPlus.interactable)
            {
                return;
            }

            bool perpetualKeyPressed = Ctx.Deps.InputController.PerpetualKeyPressed();
            bool secModifKeyPressed = Ctx.Deps.InputController.SecondaryModifKeyPressed();

            // Only a key press during hover adds highlights and hides the tooltip, so holding a
            // key does not repeat the work every call.
            if (!perpetualKeyWasPressed && perpetualKeyPressed)
            {
                timetableDetailPanel.ActionOnAllPreviousStopItems(this, stop =>
                {
                    stop.ButtonPlus.Highlight();
                });
                ButtonPlusTooltip.enabled = false;
            }

            if (!secondaryModifKeyWasPressed && secModifKeyPressed)
            {
                timetableDetailPanel.ActionOnAllNextStopItems(this, stop =>
                {
                    stop.ButtonPlus.Highlight();
                });
                ButtonPlusTooltip.enabled = false;
            }
            
            // Releasing either key clears every highlight, including those from the key still
            // held.
            if ((perpetualKeyWasPressed && !perpetualKeyPressed) || (secondaryModifKeyWasPressed && !secModifKeyPressed))
            {
                timetableDetailPanel.ClearNextAndPreviousHighlights();
                ButtonPlusTooltip.enabled = true;
            }
            
            // The states are stored for the next call's comparison. The minus hover writes the
            // same two fields.
            perpetualKeyWasPressed = perpetualKeyPressed;
            secondaryModifKeyWasPressed = secModifKeyPressed;
        }

        /// <summary>
        /// Same key-edge logic as OnPointerHoveringPlus, applied to the minus buttons and tooltip.
        /// </summary>
        public void OnPointerHoveringMinus()
        {
            if (!ButtonMinus.interactable)
            {
                return;
            }

            bool perpetualKeyPressed = Ctx.Deps.InputController.PerpetualKeyPressed();
            bool secModifKeyPressed = Ctx.Deps.InputController.SecondaryModifKeyPressed();

            if (!perpetualKeyWasPressed && perpetualKeyPressed)
            {
                timetableDetailPanel.ActionOnAllPreviousStopItems(this, stop =>
                {
                    stop.ButtonMinus.Highlight();
                });
                ButtonMinusTooltip.enabled = false;
            }

            if (!secondaryModifKeyWasPressed && secModifKeyPressed)
            {
                timetableDetailPanel.ActionOnAllNextStopItems(this, stop =>
                {
                    stop.ButtonMinus.Highlight();
                });
                ButtonMinusTooltip.enabled = false;
            }
            
            if ((perpetualKeyWasPressed && !perpetualKeyPressed) || (secondaryModifKeyWasPressed && !secModifKeyPressed))
            {
                timetableDetailPanel.ClearNextAndPreviousHighlights();
                ButtonMinusTooltip.enabled = true;
            }
            
            perpetualKeyWasPressed = perpetualKeyPressed;
            secondaryModifKeyWasPressed = secModifKeyPressed;
        }
    }
}
