/*
 * Edits one timetable train in the level editor. SetItem loads a train into the fields and builds
 * one stop row per scheduled visit, and the input callbacks check what the user types before
 * writing it back to the train. Composition and maximum speed are compared with the defaults for
 * the train type, and UpdateMismatchUI shows revert buttons, a highlight colour and a tooltip
 * naming the default whenever they differ. Station and platform removal events strip the affected
 * visits and rebuild the rows. Every handler reads the shared Item, so SetItem must run before the
 * other callbacks; CloneClicked keeps the previous train so BackToOriginalClicked can return to
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Controller;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.EditorTimetable
{
    using Train = Game.Train.Train;

    public class TimetableDetailPanel : AbstractUiView
    {
        // Subviews and dependencies
        public EditorController EditorController;
        public LevelController LevelController;
        public EditorDetailPanel EditorDetailPanel;
        public TimeSlider TimeSlider;
        public TimetablePanel TimetablePanel;

        public Color OverridenColor;

        // Working data
        protected Train Item;
        /// <summary>
        /// Train that was shown before CloneClicked replaced Item with its copy;
        /// BackToOriginalClicked restores it and clears this field.
        /// </summary>
        private Train original;

        // UI elements
        public TMP_InputField NameField;
        public Toggle NoBrakingPenalization;
        public RadioGroup TrainType;
        public TMP_InputField Composition;
        public Button RevertComposition;
        public TMP_InputField MaxSpeed;
        public Button RevertMaxSpeed;
        public TimetablePanelItemStop StopPrefab;
        public ScrollRect StopsScroll;
        public Transform Stops;
        public GameObject MandatoryStablingHint;
        public GameObject CloneInfo;
        public GameObject RunTrialButton;
        public GameObject ShiftTimeButton;

        /// <summary>
        /// Maps the radio group options to the four train types offered, in the order listed in
        /// Awake.
        /// </summary>
        private EnumAdapter<TrainType> adapter;
        /// <summary>
        /// Last max speed text that parsed as a positive integer; OnSpeedChanged puts it back when
        /// an edit produces anything else.
        /// </summary>
        private string oldMaxSpeedText;
        /// <summary>
        /// Last composition text that parsed as vehicle codes; OnCompositionChanged puts it back
        /// when an edit fails to parse.
        /// </summary>
        private string oldCompositionText;

        public CachedLocalizedString LsValueOverriden;
        public CachedLocalizedString LsMaxSpeedTooltip;
        public CachedLocalizedString LsCompositionTooltip;
        /// <summary>
        /// normalColors holds the composition field's own colours captured in Awake, and
        /// overridenColors is a copy with only normalColor changed; both fields switch between this
        /// pair.
        /// </summary>
        private ColorBlock normalColors;
        private ColorBlock overridenColors;

        private Tooltip maxSpeedTooltip;
        private Tooltip compositionTooltip;
        
        protected override void Awake() {
            base.Awake();

            // Only these four types can be chosen, and the adapter's selection event drives
            // OnTrainTypeChange.
            adapter = new EnumAdapter<TrainType>(new [] {Game.Contract.TrainType.COMMUTER, Game.Contract.TrainType.URBAN, Game.Contract.TrainType.IC, Game.Contract.TrainType.FREIGHT});
            TrainType.SetAdapter(adapter);
            adapter.SelectionChanged += OnTrainTypeChange;

            normalColors = Composition.colors;
            overridenColors = normalColors.Clone();
            overridenColors.normalColor = OverridenColor;
            maxSpeedTooltip = MaxSpeed.GetComponent<Tooltip>();
            compositionTooltip = Composition.GetComponent<Tooltip>();
        }
        
        /// <summary>
        /// Subscriptions are paired with OnDisable, so an inactive panel does not react to removals
        /// or mode changes.
        /// </summary>
        protected void OnEnable() {
            Deps.EventManager.StartListening(Deps.EventManager.StationRemoved, StationRemoved);
            Deps.EventManager.StartListening(Deps.EventManager.PlatformRemoved, PlatformRemoved);
            Deps.EventManager.EditorGameModeChanged += OnEditorGameModeChanged;
        }

        protected void OnDisable() {
            Deps.EventManager.StopListening(Deps.EventManager.StationRemoved, StationRemoved);
            Deps.EventManager.StopListening(Deps.EventManager.PlatformRemoved, PlatformRemoved);
            Deps.EventManager.EditorGameModeChanged -= OnEditorGameModeChanged;
        }

        /// <summary>
        /// The braking penalization toggle is shown only under the Score model, and the trial run
        /// and time shift buttons are hidden under RushHour.
        /// </summary>
        protected override void OnUiUpdate() {
            ScoringModel ScoringModel = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel;
            NoBrakingPenalization.gameObject
                .SetActiveWithCheck(ScoringModel == ScoringModel.Score);
            RunTrialButton
                .SetActiveWithCheck(ScoringModel != ScoringModel.RushHour);
            ShiftTimeButton
                .SetActiveWithCheck(ScoringModel != ScoringModel.RushHour);
        }

        
        /// <summary>
        /// The removed station is the first event argument; each visit of the current train at that
        /// station is dropped, then the rows are rebuilt so none refers to a removed visit.
        /// </summary>
        private void StationRemoved(object[] args) {
            Station station = (Station) args[0];
            if (station == null) {
                return; // can't happen, but just in case
            }
            // ToList collects the matches first, so RemoveScheduledVisit does not change the
            // collection while it is being enumerated.
            Item.ScheduledVisits.Where(visit => station.Equals(visit.Station))
                                .ToList()
                                .ForEach(visit => Item.RemoveScheduledVisit(visit));
            RecreateStops();
        }

        /// <summary>
        /// The removed track is the second event argument. Visits on that platform and visits whose
        /// station is no longer active are removed; a visit with no platform or no station is kept
        /// unless the other test matches.
        /// </summary>
        private void PlatformRemoved(object[] args) {
            Track track = (Track) args[1];
            if (track == null) {
                return; // can't happen, but just in case
            }
            Item.ScheduledVisits.Where(visit => (visit.Platform?.Equals(track) ?? false) || (visit.Station != null && !visit.Station.Active))
                                .ToList()
                                .ForEach(visit => Item.RemoveScheduledVisit(visit));
            RecreateStops();
        }


        /// <summary>
        /// Loads the train into every field, refreshes the mismatch markers, schedules the name
        /// write for the end of the frame and rebuilds the stop rows. The clone notice is hidden
        /// here, so CloneClicked has to show it after calling this.
        /// </summary>
        public void SetItem(Train item) {
            Item = item;
            adapter.SetSelected(item.TrainType, false);
            MandatoryStablingHint.SetActive(item.TrainType == Game.Contract.TrainType.URBAN);
            NoBrakingPenalization.isOn = item.NoBrakingPenalization;
            MaxSpeed.text = Item.MaxSpeedKmph.ToString();
            Composition.text = Codec.VehiclesAsString(Item);
            UpdateMismatchUI();
            StartCoroutine(SetName(item.ReportingNumber));
            RecreateStops();

            CloneInfo.SetActive(false);
        }

        public void BackClicked() {
            EditorDetailPanel.ShowTimetable();
        }

        private IEnumerator SetName(string name) {
            // It is necessary to wait one frame. Without this wait you may experience race conditions
            yield return new WaitForEndOfFrame();
            NameField.text = name;
        }

        /// <summary>
        /// Stop rows in on-screen order, one per scheduled visit; the index-based next and previous
        /// helpers and HighlightStop rely on this order.
        /// </summary>
        List<TimetablePanelItemStop> displayedStops = new List<TimetablePanelItemStop>();
        
        private void RecreateStops() {
            ClearStops();
            foreach (StationVisit stationVisit in Item.ScheduledVisits) {
                CreateStop(stationVisit);
            }
        }
        
        /// <summary>
        /// Unity defers Destroy to the end of the frame, so the old children are still under Stops
        /// right after this call; displayedStops is cleared at once so that lookups see only the
        /// new rows.
        /// </summary>
        private void ClearStops() {
            foreach (Transform visual in Stops)
                Destroy(visual.gameObject);
            displayedStops.Clear();
        }
        
        /// <summary>
        /// Creates a row under Stops, binds it to the train, the visit and this panel, and hands it
        /// the shared time slider.
        /// </summary>
        private TimetablePanelItemStop CreateStop(StationVisit stationVisit) {
            TimetablePanelItemStop stop = Instantiate(StopPrefab, Stops);
            stop.SetStop(Item, stationVisit, this);
            stop.TimeSlider = TimeSlider;
            displayedStops.Add(stop);
            return stop;
        }

        public void HighlightStop(StationVisit visitToHighlight) {
            // Looks for the row whose visit compares equal with ==; if no row matches, nothing is
            // highlighted.
            TimetablePanelItemStop stop = displayedStops.FirstOrDefault(stop => stop.stationVisit == visitToHighlight);
            stop?.FocusHighlight();
        }

        /// <summary>
        /// Rebuilds the list from the children of Stops in hierarchy order, so it follows any
        /// reordering of the rows in the scene.
        /// </summary>
        public void RefreshDisplayedStopsReference() => displayedStops = Stops.GetComponentsInChildren<TimetablePanelItemStop>().ToList();

        public void ClearNextAndPreviousHighlights() => displayedStops.ForEach(
            stop => {
                stop.ButtonMinus.ClearHighlight();
                stop.ButtonPlus.ClearHighlight();
            }
            );

        /// <summary>
        /// Runs the action on every row after the reference. With five rows and the reference at
        /// index 2, Skip(3) yields the rows at 3 and 4. A reference not in the list gives IndexOf
        /// -1, so Skip(0) reaches every row.
        /// </summary>
        public void ActionOnAllNextStopItems(TimetablePanelItemStop referenceStop, Action<TimetablePanelItemStop> actionToCall) {
            int indexRefeneceStop = displayedStops.IndexOf(referenceStop);
            int indexnextValues = indexRefeneceStop + 1;
            displayedStops
                .Skip(indexnextValues)
                .ForEach(x => actionToCall.Invoke(x));
        }
        
        /// <summary>
        /// Runs the action on every row before the reference: at index 2, Take(2) yields rows 0 and
        /// 1. A reference not in the list gives Take(-1), which yields nothing.
        /// </summary>
        public void ActionOnAllPreviousStopItems(TimetablePanelItemStop referenceStop, Action<TimetablePanelItemStop> actionToCall) {
            int indexRefeneceStop = displayedStops.IndexOf(referenceStop);
            displayedStops
                .Take(indexRefeneceStop)
                .ForEach(x => actionToCall.Invoke(x));
        }

        /// <summary>
        /// Accepts a new reporting number only if it is not blank and no train in the repository
        /// already uses it; otherwise the field goes back to the train's current number.
        /// </summary>
        public void OnReportingNumberChanged() {
            if (string.IsNullOrEmpty(NameField.text.Trim())) {
                NameField.text = Item.ReportingNumber;
                return;
            }
            if (Deps.TrainRepository.GetTrainByReportingNumber(NameField.text) != null) {
                NameField.text = Item.ReportingNumber;
                return;
            }
            Item.ReportingNumber = NameField.text;
        }

        /// <summary>
        /// Runs on every keystroke. Text that is not a positive integer is replaced by the last
        /// accepted text, so typing "12a" returns the field to "12".
        /// </summary>
        public void OnSpeedChanged() {
            // restrict values to valid ones
            if (!int.TryParse(MaxSpeed.text, out int value) || value <= 0) {
                MaxSpeed.text = oldMaxSpeedText;
            }
            oldMaxSpeedText = MaxSpeed.text;
        }

        /// <summary>
        /// The speed is written to the train only when editing ends, after which the mismatch
        /// markers are refreshed.
        /// </summary>
        public void OnSpeedEditingFinished() {
            // revert values to last ones valid ones
            if (int.TryParse(MaxSpeed.text, out int value)) {
                Item.MaxSpeedKmph = value;
            } else {
                MaxSpeed.text = Item.MaxSpeedKmph.ToString();
            }
            UpdateMismatchUI();
        }

        /// <summary>
        /// Resets the speed to the default for the type, which also clears its mismatch marker.
        /// </summary>
        public void OnRevertSpeed() {
            Item.MaxSpeedKmph = TrainTypeConfig.MaxSpeed(Item.TrainType);
            MaxSpeed.text = Item.MaxSpeedKmph.ToString();
            UpdateMismatchUI();
        }

        /// <summary>
        /// The text is upper-cased first so lower-case codes are accepted; the edit is kept only if
        /// the whole string still parses as vehicles.
        /// </summary>
        public void OnCompositionChanged() {
            // allow only valid vehicle codes
            Composition.text = Composition.text.ToUpper();
            if (!LevelStorage.Codec.TryParseVehicles(Composition.text, out _)) {
                Composition.text = oldCompositionText;
            }
            oldCompositionText = Composition.text;
        }

        /// <summary>
        /// Commits the parsed vehicles to the train when editing ends; text that does not parse is
        /// replaced by the train's current composition.
        /// </summary>
        public void OnCompositionEditingFinished() {
            if (LevelStorage.Codec.TryParseVehicles(Composition.text, out List<Vehicle> vehicles)) {
                Item.Vehicles = vehicles;
            } else {
                // revert to previous composition
                Composition.text = Codec.VehiclesAsString(Item);
            }
            UpdateMismatchUI();
        }

        /// <summary>
        /// Rebuilds the default vehicles for the current type, which clears the composition
        /// mismatch.
        /// </summary>
        public void OnRevertComposition() {
            Item.Vehicles = TrainBuilder.ConstructVehicles(Item.TrainType);
            Composition.text = Codec.VehiclesAsString(Item);
            UpdateMismatchUI();
        }

        public void OnNoBrakingPenalizationToggled() {
            // Item is null until SetItem runs, so a toggle change before then is ignored.
            if (Item == null) return;
            Item.NoBrakingPenalization = NoBrakingPenalization.isOn;
        }

        /// <summary>
        /// The defaults are checked against the old type before Item.TrainType is assigned, because
        /// checking afterwards would compare with the new type. A composition or speed that
        /// equalled the old default is replaced by the new default; custom values are kept and then
        /// shown as mismatched.
        /// </summary>
        private void OnTrainTypeChange(object sender, TrainType trainType) {
            if (TrainTypeConfig.VehiclesMatchType(Item.Vehicles, Item.TrainType)) { // Composition was set to default - keep the link
                Item.Vehicles = TrainBuilder.ConstructVehicles(trainType);
                Composition.text = Codec.VehiclesAsString(Item);
            }
            if (TrainTypeConfig.MaxSpeedMatchesType(Item.MaxSpeedKmph, Item.TrainType)) {  // MaxSpeed was set to default - keep the link
                Item.MaxSpeedKmph = TrainTypeConfig.MaxSpeed(trainType);
                MaxSpeed.text = Item.MaxSpeedKmph.ToString();
            }

            Item.TrainType = trainType;
            MandatoryStablingHint.SetActive(Item.TrainType == Game.Contract.TrainType.URBAN);
            UpdateMismatchUI();
        }
        
        /// <summary>
        /// New stops are appended at the slider time but never before the previous stop's
        /// departure. If the last stop's To is 10:00, a slider at 9:30 gives 10:01 and a slider at
        /// 10:15 gives 10:15. The first stop takes the slider time directly, and station and
        /// platform start as null.
        /// </summary>
        public void AddStopClicked() {
            TimeSpan slider = TimeSlider.GetCurrentTime();
            StationVisit visit;

            if (Item.ScheduledVisits.Count == 0) { // This is the first stop
                visit = new StationVisit(slider, null, null);
                Item.AddScheduledVisit(visit);
                CreateStop(visit);
                StartCoroutine(StopsScroll.ScrollToBottomNextFrame());
                return;
            }
            TimeSpan waitUntil = slider > Item.ScheduledVisits.Last().To ? slider : Item.ScheduledVisits.Last().To.Add(TimeSpan.FromMinutes(1));
            visit = new StationVisit(waitUntil, null, null);
            Item.AddScheduledVisit(visit);
            CreateStop(visit);
            StartCoroutine(StopsScroll.ScrollToBottomNextFrame());
        }

        public void RunTrialTrainClicked() {
            StartCoroutine(RunTrainTrial());
        }

        /// <summary>
        /// Saves the level first, then starts a game from the editor one minute before the first
        /// visit's From, skipping time, with this train as the trial train. First() throws
        /// InvalidOperationException when the train has no visits.
        /// </summary>
        private IEnumerator RunTrainTrial() {
            yield return EditorController.Save(false);
            var levelDefinition = LevelController.CurrentLevel;
            if (levelDefinition != null) {
                var mapSettings = new MapStartSettings.MapSettingsBuilder()
                    .InitialTime(Item.ScheduledVisits.First().From.Subtract(TimeSpan.FromMinutes(1)))
                    .SkipTime()
                    .FromEditor()
                    .ForTrialTrain(Item)
                    .Build();
                SceneController.Get().StartNewGame(LevelController.CurrentLevel.LevelDefinition, mapSettings);
            }
        }

        public void ShiftTimeClicked() {
            // Passes the slider time to ChangeArrivalTimes, then rebuilds the rows so they show
            // the changed times.
            Item.ChangeArrivalTimes(TimeSlider.GetCurrentTime());
            RecreateStops();
        }

        public void RemoveClicked() {
            // Removes the train from the timetable and returns to the list; Item still refers to
            // the removed train until the next SetItem.
            Deps.Timetable.RemoveCancelledTrain(Item);
            EditorDetailPanel.ShowTimetable();
        }

        /// <summary>
        /// TimetablePanel.CloneTrain creates the clone and adds it to the timetable. CloneInfo is
        /// shown after SetItem because SetItem hides it.
        /// </summary>
        public void CloneClicked() {
            original = Item;
            Train cloned = TimetablePanel.CloneTrain(Item);
            SetItem(cloned);
            CloneInfo.SetActive(true);
        }

        /// <summary>
        /// Returns to the train saved by CloneClicked; the clone stays in the timetable.
        /// </summary>
        public void BackToOriginalClicked() {
            SetItem(original);
            original = null;
        }

        /// <summary>
        /// For both composition and max speed, a value that differs from the type default gets its
        /// revert button, the highlight colours and a tooltip whose parameter is the default
        /// vehicle string or default speed. Otherwise the normal colours and plain tooltip come
        /// back. With Item null, neither value counts as mismatched.
        /// </summary>
        private void UpdateMismatchUI() {
            var isMismatchedComposition = Item != null && !TrainTypeConfig.VehiclesMatchType(Item.Vehicles, Item.TrainType);
            var isMismatchedSpeed = Item != null && !TrainTypeConfig.MaxSpeedMatchesType(Item.MaxSpeedKmph, Item.TrainType);
            RevertComposition.gameObject.SetActive(isMismatchedComposition);
            RevertMaxSpeed.gameObject.SetActive(isMismatchedSpeed);

            Composition.colors = isMismatchedComposition ? overridenColors : normalColors;
            MaxSpeed.colors = isMismatchedSpeed ? overridenColors : normalColors;

            if (isMismatchedComposition) {
                Composition.colors = overridenColors;
                compositionTooltip.DynamicLocalizedText = LsValueOverriden;
                string vehiclesAsString = Codec.VehiclesAsString(TrainBuilder.ConstructVehicles(Item.TrainType));
                compositionTooltip.LocalizationParameters = new object[] { vehiclesAsString };
            } else {
                Composition.colors = normalColors;
                compositionTooltip.DynamicLocalizedText = LsCompositionTooltip;
                compositionTooltip.LocalizationParameters = null;
            }

            if (isMismatchedSpeed) {
                MaxSpeed.colors = overridenColors;
                maxSpeedTooltip.DynamicLocalizedText = LsValueOverriden;
                maxSpeedTooltip.LocalizationParameters = new object[] { TrainTypeConfig.MaxSpeed(Item.TrainType) };
            } else {
                MaxSpeed.colors = normalColors;
                maxSpeedTooltip.DynamicLocalizedText = LsMaxSpeedTooltip;
                maxSpeedTooltip.LocalizationParameters = null;
            }
        }

        /// <summary>
        /// Ignored while the panel is inactive; otherwise the rows are rebuilt for the new mode.
        /// </summary>
        private void OnEditorGameModeChanged() {
            if (!isActiveAndEnabled) return;
            RecreateStops();
        }
    }
}
