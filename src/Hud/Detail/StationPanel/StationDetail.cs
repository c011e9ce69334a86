/*
 * Detail panel for the selected station. Callers set Station, and each UI update mirrors it into
 * the header: the name, the full-name tooltip, the auto-accept and auto-reverse toggles and the
 * sign colour. Each update also shows the wave schedule under rush-hour scoring and the platform
 * timeline otherwise. Toggle and dropdown handlers write the player's choices back to the station,
 * and clearing the board calls Reset, which drops the station, empties the timeline and hides the
 * panel.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud.Modals;
using Game.Level;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Detail.StationPanel
{
    public class StationDetail : AbstractUiView
    {
        /// <summary>
        /// Station on display; while it is null OnUiUpdate does nothing, and Reset sets it back to
        /// null.
        /// </summary>
        [NonSerialized] public Station Station;

        // Header
        public TextMeshProUGUI StationName;
        public Tooltip FullStationNameTooltip;
        public MultiTargetToggle AutoAcceptToggle;
        public MultiTargetToggle AutoReverseToggle;
        public ColorDropdown StationColorDropdown;

        // Timeline
        [Header("Timeline")]
        public Timeline Timeline;

        
        public Tooltip TimelineLegendTooltip;
        public GameObject TimelineLegendPrefab;

        public GameObject TimelineLegendButton;

        // Waves schedule
        [Header("Waves schedule")]
        public WaveSchedules WaveSchedules;

        protected override void OnUiUpdate()
        {
            if (Station == null)
            {
                return;
            }

            // Rush-hour levels show the wave schedule instead of the timeline and its legend, and
            // only the visible view receives the station.
            if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                Timeline.gameObject.SetActiveWithCheck(false);
                TimelineLegendButton.SetActiveWithCheck(false);
                TimelineLegendTooltip.gameObject.SetActiveWithCheck(false);
                WaveSchedules.gameObject.SetActiveWithCheck(true);
                
                WaveSchedules.Station = Station;
            }
            else
            {
                WaveSchedules.gameObject.SetActiveWithCheck(false);
                Timeline.gameObject.SetActiveWithCheck(true);
                TimelineLegendButton.SetActiveWithCheck(true);
                TimelineLegendTooltip.gameObject.SetActiveWithCheck(true);

                Timeline.Station = Station;
            }

            StationName.text = Station.Name;
            
            FullStationNameTooltip.Text = Station.Name;
            // Only names longer than 15 characters enable the full-name tooltip: a 16-character
            // name does, a 15-character one does not.
            FullStationNameTooltip.enabled = Station.Name.Length > 15;

            // The toggles reflect the station's flags here; the Changed handlers below write the
            // player's choice back.
            AutoAcceptToggle.SetIsOnWithoutNotify(Station.AutoAccept);
            AutoReverseToggle.SetIsOnWithoutNotify(Station.AutoReverse);

            var isInRoutingGameMode = 
                Ctx.Deps.GameControllers != null && Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Routing;
            // Research decides whether each automation toggle appears at all; the game mode
            // decides whether it can be clicked, so outside routing mode the toggles show the
            // current setting but cannot be changed.
            AutoAcceptToggle.interactable = isInRoutingGameMode;
            AutoAcceptToggle.gameObject.SetActiveWithCheck(
                Deps.ResearchController != null && Deps.ResearchController.HasResearched(ResearchController.Research.AutomationAutoAccept));
            
            AutoReverseToggle.interactable = isInRoutingGameMode;
            AutoReverseToggle.gameObject.SetActiveWithCheck(
                Deps.ResearchController != null && Deps.ResearchController.HasResearched(ResearchController.Research.AutomationAutoReverse));

            // The colour dropdown appears only for an active station while coloured station signs
            // are switched on; it gets the pool size, the station's colour index and its resolved
            // colour.
            if (Station.Active && Ctx.Deps.InterfaceController.ColoredStationSigns)
            {
                StationColorDropdown.gameObject.SetActive(true);
                StationColorDropdown.UpdateDropdownColor(
                    Ctx.Deps.Colors.StationColorPool.Length,
                    Station.StationColorIndex,
                    Colors.GetStationColor(Station));
            }
            else
            {
                StationColorDropdown.gameObject.SetActive(false);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Clearing the board resets and hides the panel; OnDestroy removes this handler.
            Ctx.Deps.EventManager.BoardCleared += BoardCleared;

            // The legend tooltip builds its content on demand through ShowLegend.
            TimelineLegendTooltip.ContentProvider = ShowLegend;
        }

        private void OnDestroy()
        {
            Ctx.Deps.EventManager.BoardCleared -= BoardCleared;
        }

        public void StationColorSelected()
        {
            // Stores the chosen index as the sign's default colour, then reads the resolved colour
            // back from Colors to repaint the dropdown swatch.
            Station.StationSign.ChangeDefaultColor(StationColorDropdown.GetDropdownValue());
            StationColorDropdown.SetImageColor(Colors.GetStationColor(Station));
        }

        private GameObject ShowLegend()
        {
            // A fresh legend instance is created each time the tooltip asks for content.
            return Instantiate(TimelineLegendPrefab).gameObject;
        }

        private void BoardCleared()
        {
            Reset();
        }

        public void Reset()
        {
            Station = null;
            this.Timeline.Clear();
            
            // Put the panel to its base position so that the 
            // expanding animation is played every time we select a station
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.localPosition = new Vector3(0, rectTransform.localPosition.y, rectTransform.localPosition.z);
            
            Hide();
        }

        [UsedImplicitly]
        public void AutoAcceptContractsChanged()
        {
            Station.AutoAccept = AutoAcceptToggle.isOn;
        }

        [UsedImplicitly]
        public void AutoReverseTrainsChanged()
        {
            Station.AutoReverse = AutoReverseToggle.isOn;
        }

        [UsedImplicitly]
        public void HighlightDeadEnds(bool highlight)
        {
            // Only tracks with exactly one dead end are affected; their board nodes are
            // highlighted when highlight is true and deselected otherwise.
            Station.Tracks.Values
                .Where(track => track.DeadEnds.Count() == 1)
                .Select(track => track.GetBoardNode()).ForEach(track =>
                {
                if (highlight)
                {
                    track.HighlightForRouteTo();
                }
                else
                {
                    track.Deselect();
                }
            });
        }

        public void ShowTimeline()
        {
            // Opens the timetable modal for this same station; if CreateCustom returns null,
            // nothing is shown.
            var modal = ModalDialogUiController.CreateCustom<StationTimetable>();
            modal?.Show(Station);
        }
    }
}
