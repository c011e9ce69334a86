/*
 * Draws the floating label of a train on the board: its reporting number, optionally a destination
 * and time, a direction icon, and a frame that animates in while the train is highlighted or
 * selected. UpdateTrainText chooses text and colour from the train's schedule and stop reasons,
 * then measures the rendered text to size the frame. It passes that width to SetHighlighted, which
 * runs DOTween animations built in Awake and shows or hides the timeline. Research flags gate the
 * destination text and the colouring, and OnEnable must run before UpdateTrainText so that colors
 * and timeController are set.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Train;
using UnityEngine;

namespace Game.Board {
    public class TrainLabel : MonoBehaviour
    {
        public TrainLabelPart NormalLabel;
        public SpriteRenderer NormalLabelSpriteRenderer;
        public Sprite NormalLabelSprite;
        public Sprite HighlightedLabelSprite;
        public SimpleDestinations Timeline;
        public bool ShowShortVersion = false;
        public Color TextNormalColor;
        private Colors colors;
        private ITimeController timeController;
        private bool hasLabelWithDestination;
        private bool hasLabelColoring;
        private bool wasHighlighted = false;
        private Tween resizeTween = null;
        private Sequence highlightSequence = null;

        private void Awake() {
            // Initialize animation sequence to prevent allocation when frame is highlighted
            this.highlightSequence = DOTween.Sequence().Pause()
                .Append(NormalLabelSpriteRenderer.transform.DOLocalMove(new Vector3(0, -16, 0), 0.05f, false))
                .Append(NormalLabelSpriteRenderer.transform.DOScale(new Vector3(1.1f, 1.2f, 1.2f), 0.05f))
                .Append(NormalLabelSpriteRenderer.transform.DOPunchScale(new Vector3(0.08f, 0.08f, 0), 0.1f, 10, 1))
                .SetAutoKill(false).OnKill(() => this.highlightSequence = null);
            // The timeline starts hidden, and SetHighlighted shows it.
            Timeline.Hide();
        }
        
        private void OnDestroy() {
            this.highlightSequence?.Kill();
        }

        public void OnEnable() {
            this.colors = MainControllerHolder.Current.GetColors();
            this.timeController = Ctx.Deps.GameControllers.TimeController;
            // These handlers are removed in OnDisable, so repeated enable and disable cycles do
            // not stack subscriptions.
            Ctx.Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
            
            // Reads the current research state immediately rather than waiting for the next event.
            ResearchCompleted(null);
        }

        private void OnDisable() {
            Ctx.Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, this.LevelStarted);
        }

        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // The argument is ignored and both flags are re-read from the research controller,
            // which is why null can be passed in.
            this.hasLabelWithDestination = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.TrainNumberWithDestination);
            this.hasLabelColoring = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.TrainNumberColoring);
        }

        private void LevelStarted(object[] args)
        {
            ResearchCompleted(null);
        }

        /// <summary>
        /// Shows the frame only while highlighted and raises the frame and text sorting orders (310
        /// and 320 instead of -10 and -8), so a highlighted label draws above unhighlighted ones.
        /// </summary>
        private void SetHighlighted(Train.Train train, bool highlighted, float width)
        {
            NormalLabelSpriteRenderer.enabled = highlighted;
            NormalLabelSpriteRenderer.sprite = highlighted ? HighlightedLabelSprite : NormalLabelSprite;
            NormalLabelSpriteRenderer.color = highlighted ? Color.white : colors.UiSecondaryColor;
            NormalLabelSpriteRenderer.sortingOrder = highlighted ? 310 : -10;
            
            NormalLabel.SetOrder(highlighted ? 320 : -8);
            if (highlighted && !this.wasHighlighted) {
                // On entering the highlight, the frame starts from zero size so the resize tween
                // below grows it out.
                this.NormalLabelSpriteRenderer.size = Vector2.zero; 
                this.highlightSequence.Play();
            }

            // To prevent animation when text moves slightly by one pixel
            if (Math.Abs(width - NormalLabelSpriteRenderer.size.x) > 1f)
            {
                // For example, a width of 300 with the frame at 299.5 starts no tween. A running
                // tween is completed first so only one tween drives the size, and the height is
                // fixed at 60.
                this.resizeTween?.Complete();
                this.resizeTween = DOTween.To(
                    () => NormalLabelSpriteRenderer.size,
                    value => NormalLabelSpriteRenderer.size = value,
                    new Vector2(width, 60), 0.05f
                ).OnKill(() => resizeTween = null).Play();
            }
            
            if (!highlighted && this.wasHighlighted) {
                // The tween is completed before zeroing the size, because otherwise its final step
                // would restore the width. The sequence is rewound so the next highlight replays
                // it from the start.
                this.resizeTween?.Complete();
                NormalLabelSpriteRenderer.size = Vector2.zero;
                this.highlightSequence.Rewind();
            }
            
            if (highlighted) {
                // The timeline is refreshed on every highlighted update but shown only when it is
                // hidden.
                Timeline.DisplayTrain(train);
                if (!Timeline.IsShown()) {
                    Timeline.Show();
                }
            }
            else {
                Timeline.Hide();
            }

            this.wasHighlighted = highlighted;
        }

        public void SetNumber(string reportingNumber) {
        }

        public void SetDirection(RailroadDirection trainDirection)
        {
            NormalLabel.SetDirection(trainDirection);
        }

        public void UpdatePosition(Vector3 position, bool local = true) {
            if (local) {
                // TextOffset is added whether the position is given in local or world space.
                transform.localPosition = position + TrainMetrics.TextOffset;
            }
            else {
                transform.position = position + TrainMetrics.TextOffset;
            }
        }

        public void UpdateTrainText(BoardTrain boardTrain) {
            if (boardTrain == null || boardTrain.Train == null) {
                NormalLabel.gameObject.SetActive(false);
                return;
            }

            // The direction icon is left as it was when the direction is unknown.
            if (boardTrain.Direction != null) {
                this.SetDirection(boardTrain.Direction.Value);
            }

            var blink = false;
            var textColor = this.TextNormalColor;
            switch (ShowShortVersion) {
                // The long form needs the destination research and ShowShortVersion off; every
                // other case shows just the reporting number.
                case false when hasLabelWithDestination: {
                    var next = boardTrain.Train.NextStationVisit();
                    var time = "";
                    var last = boardTrain.Train.LastVisited;
                    // While the last visited station has not been departed, the time shows what is
                    // left until that visit's To time as MM:SS. At or under MinutesToHardAlert the
                    // text blinks in the highlight colour; otherwise, at or under MinutesToAlert,
                    // it takes the default colour. The hard alert is tested first.
                    if (last != null && !last.Departed) {
                        var delta = last.To - this.timeController.CurrentTime;

                        time = Utils.StringUtils.TimeMMSS(delta);

                        if (delta.TotalMinutes <= TrainMetrics.MinutesToHardAlert) {
                            blink = true;
                            textColor = this.colors.HighlightedColor;
                        }
                        else if (delta.TotalMinutes <= TrainMetrics.MinutesToAlert) {
                            textColor = this.colors.DefaultColor;
                        }
                        else {
                            textColor = this.TextNormalColor;
                        }
                    }
                    else if (next != null) {
                        // With relative times, the next visit shows no clock time.
                        time = next.RelativeTimes
                            ? ""
                            : Utils.StringUtils.TimeHHMM(next.From);
                        textColor = this.TextNormalColor;
                    }

                    if (next != null) {
                        // The text joins the number, the destination and, when not blank, the time
                        // with middle dots; "x" stands in for the destination when there is no
                        // next visit.
                        NormalLabel.SetText($"{boardTrain.Train.ReportingNumber} · {next.DestinationText()} {(Utils.StringUtils.IsNullEmptyOrWhiteSpace(time) ? "" : "· " + time)}");
                    }
                    else {
                        NormalLabel.SetText(
                            $"{boardTrain.Train.ReportingNumber} · x {(Utils.StringUtils.IsNullEmptyOrWhiteSpace(time) ? "" : "· " + time)}");
                    }

                    NormalLabel.TimeText.text = time;
                    break;
                }
                default: {
                    NormalLabel.SetText(boardTrain.Train.ReportingNumber);
                    NormalLabel.TimeText.text = string.Empty;
                    break;
                }
            }
            
            // A station stop keeps the schedule colour. The other listed stop reasons override it:
            // default colour while the train still moves, highlight colour with blinking once it
            // has stopped.
            if (!boardTrain.Train.StopReasons.Contains(StopReason.Station)) {
                if (boardTrain.Train.StopReasons.Contains(StopReason.Semaphore)
                    || boardTrain.Train.StopReasons.Contains(StopReason.AutoBlock)
                    || boardTrain.Train.StopReasons.Contains(StopReason.IncompleteSchedule)
                    || boardTrain.Train.StopReasons.Contains(StopReason.UnfinishedTrial))
                {
                    if (boardTrain.Train.CurrentSpeed > 0) {
                        textColor = this.colors.DefaultColor;
                    }
                    else {
                        textColor = this.colors.HighlightedColor;
                        blink = true;
                    }
                }
            }

            // Both blinking and text colour depend on the colouring research; without it, blinking
            // is turned off and the text colour is left unchanged.
            if (blink && hasLabelColoring) {
                NormalLabel.EnsureBlinking(this.colors.HighlightedColor);
            } else {
                NormalLabel.EnsureNotBlinking();
            }

            SetLabelTextColor(textColor);
            // The width is the rendered text width plus a 100-unit margin; when a time is shown,
            // its rendered width (never below 0) is subtracted and another 100 is added.
            var sz = NormalLabel.Text.GetRenderedValues(true).x + 100f; // + size for margins/text
            if (!Utils.StringUtils.IsNullEmptyOrWhiteSpace(NormalLabel.TimeText.text))
            {
                float timeTextValue = NormalLabel.TimeText.GetRenderedValues(true).x;
                if (timeTextValue < 0)
                    timeTextValue = 0;
                sz -= timeTextValue;
                sz += 100f;
            }

            // to prevent resizing on every frame, calculate size only if changed
            if (sz > 0f) {
                // Rounding up to a multiple of 50 keeps the width steady while the text changes
                // slightly, so 537 becomes 550.
                sz = (float) Math.Ceiling(sz / 50f ) * 50f;
                this.SetHighlighted(boardTrain.Train, boardTrain.IsHighlighted || boardTrain.IsSelected, sz);
            }
        }

        
        private void SetLabelTextColor(Color color)
        {
            if (!hasLabelColoring) {
                return;
            }
            
            NormalLabel.SetColor(color);
        }
    }
}
