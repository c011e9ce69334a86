/*
 * Renders one pooled entry of a train's timetable or contract route: it takes a Viewable and
 * copies its destination, time, reward, highlight and reuse flags into text fields, connecting
 * lines and a button. Three nested Viewable types adapt a scheduled StationVisit, a single
 * contracted visit, or a group of contracted stations to that interface. Owners call
 * SetDestination after taking the object from the pool, may later call UpdateDisplayedTime,
 * HighlightDestination and UpdateEditingHighlight to refresh it, call FirstDestination or
 * LastDestination to hide end lines, and call Reset when it goes back.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using TMPro;

namespace Game.Hud
{
    /// Contains a train's timetable or other train position information
    public class Destination: Pool.PooledObject
    {
        /// <summary>
        /// The members Destination reads from every entry; a new kind of entry needs only a new
        /// implementation. The Display flags gate which fields get written, and Static makes
        /// SetDestination stop right after the reward.
        /// </summary>
        public interface Viewable
        {
            bool DisplayDestination { get; }
            string Destination { get; }
            Station Station { get; }
            
            bool DisplayTime { get; }
            bool RefreshTimeOnUpdate { get; }
            bool NonStop { get; }
            bool ExactTimesKnown { get; }
            TimeSpan From { get; }
            TimeSpan To { get; }
            TimeSpan Duration { get; }

            bool DisplayReward { get; }
            string Reward { get; }
            
            bool Highlighted { get; set; }
            bool HighlightedForEdit { get; }
            bool DisplayReuseIndication { get; }
            bool Static { get; }
            bool IsSingleStation { get; }
            
            void OnClick();
            void OnPointerEnter();
            void OnPointerExit();
        }

        /// <summary>
        /// Adapts a visit from a train's schedule; times come straight from the visit, and a click
        /// either retargets the visit editor or opens the station.
        /// </summary>
        public class StationVisitViewable : Viewable
        {
            public readonly StationVisit StationVisit;
            private readonly Detail.TrainPanel.VisitEditorPanel visitEditorPanel;

            /// <summary>
            /// isStatic seeds Static; the first OnClick clears it and nothing sets it back.
            /// </summary>
            public StationVisitViewable(StationVisit stationVisit, Train.Train train, bool isStatic)
            {
                StationVisit = stationVisit;
                Static = isStatic;
                
                // The editor panel is looked up only when game controllers exist; otherwise
                // visitEditorPanel stays null and HighlightedForEdit is always false.
                if (Ctx.Deps.GameControllers != null)
                {
                    visitEditorPanel = Ctx.Deps.GameControllers.DetailPanel.TrainDetail.VisitEditorPanel;
                }
                
                // For a reuse-type contract the reuse icon goes on the train's first scheduled or
                // first visited stop; for a keep-type contract, below, on the last scheduled stop.
                // Any other case leaves the flag false.
                if (train?.Contract?.IsReuseType == true 
                    && (stationVisit == train.FirstScheduled || stationVisit == train.FirstVisited))
                {
                    DisplayReuseIndication = true;
                }
                if (train?.Contract?.IsKeepType == true 
                    && stationVisit == train.LastScheduled)
                {
                    DisplayReuseIndication = true;
                }
            }

            public bool DisplayDestination => true;
            public Station Station => StationVisit.Station;
            public string Destination => StationVisit.DestinationText() ?? "";
            public bool DisplayTime => true;
            public bool RefreshTimeOnUpdate => false;
            public bool NonStop => StationVisit.NonStop;
            public bool ExactTimesKnown => !StationVisit.RelativeTimes;
            public TimeSpan From => StationVisit.From;
            public TimeSpan To => StationVisit.To;
            public TimeSpan Duration => StationVisit.To - StationVisit.From;
            public bool DisplayReward => false;
            public string Reward => null;
            public bool Highlighted { get; set; } = false;
            /// <summary>
            /// True only while the visit editor is shown and editing a visit equal to this one.
            /// </summary>
            public bool HighlightedForEdit => visitEditorPanel != null && visitEditorPanel.IsShown() 
                                              && visitEditorPanel.StationVisit != null 
                                              && visitEditorPanel.StationVisit.Equals(StationVisit);
            public bool DisplayReuseIndication { get; }
            public bool Static { get; private set; }
            public bool IsSingleStation => true;

            public void OnClick()
            {
                Static = false;
                // With the editor open, a click only switches which visit is being edited and does
                // not open the station panel.
                if (Ctx.Deps.GameControllers.DetailPanel.TrainDetail.VisitEditorPanel.IsShown())
                {
                    Ctx.Deps.GameControllers.DetailPanel.TrainDetail.VisitEditorPanel.SetCurrentlyEditing(StationVisit);
                    return;
                }

                Ctx.Deps.GameControllers.DetailPanel.ShowStation(Station, false, true);
            }

            public void OnPointerEnter()
            {
            }

            public void OnPointerExit()
            {
            }
        }
        
        /// <summary>
        /// Adapts one contracted visit; its times come from the optional Offset and are zero
        /// whenever no offset is known.
        /// </summary>
        public class ContractedStationVisitViewable : Viewable
        {
            private readonly Game.Contract.ContractedStationVisit visit;
            private readonly TimeSpan? originTime;
            
            public ContractedStationVisitViewable(
                Game.Contract.ContractedStationVisit visit, Game.Contract.Contract contract, TimeSpan? originTime = null)
            {
                this.visit = visit;
                this.originTime = originTime;
                // Only one-off contracts ask to have their times recomputed on non-forced
                // UpdateDisplayedTime calls.
                RefreshTimeOnUpdate = contract.ContractType == Game.Contract.ContractType.OneOff;
                if (contract?.IsReuseType == true 
                    && visit == contract.Origin)
                {
                    DisplayReuseIndication = true;
                }

                if (contract?.IsKeepType == true 
                    && visit == contract.Destination)
                {
                    DisplayReuseIndication = true;
                }
            }

            public bool DisplayDestination => true;
            public string Destination => Station.Name;
            public Station Station => visit.Station;
            public bool DisplayTime => true;
            public bool RefreshTimeOnUpdate { get; }
            public bool NonStop => visit.NonStop;
            public bool ExactTimesKnown => visit.Offset.HasValue;
            public TimeSpan From => CalculateFrom();
            public TimeSpan To => CalculateTo();
            public TimeSpan Duration => visit.Duration;
            public bool DisplayReward => false;
            public string Reward => null;
            public bool Highlighted { get; set; } = false;
            public bool HighlightedForEdit => false;
            public bool DisplayReuseIndication { get; }
            public bool Static => false;
            public bool IsSingleStation => true;
            
            public void OnClick()
            {
                Ctx.Deps.GameControllers.DetailPanel.ShowStation(Station, false, true);
                Ctx.Deps.GameControllers.DetailPanel.TrainDetail.VisitEditorPanel.Hide();
            }

            public void OnPointerEnter()
            {
            }

            public void OnPointerExit()
            {
            }

            /// <summary>
            /// With an origin time, From is origin plus offset, e.g. origin 08:00 and offset 0:15
            /// give 08:15. Without one, the current game time and the offset go to
            /// TimeController.CeilToNextMinute, so the value moves with the clock.
            /// </summary>
            private TimeSpan CalculateFrom()
            {
                if (!visit.Offset.HasValue)
                {
                    return TimeSpan.Zero;
                }
                
                if (originTime.HasValue)
                {
                    return originTime.Value + visit.Offset.Value;
                }

                return TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime, visit.Offset.Value);
            }
            
            /// <summary>
            /// To reuses CalculateFrom, so the example above with a 5-minute Duration gives 08:20;
            /// no offset gives zero for both.
            /// </summary>
            private TimeSpan CalculateTo()
            {
                if (!visit.Offset.HasValue)
                {
                    return TimeSpan.Zero;
                }
                
                return (CalculateFrom() + Duration);
            }
        }

        /// <summary>
        /// Stands for a set of contracted stations shown as one reward entry, with no destination,
        /// time or station. Static is true, so SetDestination writes only the reward, and a null
        /// Station makes Destination.OnClick ignore clicks.
        /// </summary>
        public class ContractedMultipleStationVisitsViewable : Viewable
        {
            public ContractedMultipleStationVisitsViewable(Game.Contract.Contract contract)
            {
                // n0 formats the maximum payment per station in the current culture with group
                // separators and no decimals, e.g. 12345.6 becomes 12,346 under English settings.
                Reward = $"{contract.PaymentPerStationMaximum:n0}";
            }
            public bool DisplayDestination => false;
            public string Destination => null;
            public Station Station => null;
            public bool DisplayTime => false;
            public bool RefreshTimeOnUpdate => false;
            public bool NonStop => false;
            public bool ExactTimesKnown => false;
            public TimeSpan From => TimeSpan.Zero;
            public TimeSpan To => TimeSpan.Zero;
            public TimeSpan Duration => TrainController.DefaultStopDuration;
            public bool DisplayReward => true;
            public string Reward { get; }
            public bool Highlighted { get; set; } = false;
            public bool HighlightedForEdit => false;
            public bool DisplayReuseIndication => false;
            public bool Static => true;
            public bool IsSingleStation => false;

            public void OnClick()
            {
            }

            public void OnPointerEnter()
            {
            }

            public void OnPointerExit()
            {
            }
        }

        public TextMeshProUGUI Dest;
        public TextMeshProUGUI Time;
        public TextMeshProUGUI Reward;
        public Image LeftLine;
        public Image RightLine;
        public GameObject ReuseIcon;
        public GameObject MultiDestination;
        public GameObject StandardDestination;
        public CachedLocalizedString LsAnyPlatform;
        public CachedLocalizedString LsPassing;
        public CachedLocalizedString LsStopsFor;
        public MultiTargetButton ClickButton;
        public EventTrigger EventTrigger;
        public bool Highlighted = false;
        /// <summary>
        /// Set by SetDestination and cleared by Reset; the refresh, click and pointer methods read
        /// it, so SetDestination must run first.
        /// </summary>
        private Viewable viewable;
        private ColorBlock buttonColors;
        private ColorBlock buttonColorsEdit;

        /// <summary>
        /// ColorBlock is a struct, so each field below holds its own copy of the button's colours:
        /// the unchanged set, and an edit set whose normal and highlighted colours are UiOrange.
        /// UpdateEditingHighlight swaps between the two.
        /// </summary>
        private void Awake()
        {
            LsPassing.GetLocalizedString();
            LsStopsFor.GetLocalizedString();
            LsStopsFor.GetLocalizedString();

            buttonColors = ClickButton.colors;

            buttonColorsEdit = ClickButton.colors;
            buttonColorsEdit.highlightedColor = Ctx.Deps.Colors.UiOrange;
            buttonColorsEdit.normalColor = Ctx.Deps.Colors.UiOrange;
        }

        /// <summary>
        /// Called when the entry returns to the pool; it turns back on both lines that
        /// FirstDestination or LastDestination may have hidden.
        /// </summary>
        public void Reset()
        {
            viewable = null;
            RightLine.enabled = true;
            LeftLine.enabled = true;
        }

        /// <summary>
        /// The single/multi panels and the reward are applied for every viewable. A static viewable
        /// returns before lines, text, time, highlight and reuse icon are touched, so those keep
        /// whatever state the pooled object already had.
        /// </summary>
        public void SetDestination(Viewable viewable)
        {
            this.viewable = viewable;

            MultiDestination.SetActiveWithCheck(!viewable.IsSingleStation);
            StandardDestination.SetActiveWithCheck(viewable.IsSingleStation);
            if (viewable.DisplayReward)
            {
                Reward.text = viewable.Reward;
            }
            
            if (viewable.Static)
            {
                return;
            }
            
            RightLine.enabled = true;
            LeftLine.enabled = true;
            
            UpdateDisplayedDestination();
            UpdateDisplayedTime();
            HighlightDestination();
            UpdateEditingHighlight();
            // Copies the viewable's flag into the public field after the button state has been set
            // from it.
            Highlighted = viewable.Highlighted;
            ReuseIcon.gameObject.SetActive(viewable.DisplayReuseIndication);
        }

        public void UpdateEditingHighlight()
        {
            if (viewable.HighlightedForEdit)
            {
                ClickButton.colors = buttonColorsEdit;
            }
            else
            {
                ClickButton.colors = buttonColors;
            }
        }

        public void HighlightDestination()
        {
            if (viewable.Highlighted)
            {
                ClickButton.Highlight();
            }
            else
            {
                ClickButton.ClearHighlight();
            }
        }

        /// <summary>
        /// force defaults to true; with force false only entries whose viewable sets
        /// RefreshTimeOnUpdate change, i.e. one-off contracted visits. Nothing is written when
        /// DisplayTime is false.
        /// </summary>
        public void UpdateDisplayedTime(bool force = true)
        {
            if (!force && !viewable.RefreshTimeOnUpdate)
            {
                return;
            }
            
            if (viewable.DisplayTime)
            {
                if (viewable.ExactTimesKnown)
                {
                    // With known times, a non-stop visit shows the italic passing label and its
                    // From time; any other shows From - To, both as HH:MM.
                    Time.text = viewable.NonStop ? $"<i>{LsPassing.GetLocalizedString()}</i> {StringUtils.TimeHHMM(viewable.From)}" 
                        : $"{StringUtils.TimeHHMM(viewable.From)} - {StringUtils.TimeHHMM(viewable.To)}";
                }
                else
                {
                    // Unknown times fall back to the stop length: passing for non-stop visits,
                    // minutes under two hours (a 45-minute stop shows 45 min), hours and minutes
                    // from two hours on.
                    if (viewable.NonStop)
                    {
                        Time.text = $"<i>{LsPassing.GetLocalizedString()}</i>";
                    }
                    else if (viewable.Duration < TimeSpan.FromHours(2))
                    {
                        Time.text = $"{LsStopsFor.GetLocalizedString()} {viewable.Duration.TotalMinutes} min";
                    }
                    else
                    {
                        // TotalHours may be fractional, e.g. 2 h 30 min gives TotalHours 2.5,
                        // so it is truncated to whole hours beside Minutes 30.
                        Time.text = $"{LsStopsFor.GetLocalizedString()} {(int)viewable.Duration.TotalHours} h {viewable.Duration.Minutes} min";
                    }
                }
            }
        }

        public void UpdateDisplayedDestination()
        {
            if (viewable.DisplayDestination)
            {
                Dest.text = viewable.Destination;
            }
        }

        /// To be called when inserting into the middle of the list
        public void SetCustomDestination(string text)
        {
            Dest.text = text;
            // The time object is hidden here, and SetDestination never makes it active again.
            ReuseIcon.SetActiveWithCheck(false);
            Time.gameObject.SetActiveWithCheck(false);
        }

        /// <summary>
        /// Callback fed into the UI
        /// </summary>
        [UsedImplicitly]
        public void OnClick()
        {
            // Entries without a station, such as the multiple-station reward entry, ignore the
            // click.
            if (viewable.Station == null)
            {
                return;
            }
            viewable.OnClick();
        }

        [UsedImplicitly]
        public void OnPointerEnter()
        {
            // Only the scheduled and contracted visit viewables are used here, and all their
            // pointer handlers are empty.
            viewable.OnPointerEnter();
        }

        [UsedImplicitly]
        public void OnPointerExit()
        {
            viewable.OnPointerExit();
        }

        /// <summary>
        /// Hide the line leading to the next destination
        /// </summary>
        public void LastDestination()
        {
            // Reset and SetDestination for a non-static viewable turn this line back on, so call
            // this after SetDestination.
            RightLine.enabled = false;
        }

        /// <summary>
        /// Hide the line leading from the previous destination
        /// </summary>
        public void FirstDestination()
        {
            // Reset and SetDestination for a non-static viewable turn this line back on, so call
            // this after SetDestination.
            LeftLine.enabled = false;
        }
    }
}
