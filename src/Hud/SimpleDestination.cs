/*
 * Shows one stop of a train's schedule as a pooled HUD row: a station sign plus a first, middle,
 * last or omitted layout and line and stop images. SetDestination binds a visit and its train and
 * picks the layout. The owning list then sets State and calls RefreshByState, which decides
 * visibility and layout. Each frame, Update blinks the lines from State and the train's speed, and
 * plays the sign's emissive pulse only on the visit the train heads to next. The pulse sequence is
 * rebuilt on every binding and reused through Play and Rewind.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud
{
    public class SimpleDestination : Pool.PooledObject
    {
        /// <summary>
        /// Resolved once and shared by every instance; used to read and write the emissive color of
        /// the sign background material.
        /// </summary>
        private static readonly int emissiveColorId =
            Shader.PropertyToID("Color_84dbf9737e484099a99d3da1933b06e2");

        [Header("Station sign")]
        public StationSignUi StationSign;
        
        [Header("Layouts")]
        public GameObject LayoutFirstDestination;
        public GameObject LayoutLastDestination;
        public GameObject LayoutOmittedDestination;
        public GameObject LayoutMiddleDestination;
        public GameObject StoppingIndicator;
        
        [Header("Lines")]
        public List<Image> LeftLines;
        public List<Image> RightLines;
        public List<Image> Stops;
        
        [Header("Colors")]
        public Color EffectLineColor;
        [ColorUsage(true, true)]
        public Color EmissiveHighlightColor;

        /// <summary>
        /// Read from this instance's material copy in Awake; each pulse returns to it and
        /// SetUpNextVisitAnimation resets to it.
        /// </summary>
        private Color defaultEmissiveColor;

        /// <summary>
        /// Per-line original colors, filled lazily by SetEffect the first time each active line is
        /// seen, so switching an effect off restores the color the line had before.
        /// </summary>
        private readonly Dictionary<Image, Color> defaultColors = new Dictionary<Image, Color>();
        
        /// <summary>
        /// Assigned by the owning list and read by RefreshByState (visibility and layout) and by
        /// AnimateState (line and stop effects); General, Omitted and Hidden give no line effect.
        /// </summary>
        public enum DestinationState
        {
            General,
            Omitted,
            Hidden,
            Next,
            Current,
            Previous
        }
        public DestinationState State = DestinationState.General;

        private Train.Train train;
        private StationVisit stationVisit;
        Sequence nextStationAnimation;

        /// <summary>
        /// True for visits that are neither first nor last; RefreshByState uses it to bring the
        /// middle layout back after an Omitted state.
        /// </summary>
        private bool isMiddle;

        void Awake()
        {
            //we need material instances to animate colors independently
            StationSign.NameBackgroundImage.material = Instantiate(StationSign.NameBackgroundImage.material);
            ResetDestination();
            // Captured after the material copy, so the default comes from this instance's own
            // material and later writes never reach the shared one.
            defaultEmissiveColor = GetEmissiveColor();
        }

        /// <summary>
        /// Resets layouts first so nothing from an earlier pooled use stays active. A visit that is
        /// both the train's first and last scheduled one gets only the first layout, because that
        /// check runs first.
        /// </summary>
        public void SetDestination(StationVisit stationVisit, Train.Train train)
        {
            this.train = train;
            this.stationVisit = stationVisit;
            isMiddle = false;
            ResetDestination();
            StationSign.SetStationVisit(stationVisit);
            if (train.FirstScheduled == stationVisit)
            {
                FirstDestination();
            }
            else if (train.LastScheduled == stationVisit)
            {
                LastDestination();
            }
            else
            {
                isMiddle = true;
                MiddleDestination();
            }

            SetUpNextVisitAnimation();
        }

        private Color GetEmissiveColor()
        {
            return StationSign.NameBackgroundImage.material.GetColor(emissiveColorId);
        }

        /// <summary>
        /// Builds an endless 0.8 s loop: 0.2 s easing up to the highlight, 0.2 s back to the
        /// default, then 0.4 s idle. Any earlier sequence is stopped first so two loops never drive
        /// the same material. Auto-kill is off so AnimateState can play and rewind the same
        /// sequence many times, and OnKill clears the field so the null checks elsewhere stay
        /// valid.
        /// </summary>
        private void SetUpNextVisitAnimation()
        {
            void SetEmissiveColor(Color color)
            {
                StationSign.NameBackgroundImage.material.SetColor(emissiveColorId, color);
            }

            // Restores the default color before the old loop is stopped, so the material never
            // keeps a mid-pulse color.
            SetEmissiveColor(defaultEmissiveColor);
            if (nextStationAnimation != null)
            {
                nextStationAnimation.Complete();
                nextStationAnimation.Kill();
            }

            nextStationAnimation = DOTween.Sequence()
                .Append(DOTween.To(()=> GetEmissiveColor(), 
                        x => SetEmissiveColor(x), 
                        EmissiveHighlightColor, 0.2f)
                    .SetEase(Ease.InQuad))
                .Append(DOTween.To(()=> GetEmissiveColor(), 
                        x => SetEmissiveColor(x), 
                        defaultEmissiveColor, 0.2f)
                    .SetEase(Ease.OutQuad))
                .AppendInterval(0.4f)
                .SetLoops(-1)
                .SetAutoKill(false)
                .OnKill(() => nextStationAnimation = null);
        }

        private void OnDestroy()
        {
            nextStationAnimation?.Kill();
        }

        /// <summary>
        /// Hides all four layouts and shows the sign; the stopping indicator is left as it is and
        /// only set by MiddleDestination.
        /// </summary>
        private void ResetDestination()
        {
            LayoutFirstDestination.SetActiveWithCheck(false);
            LayoutLastDestination.SetActiveWithCheck(false);
            LayoutOmittedDestination.SetActiveWithCheck(false);
            LayoutMiddleDestination.SetActiveWithCheck(false);
            StationSign.gameObject.SetActiveWithCheck(true);
        }

        private void FirstDestination()
        {
            LayoutFirstDestination.SetActiveWithCheck(true);
        }

        /// <summary>
        /// Swaps the middle layout and the sign for the omitted layout; the first and last layouts
        /// are not touched here.
        /// </summary>
        private void OmittedDestination()
        {
            LayoutMiddleDestination.SetActiveWithCheck(false);
            LayoutOmittedDestination.SetActiveWithCheck(true);
            StationSign.gameObject.SetActiveWithCheck(false);
        }

        private void MiddleDestination()
        {
            LayoutMiddleDestination.SetActiveWithCheck(true);
            LayoutOmittedDestination.SetActiveWithCheck(false);
            StationSign.gameObject.SetActiveWithCheck(true);
            // Shown only for visits where the train stops, hidden for non-stop passes.
            StoppingIndicator.SetActiveWithCheck(!stationVisit.NonStop);
        }

        private void LastDestination()
        {
            LayoutLastDestination.SetActiveWithCheck(true);
        }

        /// <summary>
        /// Omitted shows the omitted layout and Hidden deactivates the whole row. Every other state
        /// activates it and, for middle visits, switches back from the omitted to the middle
        /// layout; first and last visits keep the layout set in SetDestination.
        /// </summary>
        public void RefreshByState()
        {
            switch (State)
            {
                case DestinationState.Omitted:
                    gameObject.SetActiveWithCheck(true);
                    OmittedDestination();
                    return;
                case DestinationState.Hidden:
                    gameObject.SetActiveWithCheck(false);
                    return;
            }
            gameObject.SetActiveWithCheck(true);
            if (isMiddle)
            {
                MiddleDestination();
            }
        }

        private void Update()
        {
            // Pooled rows stay idle until SetDestination supplies a train.
            if (train == null)
            {
                return;
            }
            AnimateState();
        }

        /// <summary>
        /// Blinks from wall-clock time: t is the fractional second, so at t = 0.5 blinkWhole is
        /// true and flashLeft false. A Next row on a moving train blinks for 0.4 s of each second.
        /// A Previous row flashes in the first 0.4 s of each second while moving and stays lit when
        /// stopped. Current lights the stops steadily.
        /// </summary>
        private void AnimateState()
        {
            var t = UnityEngine.Time.realtimeSinceStartup % 1f;
            bool blinkWhole = t > 0.3 && t < 0.7;
            bool flashLeft = t < 0.4;

            bool goLeft = false;
            bool goRight = false;
            bool stopOn = false;

            switch (State)
            {
                case DestinationState.Next:
                    if (train.CurrentSpeed > 0f)
                    {
                        goRight = blinkWhole;
                    }

                    break;
                case DestinationState.Current:
                    stopOn = true;
                    break;
                case DestinationState.Previous:
                    if (train.CurrentSpeed > 0f)
                    {
                        goLeft = flashLeft;
                    }
                    else
                    {
                        goLeft = true;
                    }

                    break;
            }
            
            SetEffect(LeftLines, goRight);
            SetEffect(RightLines, goLeft);
            SetEffect(Stops, stopOn);

            // Only the visit the train heads to next pulses; on any other row a playing loop is
            // rewound to its start and paused.
            if (train.NextStationVisit() == stationVisit)
            {
                if (nextStationAnimation != null && !nextStationAnimation.IsPlaying())
                {
                    nextStationAnimation.Play();
                }
            }
            else
            {
                if (nextStationAnimation != null && nextStationAnimation.IsPlaying())
                {
                    nextStationAnimation.Rewind();
                }
            }
        }

        /// <summary>
        /// Inactive images are skipped and keep their color. An active image's current color is
        /// stored as its default the first time it is seen.
        /// </summary>
        private void SetEffect(List<Image> lines, bool effectOn)
        {
            foreach (Image line in lines)
            {
                if (!line.IsActive())
                {
                    continue;
                }
                var defaultColor = defaultColors.ContainsKey(line) ? defaultColors[line] : line.color;
                defaultColors[line] = defaultColor;
                line.color =  effectOn ? EffectLineColor : defaultColor;
            }
        }
    }
}
