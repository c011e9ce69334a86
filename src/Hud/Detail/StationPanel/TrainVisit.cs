/*
 * One train's visit drawn as a bar on a timeline row. Timeline creates it and calls Init; each UI
 * update then sizes and places the bar from the visit's times via timeline.XPosition and picks a
 * past, passing or stopping color. The bar blinks while the train's first scheduled visit is
 * waiting at the station. Hovering plays a punch tween and a sound, shows the popup and highlights
 * the train on the board. Clicking hands the train to the play-mode input controller or the editor
 * timetable. As the Colorable of its Blinker, it swaps the button between highlight and normal
 * color blocks through CurrentColor.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Controller;
using Game.Schedule;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud.Detail.StationPanel {
    public class TrainVisit : AbstractUiView, IPointerEnterHandler, UIElements.Colorable, IPointerExitHandler, IPointerClickHandler {

        public RectTransform Rectangle;
        public GameObject MinSizer;
        public MultiTargetButton Background;
        public TMP_Text IconIncoming;
        public StudioEventEmitter HoverSound;
        public TrainPopup TrainPopup;
        private Timeline timeline;

        public Train.Train Train;
        public StationVisit DisplayedVisit;

        private LayoutElement layoutElement;

        private Blinker blinker;

        protected override void Awake() {
            base.Awake();
            TrainPopup.Hide();
            layoutElement = MinSizer.GetComponent<LayoutElement>();
            this.blinker = gameObject.AddComponent<Blinker>();
            this.HoverSound = GetComponent<StudioEventEmitter>();
            blinker.Colorable = this;
            // Built once and kept alive so each hover can Restart it; OnKill clears the field.
            overTween = transform.DOPunchScale(new Vector3(0.09f, 0.09f, 0), 0.2f, 10, 1).SetAutoKill(false)
                .OnKill(() => overTween = null);
            // Must run before the copies below, which store BlinkingColor as their highlighted
            // color; ColorBlock is a struct, so the two copies are independent.
            AssignColors();
            colors = MainControllerHolder.Current.GetColors();
            buttonColors = Background.colors;
            buttonColorsHighlight = Background.colors;
            buttonColorsHighlight.highlightedColor = BlinkingColor;
            buttonColors.highlightedColor = BlinkingColor;
            // Removed again in OnDestroy, so a destroyed bar no longer receives color changes.
            Ctx.Deps.EventManager.ColorPreferenceChanged += AssignColors;
        }

        private void AssignColors() {
            PassingColor = Ctx.Deps.Colors.TimelinePassingColor;
            StoppingColor = Ctx.Deps.Colors.TimelineStoppingColor;
            PastColor = Ctx.Deps.Colors.TimelinePastColor;
            BlinkingColor = Ctx.Deps.Colors.TimelineBlinkingColor;
        }

        private void OnDestroy() {
            Ctx.Deps.EventManager.ColorPreferenceChanged -= AssignColors;
            overTween?.Kill();
        }

        public void Init(Timeline timeline, Train.Train train, StationVisit displayedVisit) {
            this.timeline = timeline;
            this.Train = train;
            this.DisplayedVisit = displayedVisit;
            TrainPopup.gameObject.SetActive(false);
        }

        protected override void OnUiUpdate() {
            base.OnUiUpdate();
            if (Train == null) {
                return;
            }

            if (Train.ScheduledVisits.Count == 0) {
                return;
            }

            if (DisplayedVisit == null) {
                return;
            }

            TimeSpan from;
            // The first scheduled visit's bar starts at PrepareTime; a stop gets one extra minute
            // before arrival, and a pass gets none.
            if (DisplayedVisit == Train.FirstScheduled) {
                from = Train.PrepareTime;
            } else if (DisplayedVisit.NonStop) {
                from = DisplayedVisit.From;
            } else {
                from = DisplayedVisit.From - TimeSpan.FromMinutes(1);
            }
            TimeSpan to = DisplayedVisit.To + TimeSpan.FromMinutes(1);

            float startOfTime = timeline.XPosition(DisplayedVisit.From);
            float startOfBlocked = timeline.XPosition(from);
            float finish = timeline.XPosition(to);

            // startPosition is the midpoint of startOfBlocked and startOfTime. For example, a stop
            // from 12:30 to 12:32 has startOfBlocked 7 units before startOfTime, so the bar sits
            // 3.5 units before arrival. Its width runs from 12:29 to 12:33, which is 28 units.
            var difference = (startOfBlocked - startOfTime) / 2;
            var startPosition = startOfBlocked - difference;
            var length = finish - startOfBlocked;

            layoutElement.preferredWidth = length;
            Rectangle.anchoredPosition = new Vector2(startPosition, Rectangle.anchoredPosition.y);

            var endTime = DisplayedVisit.To.Add(TimeSpan.FromMinutes(1));
            // If GameControllers is null the lifted comparison is false, so only the actual-visits
            // test can mark the bar as past.
            if (endTime < Ctx.Deps.GameControllers?.TimeController.CurrentTime ||
                (Train.ActualVisits.Count != 0 && !Train.OnBoard)) {
                currentColor = PastColor;
            } else {
                currentColor = DisplayedVisit.NonStop ? PassingColor : StoppingColor;
            }

            buttonColors.normalColor = currentColor;
            Background.colors = buttonColors;

            // The incoming icon shows only on the train's first scheduled visit; every other
            // branch hides it.
            if (Train.FirstScheduled.Equals(DisplayedVisit)) {
                IconIncoming.enabled = true;
            } else if (Train.LastScheduled.Equals(DisplayedVisit)) {
                IconIncoming.enabled = false;
            } else if (Train.NextStationVisit() != null) {
                IconIncoming.enabled = false;
            } else {
                IconIncoming.enabled = false;
            }

            // Blinks, using the highlight color block, while this is the first scheduled visit and
            // the train waits at that station.
            if (Train.FirstScheduled.Equals(DisplayedVisit) && DisplayedVisit.Station.WaitingTrains.Contains(Train)) {
                blinker.EnsureBlinking();
                Background.colors = buttonColorsHighlight;
            } else {
                blinker.EnsureNotBlinking();
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if (Train == null) {
                return;
            }

            overTween.Restart();
            HoverSound.Play();
            TrainPopup.Display(Train);
            if (Train.BoardTrain != null) {
                Train.BoardTrain.IsHighlighted = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            if (Train == null) {
                return;
            }

            TrainPopup.Hide();
            if (Train.BoardTrain != null) {
                Train.BoardTrain.IsHighlighted = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (Train == null) {
                return;
            }

            // Other game modes ignore the click.
            if (Ctx.Deps.CurrentMode == GameMode.Play) {
                Ctx.Deps.InputController.TrainClicked(Train, this);
            } else if (Ctx.Deps.CurrentMode == GameMode.Editor) {
                Ctx.Deps.DetailPanel.TimetablePanel.ItemClicked(Train);
                Ctx.Deps.DetailPanel.TimetablePanel.EditorDetailPanel
                    .TimetableDetailPanel.HighlightStop(DisplayedVisit);
            }
        }
        
        private ColorBlock buttonColors;
        private ColorBlock buttonColorsHighlight;

        public Color CurrentColor {
            // Reports the alternative color while the button is selected, otherwise the color
            // chosen in OnUiUpdate.
            get => Background.IsSelected() ? AlternativeColor : currentColor;
            set {
                // Only AlternativeColor switches to the highlight block; any other value restores
                // the normal one.
                if (value == AlternativeColor) {
                    Background.Highlight();
                    Background.colors = buttonColorsHighlight;
                }
                else {
                    Background.ClearHighlight();
                    Background.colors = buttonColors;
                }
            }
        }
        
        public Color AlternativeColor => colors.UiHighlightColor;

        public Color DefaultColor => colors.DefaultColor;

        private Tweener overTween;
        /// <summary>
        /// Taken from MainControllerHolder in Awake; supplies AlternativeColor and DefaultColor.
        /// </summary>
        private Board.Colors colors;
        private Color currentColor;
        public Color PassingColor;
        public Color StoppingColor;
        public Color PastColor;
        public Color BlinkingColor;
    }
}
