/*
 * Base behaviour for a button that shifts the arrival and departure of the station visit being
 * edited, by amounts each subclass supplies. Each UI update it asks the subclass whether the shift
 * would clash with another visit or move the visit into the past. It then enables the button and
 * turns on one of three tooltips. A click forwards the shift to the visit editor panel. While the
 * past check blocks the button, hovering it highlights the next-instance button of the train
 * navigator.
 */
using System;
using Game.Controller;
using Game.Context;
using UnityEngine.UI;
using UIElements;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using Utils;

namespace Game.Hud.Detail.TrainPanel {
    public abstract class ShiftScheduleButton : AbstractUiView, IPointerEnterHandler, IPointerExitHandler {
        public MultiTargetButton Button;
        public Tooltip InteractableTooltip;
        public Tooltip PastProtectionActiveTooltip;
        public Tooltip OtherVisitConflictTooltip;
        private Highlighter highlighter;
        /// <summary>
        /// Set in OnUiUpdate and read on pointer enter, so the hover highlight follows the state of
        /// the last UI update.
        /// </summary>
        private bool pastProtectionActive;

        protected static readonly TimeSpan plusOneMinute = TimeSpan.FromMinutes(1);
        protected static readonly TimeSpan minusOneMinute = TimeSpan.FromMinutes(-1);
        
        protected abstract TimeSpan ArrivalAdjustment { get; }
        protected abstract TimeSpan DepartureAdjustment { get; }

        protected abstract bool WouldCauseConflict();
        protected abstract bool WouldUpdatePast();

        protected Game.Schedule.StationVisit EditedStationVisit => Deps.DetailPanel.TrainDetail.VisitEditorPanel.StationVisit;
        protected Train.Train EditedTrain => Deps.DetailPanel.TrainDetail.Train;
        
        protected override void OnUiUpdate() {
            if (EditedTrain == null)
                return;
            bool causesConflict = WouldCauseConflict();
            bool updatesPast = WouldUpdatePast();
            bool interactable = !causesConflict && !updatesPast;
            Button.interactable = interactable;
            InteractableTooltip.enabled = interactable;
            // This is true exactly when updatesPast is true, because updatesPast already makes
            // interactable false.
            pastProtectionActive = !interactable && updatesPast;
            PastProtectionActiveTooltip.enabled = pastProtectionActive;
            // When both checks fail, the past tooltip wins, so at most one of the two blocking
            // tooltips is enabled.
            OtherVisitConflictTooltip.enabled = !interactable && causesConflict && !updatesPast;
        }

        public void AdjustTime() {
            // A non-stop visit has one passing time, so arrival and departure move together by one
            // delta. The arrival delta is used if it is non-zero, otherwise the departure delta.
            // Example: arrival 0 and departure +1 minute on a non-stop visit gives (+1, +1).
            if (EditedStationVisit == null || !EditedStationVisit.NonStop)
                Deps.DetailPanel.TrainDetail.VisitEditorPanel.AdjustTime(ArrivalAdjustment, DepartureAdjustment);
            else if (ArrivalAdjustment != TimeSpan.Zero) 
                Deps.DetailPanel.TrainDetail.VisitEditorPanel.AdjustTime(ArrivalAdjustment, ArrivalAdjustment);
            else 
                Deps.DetailPanel.TrainDetail.VisitEditorPanel.AdjustTime(DepartureAdjustment, DepartureAdjustment);
        }

        protected bool IsInPast(TimeSpan visitTime) => visitTime < Ctx.Deps.GameControllers.TimeController.CurrentTime;
        
        /// <summary>
        /// Example: a visit at 10:05 with a delta of -10 minutes lands at 9:55, which is in the
        /// past when the current time is 10:00.
        /// </summary>
        protected bool WillVisitBeInPast(TimeSpan visitTime, TimeSpan delta) => visitTime + delta < Ctx.Deps.GameControllers.TimeController.CurrentTime;
        
        protected bool CanShortenStop() {
            if (EditedStationVisit == null)
                return false;
            // This is strictly greater, so a stop lasting exactly DefaultStopDuration cannot be
            // shortened. With no edited visit it returns false.
            return EditedStationVisit.To - EditedStationVisit.From > TrainController.DefaultStopDuration;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // Any earlier highlight is cleared first, so a second enter without an exit never
            // leaves two highlights.
            if (highlighter != null)
                ClearHighlighter();
            if (!pastProtectionActive)
                return;
            highlighter = Ctx.Deps.HighlightController.Highlight(
                Game.Context.Ctx.Deps.DetailPanel.TrainDetail.TrainInstancesNavigator.NextInstance.RectTransform());
        }
        
        public void OnPointerExit(PointerEventData eventData) => ClearHighlighter();
        
        private void ClearHighlighter() {
            // Guards repeated exits and exits that follow an enter which created no highlight.
            if (highlighter == null)
                return;
            highlighter.Clear();
            highlighter = null;
        }
    }
}
