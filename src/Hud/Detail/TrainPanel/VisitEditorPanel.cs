/*
 * Train-panel editor for a train's scheduled station visits. It either edits one StationVisit,
 * changing its arrival and departure times and its platform, or, when that visit is null, edits
 * all visits at once by shifting every visit's times. Each change is written to the visit, passed
 * to the contract controller and reflected in the train detail's destination list. Which sections
 * are visible depends on completed research, on the single-or-all mode and on whether the train
 * has a repeating contract; OnShow picks the starting mode, and completed research re-runs the
 * section check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Automation;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Hud.Modals;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.TrainPanel
{
    public class VisitEditorPanel : AbstractUiView
    {
        // Station visit type dependent sections
        public List<GameObject> NonStopVisitOnly;
        public List<GameObject> StopVisitOnly;

        [Header("Editor sections")]
        public GameObject PlatformsSection;
        public GameObject TimeSection;
        public GameObject TimeSectionAllStations;
        public GameObject AdjustStopHint;
        public UnlockedByText PlatformsNotUnlockedText;
        public UnlockedByText TimeNotUnlockedText;
        
        [Header("Platform editing")]
        public SelectObject PlatformSelector;
        public Toggle AnyPlatform;
        
        [Header("Editing tooltips")]
        public Tooltip CurrentlyEditingTooltip;
        
        [Header("Reward")]
        public GameObject PerformanceSection;
        public TextMeshProUGUI PaymentPerTrainActual;
        public TextMeshProUGUI PaymentPerTrainMaximum;
        
        /// <summary>
        /// True only for a non-prototype train whose contract exists and is not one-off; a train
        /// without a contract yields false through the null check.
        /// </summary>
        private bool hasPerformanceSection => 
            Train?.Contract != null 
            && Train.Contract.ContractType != ContractType.OneOff
            && !Train.IsPrototype;
        
        public Train.Train Train
        {
            get => train;
            set => train = value;
        }
        
        /// <summary>
        /// Visit being edited; null means the panel edits all visits.
        /// </summary>
        public StationVisit StationVisit;
        
        [Header("Uncategorised")]
        public CachedLocalizedString LsCurrentlyAdjusting;
        public CachedLocalizedString LsAnyPlatform;

        private bool hintLayout;

        private Train.Train train;
        /// <summary>
        /// SetCurrentlyEditing keeps this equal to StationVisit being null, and OnHide clears both.
        /// </summary>
        public bool EditingAllStations;

        protected override void Awake()
        {
            base.Awake();
            Deps.EventManager.ResearchCompleted += ResearchCompleted;
        }

        private void OnDestroy()
        {
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
        }

        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // Only the two research items that gate this panel's sections trigger a refresh.
            if (researchItem.Research != ResearchController.Research.PlatformMgmt
                && researchItem.Research != ResearchController.Research.BasicContractMgmt)
            {
                return;
            }

            UpdateSections();
        }

        protected override void OnUiUpdate()
        {
            // Nothing is shown while no visit is selected, which includes edit-all mode.
            if (StationVisit == null) return;
        
            // Non-stop visits show one set of objects and stopping visits the other.
            foreach (var nonStop in NonStopVisitOnly)
            {
                nonStop.SetActiveWithCheck(StationVisit.NonStop);
            }

            foreach (var stopVisit in StopVisitOnly)
            {
                stopVisit.SetActiveWithCheck(!StationVisit.NonStop);
            }

            // Payment figures are refreshed only for a single visit of a train with a repeating
            // contract.
            if (hasPerformanceSection && !EditingAllStations)
            {
                PaymentPerTrainActual.text = Train.Contract.PaymentPerTrainActual.Money();
                PaymentPerTrainMaximum.text = Train.Contract.PaymentPerTrainMaximum.Money();
            }
        }

        /// <summary>
        /// Arrival and departure shift independently: with arrivalAdjustment +1 min and
        /// departureAdjustment 0, a visit from 10:00 to 10:05 becomes 10:01 to 10:05. In edit-all
        /// mode the same pair is applied to every scheduled visit, and each visit then gets the
        /// contract adjustment and a schedule-changed event.
        /// </summary>
        public void AdjustTime(TimeSpan arrivalAdjustment, TimeSpan departureAdjustment)
        {
            if (EditingAllStations)
            {
                foreach (var visit in train.ScheduledVisits)
                {
                    visit.From += arrivalAdjustment;
                    visit.To += departureAdjustment;
                    Deps.GameControllers.ContractController.ApplyStationVisitAdjustment(
                        visit,
                        train,
                        arrivalAdjustment,
                        departureAdjustment);
                    Ctx.Deps.EventManager.TriggerTrainScheduleChanged(train, visit);
                }
            }
            else
            {
                StationVisit.From += arrivalAdjustment;
                StationVisit.To += departureAdjustment;
                Deps.GameControllers.ContractController.ApplyStationVisitAdjustment(
                    StationVisit,
                    train,
                    arrivalAdjustment,
                    departureAdjustment);
                Ctx.Deps.EventManager.TriggerTrainScheduleChanged(train, StationVisit);
            }

            // After the visits are updated, the train's destination selector and destination times
            // are redrawn once.
            Deps.GameControllers.DetailPanel.TrainDetail.AllDestinationsSelector.DisplayTrain(train);
            Deps.GameControllers.DetailPanel.TrainDetail.Destinations.UpdateDestinationsTime();
        }

        /// <summary>
        /// Shows the visit's platform in the selector as the station name plus a suffix: the
        /// platform's station number, as in "Central (2)" for platform 2, or the localized
        /// any-platform text when the visit has no platform.
        /// </summary>
        private void RefreshPlatform()
        {
            if (StationVisit == null)
            {
                return;
            }
            
            if (StationVisit.Platform == null)
            {
                // A null platform means any platform; the label is filled once the localized text
                // arrives, and the selector gets no connection.
                AnyPlatform.isOn = true;

                LsAnyPlatform.FillLocalizedString(s =>
                {
                    PlatformSelector.Text = StationVisit.Station.Name + " (" + s + ")";
                    PlatformSelector.OnNodeSelected(
                        null,
                        StationVisit.Station.Name + " (" + s + ")");
                });
                return;
            }
            
            AnyPlatform.isOn = false;

            PlatformSelector.OnNodeSelected(
                StationVisit.Platform.Connection,
                StationVisit.Station.Name + " (" + StationVisit.Platform.StationNumber + ")");
        }

        /// <summary>
        /// Starts picking a platform on the map: the routing controller marks the visit's station
        /// as a possible destination, and connection picks go to OnPlatformSelected until selection
        /// mode is cleared.
        /// </summary>
        public void OnPlatformSelect()
        {
            Deps.GameControllers.RoutingController.ClearSelection();
            Deps.GameControllers.RoutingController.AddPossibleDestinations(StationVisit.Station);
            Deps.GameControllers.RoutingInputController.SetSelectingConnection(OnPlatformSelected);
        }

        public void OnPlatformDeselect()
        {
            Deps.GameControllers.RoutingInputController.SetSelectingConnection(null);
            Deps.GameControllers.RoutingController.ClearSelection();
        }

        public void OnAnyPlatformToggled()
        {
            if (StationVisit == null)
            {
                return;
            }
            
            // Turning any-platform on clears the platform; turning it off opens the platform
            // selector so the player can pick one.
            if (AnyPlatform.isOn)
            {
                StationVisit.Platform = null;
                RefreshPlatform();
            }
            else
            {
                PlatformSelector.Select();
            }

            UpdateCurrentlyEditing();

            // With zero time shifts, only the platform change is passed on to the contract
            // controller.
            Deps.GameControllers.ContractController.ApplyStationVisitAdjustment(
                StationVisit,
                train,
                TimeSpan.Zero,
                TimeSpan.Zero);

            Deps.GameControllers.DetailPanel.TrainDetail.Destinations.UpdateDestinationsDestination();
        }

        private void OnPlatformSelected(Connection connection, bool isSelected)
        {
            // Picks that are not a track, or that belong to another station, are ignored, and
            // selection mode stays on.
            if (connection is not Track track)
            {
                return;
            }

            if (!Equals(track.Station, StationVisit.Station))
            {
                return;
            }

            // The selector is closed, the platform stored and the contract updated before the
            // label is refreshed and map selection mode is ended.
            PlatformSelector.DeselectFromCallback();

            StationVisit.Platform = track;

            UpdateCurrentlyEditing();

            Deps.GameControllers.ContractController.ApplyStationVisitAdjustment(
                StationVisit,
                train,
                TimeSpan.Zero,
                TimeSpan.Zero);

            Deps.GameControllers.DetailPanel.TrainDetail.Destinations.UpdateDestinationsDestination();

            RefreshPlatform();
            Deps.GameControllers.RoutingInputController.SetSelectingConnection(null);
            Deps.GameControllers.RoutingController.ClearSelection();
        }

        private void UpdateSections()
        {
            // Time and payment sections need BasicContractMgmt, and a not-unlocked text takes
            // their place otherwise. In edit-all mode only the all-stations time section is shown
            // and payment is hidden.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.BasicContractMgmt))
            {
                TimeSection.gameObject.SetActiveWithCheck(!EditingAllStations);
                TimeSectionAllStations.gameObject.SetActiveWithCheck(EditingAllStations);
                PerformanceSection.gameObject.SetActiveWithCheck(hasPerformanceSection && !EditingAllStations);
                TimeNotUnlockedText.gameObject.SetActiveWithCheck(false);
            }
            else
            {
                TimeSection.gameObject.SetActiveWithCheck(false);
                TimeSectionAllStations.gameObject.SetActiveWithCheck(false);
                PerformanceSection.gameObject.SetActiveWithCheck(false);
                TimeNotUnlockedText.gameObject.SetActiveWithCheck(true);
            }

            // Platform editing needs PlatformMgmt and applies to a single visit only, so it is
            // hidden in edit-all mode.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.PlatformMgmt))
            {
                PlatformsSection.gameObject.SetActiveWithCheck(!EditingAllStations);
                PlatformsNotUnlockedText.gameObject.SetActiveWithCheck(false);
            }
            else
            {
                PlatformsSection.gameObject.SetActiveWithCheck(false);
                PlatformsNotUnlockedText.gameObject.SetActiveWithCheck(true);
            }
        }

        protected override void OnShow()
        {
            // Nothing is set up without a level, on levels with no scoring model, without a train
            // or for a prototype train, nor when neither contract nor platform research is done.
            if (Ctx.Deps.LevelController.CurrentLevel == null
                || Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.None
                || Train == null
                || Train.IsPrototype)
            {
                return;
            }

            if (!Deps.ResearchController.HasResearched(ResearchController.Research.BasicContractMgmt)
                && !Deps.ResearchController.HasResearched(ResearchController.Research.PlatformMgmt))
            {
                return;
            }
            
            // With contract research the panel opens in edit-all mode. With platform research
            // alone it opens on the first scheduled visit, because in edit-all mode the platform
            // section is hidden and nothing editable would remain.
            var currentlyEditing =
                Deps.ResearchController.HasResearched(ResearchController.Research.BasicContractMgmt)
                    ? null
                    : train.ScheduledVisits.First();

            UpdateSections();

            SetCurrentlyEditing(currentlyEditing);
        }

        public void SetEditAll()
        {
            SetCurrentlyEditing(null);
        }

        public void SetCurrentlyEditing(StationVisit stationVisit)
        {
            // The mode comes from the argument and must be set before RefreshPlatform,
            // UpdateCurrentlyEditing and UpdateSections, which read it or StationVisit;
            // RefreshPlatform does nothing for null.
            EditingAllStations = stationVisit == null;
            AdjustStopHint.SetActiveWithCheck(EditingAllStations);

            StationVisit = stationVisit;
            
            RefreshPlatform();

            UpdateCurrentlyEditing();
            UpdateSections();
        }

        private void UpdateCurrentlyEditing()
        {
            if (StationVisit != null)
            {
                // The tooltip gets the localized adjusting text with the visit's destination text
                // filled in, and in edit-all mode it is emptied; either way the destination list
                // updates which entry is highlighted as being edited.
                LsCurrentlyAdjusting.FillLocalizedStringOnce(s => CurrentlyEditingTooltip.Text = s, StationVisit?.DestinationText());
            }
            else
            {
                CurrentlyEditingTooltip.Text = "";
            }
            
            Deps.GameControllers.DetailPanel.TrainDetail.Destinations.UpdateEditingHighlight();
        }

        protected override void OnHide()
        {
            // Hiding drops the edited visit and the mode, so the tooltip and the destination
            // highlight are cleared.
            StationVisit = null;
            EditingAllStations = false;
            UpdateCurrentlyEditing();
        }

        public void ShowPerformance()
        {
            // Without a contract there is nothing to show; otherwise the modal opens on the
            // train's contract.
            if (train == null || train.Contract == null)
            {
                return;
            }
            
            var modal = ModalDialogUiController.CreateCustom<OfferedContractModal>();
            modal?.Show(train.Contract, true);
        }
    }
}
