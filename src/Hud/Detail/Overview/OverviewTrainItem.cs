/*
 * Draws one row of the train overview for a Train: its status text, the upcoming destinations with
 * their times, an alert highlight, and hover highlighting of the train on the board. Research
 * flags are cached by ResearchCompleted, both on show and on each research event, and they choose
 * which widgets are used: the focus button or a plain icon, the detailed (V2) or simple (V1)
 * destination block, and whether alerts highlight. OnUiUpdate rebuilds the row from the train each
 * refresh. Time texts go through a per-field cache so unchanged values are not rewritten, and
 * SetItem clears that cache when the row is given another train. The click handlers open the
 * detail panel for the train or for a cached station visit.
 */
using DG.Tweening.Plugins.Options;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Level;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.PropertyVariants;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.Overview
{
    public class OverviewTrainItem : LeftPanel.AbstractListPanelItem<Train.Train>, IPointerEnterHandler, IPointerExitHandler
    {
        public Time.ITimeController TimeController;
        public Color AlertColor;
        public Button ItemButton;
        public Button TrainFocusButton;
        public GameObject TrainIcon;
        public TextMeshProUGUI Number;
        public TrainSpeed TrainSpeed;   
        public TextMeshProUGUI State;
        public TextMeshProUGUI NextDestinationV1;
        public TextMeshProUGUI NextDestinationTimeV1;
        public GameObject DestinationsV1;
        public GameObject DestinationsV2;
        public TextMeshProUGUI CurrentDeparture;
        public TextMeshProUGUI CurrentDestination;
        public TextMeshProUGUI CurrentDestinationArrival;
        public TextMeshProUGUI CurrentDestinationDeparture;
        public TextMeshProUGUI NextDestination1;
        public Tooltip NextDestination1Tooltip;
        public TextMeshProUGUI NextDestination2;
        public Tooltip NextDestination2Tooltip;
        public TrainOverviewEnterGroup TrainOverviewEnterGroup;

        public CachedLocalizedString LsTrainStateContract;
        public CachedLocalizedString LsTrainStateStopping;
        public CachedLocalizedString LsTrainStateStopped;
        public CachedLocalizedString LsTrainStateAtSemaphore;
        public CachedLocalizedString LsTrainStateAtStation;
        public CachedLocalizedString LsTrainStateJoinTrains;
        public CachedLocalizedString LsTrainStateIncompleteSchedule;
        public CachedLocalizedString LsTrainStateUnfinishedTrial;
        public CachedLocalizedString LsTrainStateDestinationCoachYard;
        public CachedLocalizedString LsTrainStateReversing;
        public CachedLocalizedString LsTrainControlUnitNotInFront;
        public CachedLocalizedString LsTrainWaitingToEnter;
        public CachedLocalizedString LsAnyPlatform;
        public CachedLocalizedString LsTrainToLong;

        
        
        /// <summary>
        /// Last TimeSpan written to each time text, keyed by the field name; cleared in SetItem.
        /// </summary>
        private readonly Dictionary<string, System.TimeSpan> dateCache = new Dictionary<string, System.TimeSpan>();

        /// <summary>
        /// Visits cached by OnUiUpdate so the click handlers can open the matching station.
        /// </summary>
        private StationVisit currentStation;
        private StationVisit nextStation1;
        private StationVisit nextStation2;
        private System.TimeSpan lastCurrentDestinationArrival;

        private bool nextStationBetterDisplay = false;
        private bool alertsEnabled = false;
        private bool trainFocusEnabled = false;

        protected override void Awake()
        {
            base.Awake();
            TimeController = Context.Ctx.Deps.GameControllers.TimeController;
            TrainOverviewEnterGroup.Collapse();
            // Unsubscribed only in OnDestroy, so the row keeps following research while it is
            // hidden.
            Deps.EventManager.ResearchCompleted += ResearchCompleted;
        }

        void OnDestroy()
        {
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
        }

        protected override void OnShow()
        {
            ResearchCompleted(null);
        }

        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            alertsEnabled = 
                Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OverviewAlerts);
            nextStationBetterDisplay =
                Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OverviewNextStation);
            trainFocusEnabled = Context.Ctx.Deps.ResearchController.
                HasResearched(ResearchController.Research.OverviewTrainFocus);

            
        }

        protected override void OnUiUpdate()
        {
            // Rows with no train assigned are left as they are.
            if (Item == null) return;

            TrainIcon.gameObject.SetActiveWithCheck(!trainFocusEnabled);
            TrainFocusButton.gameObject.SetActiveWithCheck(trainFocusEnabled);
            // The focus button is usable only once the train is on the board.
            if(trainFocusEnabled) 
                TrainFocusButton.interactable = Item.OnBoard;
            Number.text = Item.ReportingNumber;
            TrainSpeed.ShowSpeed(Item);

            string state;
            if (Item.OnBoard)
            {
                TrainOverviewEnterGroup.Collapse();

                if (Item.StopReasons.Count > 0)
                {
                    // A train heading to the coach yard shows only the contract text, whatever its
                    // stop reasons are.
                    if (Item.GoingToCoachYard)
                    {
                        state = LsTrainStateContract.GetLocalizedString();
                    }
                    else
                    {
                        state = Item.CurrentSpeed > 0 ? LsTrainStateStopping.GetLocalizedString() : LsTrainStateStopped.GetLocalizedString();

                        string stopReasonText = null;
                        // A station stop outranks every other reason; otherwise the first reason
                        // in the collection is shown.
                        var stopReason = Item.StopReasons.Contains(StopReason.Station) ? StopReason.Station : Item.StopReasons.First();
                        switch (stopReason)
                        {
                            case StopReason.Semaphore:
                                stopReasonText = LsTrainStateAtSemaphore.GetLocalizedString();
                                break;
                            // AutoBlock uses the same text as a semaphore stop.
                            case StopReason.AutoBlock:
                                stopReasonText = LsTrainStateAtSemaphore.GetLocalizedString();
                                break;
                            case StopReason.Station:
                                stopReasonText = LsTrainStateAtStation.GetLocalizedString();

                                StationVisit lastVisit = Item.LastVisited;
                            
                                // Only a train at a standstill (speed exactly 0) with a last visit
                                // gets the station form. Otherwise the text stays as stopping or
                                // stopped plus the at-station wording.
                                if (lastVisit != null && Item.CurrentSpeed == 0f)
                                {
                                    // Replaces the stopping/stopped text, so the result reads as
                                    // the at-station text followed by the station name.
                                    state = stopReasonText;

                                    System.TimeSpan? remainingTimeAtPlatform = lastVisit.To - TimeController.CurrentTime;
                                    // Any positive remaining time, even a few seconds, adds the
                                    // countdown prefix. Example: departure 10:05:00 and current
                                    // time 10:04:30 gives 0.5 minutes, so the line becomes
                                    // "<MM:SS> · <at station> <station name>".
                                    if (remainingTimeAtPlatform.Value.TotalMinutes > 0)
                                    {
                                        state = $"{StringUtils.TimeMMSS(remainingTimeAtPlatform.Value) + " · "}{state}";
                                        stopReasonText = $"{lastVisit.Station.Name ?? ""}";
                                    }
                                    else
                                    {
                                        stopReasonText = $"{lastVisit.Station.Name ?? ""}";
                                    }
                                }
                            
                                break;
                            case StopReason.Train:
                                stopReasonText = LsTrainStateJoinTrains.GetLocalizedString();
                                break;
                            case StopReason.IncompleteSchedule:
                                stopReasonText = LsTrainStateIncompleteSchedule.GetLocalizedString();
                                break;
                            case StopReason.UnfinishedTrial:
                                stopReasonText = LsTrainStateUnfinishedTrial.GetLocalizedString();
                                break;
                            case StopReason.DestinationCoachYard:
                                stopReasonText = LsTrainStateDestinationCoachYard.GetLocalizedString();
                                break;
                            case StopReason.Reversing:
                                stopReasonText = LsTrainStateReversing.GetLocalizedString();
                                break;
                            case StopReason.TrainToLong:
                                stopReasonText = LsTrainToLong.GetLocalizedString();
                                break;
                        }

                        // Reasons without a case, such as TrackEnd, leave this null, and no suffix
                        // is added.
                        if (stopReasonText != null)
                        {
                            state += $" {stopReasonText}";
                        }
                    }
                }
                else if (Item.LocoPushing)
                {
                    state = LsTrainControlUnitNotInFront.GetLocalizedString();
                }
                else
                {
                    state = "";
                }
            }else {
                state = LsTrainWaitingToEnter.GetLocalizedString();
            }
            

            // Checked on every refresh, so the highlight clears by itself once the train no longer
            // needs attention.
            if (Item.IsAttentionNeeded())
            {
                Alert();
            }
            else
            {
                ClearAlert();
            }
            
            State.text = state;

            var stops = Item.NextStationVisits;
            var lastVisited = Item.LastVisited;
            
            // stops[0] is the visit the train is heading to now.
            if (stops != null && stops.Count > 0)
            {
                currentStation = stops[0];
            }
            else
            {
                // With no upcoming visits, both destination blocks are hidden. The focus and state
                // parts of the row still update.
                currentStation = null;
                nextStation1 = null;
                DestinationsV1.gameObject.SetActiveWithCheck(false);
                DestinationsV2.gameObject.SetActiveWithCheck(false);
            }

            if (nextStationBetterDisplay)
            {
                DestinationsV1.gameObject.SetActiveWithCheck(false);
                // The departure time from the platform is shown only while the train is still at
                // its last visit.
                if (lastVisited != null && !lastVisited.Departed)
                {
                    SetDateWhenDifferentFromTheLastUpdate(nameof(CurrentDeparture), CurrentDeparture, lastVisited.To);
                }
                else
                {
                    CurrentDeparture.text = "";
                }

                if (currentStation != null)
                {
                    DestinationsV2.gameObject.SetActiveWithCheck(true);
                    CurrentDestination.text = DestinationText(currentStation);

                    if (!currentStation.From.Equals(lastCurrentDestinationArrival))
                    {
                        // avoid strike throughs of the nonstops flicking too much
                        SetDateWhenDifferentFromTheLastUpdate(nameof(CurrentDestinationArrival), CurrentDestinationArrival, currentStation.From);
                        CurrentDestinationArrival.fontStyle = (currentStation.NonStop ? FontStyles.Strikethrough : FontStyles.Normal);
                    }
                    // With a single visit left, that visit is the end of the route, so no
                    // departure time is shown.
                    if (stops != null && stops.Count == 1)
                    {
                        CurrentDestinationDeparture.text = "";
                    }
                    else
                    {
                        SetDateWhenDifferentFromTheLastUpdate(nameof(CurrentDestinationDeparture), CurrentDestinationDeparture, currentStation.To);
                    }
                }

                if (stops != null && stops.Count > 1)
                {
                    nextStation1 = stops[1];
                
                    NextDestination1.gameObject.SetActiveWithCheck(true);
                    // The tooltip gets the same text as the label.
                    NextDestination1Tooltip.Text = NextDestination1.text = DestinationText(nextStation1);
                }
                else
                {
                    NextDestination1.gameObject.SetActiveWithCheck(false);
                }
            }
            else
            {
                // The simple layout shows only the next destination and its arrival time.
                if (currentStation != null)
                {
                    DestinationsV1.gameObject.SetActiveWithCheck(true);
                    DestinationsV2.gameObject.SetActiveWithCheck(false);
                    NextDestinationV1.text = DestinationText(currentStation);
                    SetDateWhenDifferentFromTheLastUpdate(nameof(NextDestinationTimeV1), NextDestinationTimeV1, currentStation.From);
                }
            }
        }

        /// <summary>
        /// Writes the HH:MM text only when the value for this key is new or has changed. Example:
        /// the same departure reported on each refresh is formatted once, until SetItem clears the
        /// cache.
        /// </summary>
        private void SetDateWhenDifferentFromTheLastUpdate(string key, TextMeshProUGUI textComponent, System.TimeSpan date)
        {
            if (!dateCache.ContainsKey(key) || !date.Equals(dateCache[key]))
            {
                textComponent.text = StringUtils.TimeHHMM(date);
                dateCache[key] = date;
            }
        }

        /// <summary>
        /// The wording comes from StationVisit.DestinationText.
        /// </summary>
        private string DestinationText(StationVisit stationVisit)
        {
            return stationVisit.DestinationText();
        }

        public void FocusClicked()
        {
            // The focus button is hidden when the research is missing, but the handler checks
            // again in case it is called directly.
            if (!trainFocusEnabled) return;
            Context.Ctx.Deps.CameraController.FocusCameraToTrain(Item, false, false, false);
        }

        public void Alert()
        {
            // Without the OverviewAlerts research, trains that need attention are not highlighted;
            // ClearAlert still clears the highlight.
            if (!alertsEnabled) return;
            Highlight();
        }

        public void ClearAlert()
        {
            ClearHighlight();
        }


        /// <summary>
        /// Rows are reused for different trains, so the cached times are dropped here. Otherwise a
        /// new train whose times match the old cache values would keep the previous texts.
        /// </summary>
        public override void SetItem(Train.Train item, bool even)
        {
            base.SetItem(item, even);
            dateCache.Clear();
            TrainOverviewEnterGroup.SetItem(item);
            // Redraws the row right away for the new train instead of waiting for the next update.
            Update();
            // Turns the board highlight of the newly assigned train off; the event argument is not
            // read.
            OnPointerExit(null);
        }

        public void CurrentStationClicked()
        {
            if (currentStation == null)
            {
                return;
            }

            // Opens the station the train is heading to now, as cached by the last OnUiUpdate.
            Context.Ctx.Deps.GameControllers.DetailPanel.ShowStation(currentStation.Station);
        }

        public void NextStation1Clicked()
        {
            if (nextStation1 == null)
            {
                return;
            }

            Context.Ctx.Deps.GameControllers.DetailPanel.ShowStation(nextStation1.Station);
        }

        public void NextStation2Clicked()
        {
            if (nextStation2 == null)
            {
                return;
            }

            Context.Ctx.Deps.GameControllers.DetailPanel.ShowStation(nextStation2.Station);
        }

        public void ItemClicked()
        {
            Context.Ctx.Deps.GameControllers.DetailPanel.ShowTrain(Item);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void AllowEnterClicked()
        {
            // Shows or hides the enter panel for a train that is still waiting.
            TrainOverviewEnterGroup.Toggle();
        }

        #region Mouse

        /// <summary>
        /// Rows without a train assigned do nothing on pointer enter or exit.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (Item != null && Item.BoardTrain != null)
            {
                Item.BoardTrain.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Lights up the row's train on the board while the pointer is over the row; OnPointerExit
        /// turns it off.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Item != null && Item.BoardTrain != null)
            {
                Item.BoardTrain.IsHighlighted = true;
            }
        }

        #endregion
    }
}
