/*
 * Lists the editor's scheduled trains as sortable, filterable rows and creates, clones and removes
 * trains in the shared Timetable. GetItems pulls the trains from the timetable and passes them
 * through the base class's sorting and filtering, which uses the two column dictionaries below;
 * SetItem then finishes each row. Station and platform removal events strip the affected visits
 * from every listed train and refresh the list. The scoring model decides which columns are
 * visible: RushHour shows occurrence in place of departure and arrival.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Game.Hud.Detail.EditorTimetable
{
    using Train = Game.Train.Train;

    public class TimetablePanel : AbstractSortedListPanel<Train, TimetablePanelItem, TimetableColumns> {
        public Timetable Timetable;
        public LevelController LevelController;
        public TimeSlider TimeSlider;

        public EditorDetailPanel EditorDetailPanel;
        public ITrainRepository TrainRepository;
        public DetailPanel DetailPanel;

        public TextMeshProUGUI ContractsHint;

        public Transform ItemsHolder;
        public TimetablePanelItem Prefab;

        [Header("Columns changing visibility")]
        public GameObject DepartureFilter;
        public GameObject DepartureHeader;
        public GameObject ArrivalFilter;
        public GameObject ArrivalHeader;
        public GameObject OccurrenceFilter;
        public GameObject OccurrenceHeader;

        /// <summary>
        /// Sort key for each column. Origin needs at least one visit and Destination at least two,
        /// so a one-stop train has no destination. Departure reads the first visit's To and Arrival
        /// reads the last visit's From, and missing values give null.
        /// </summary>
        private readonly Dictionary<TimetableColumns, Func<Train, object>> orderDictionary = new Dictionary<TimetableColumns, Func<Train, object>>
        {
            {TimetableColumns.Default,     train => train.ReportingNumber},
            {TimetableColumns.Number,      train => train.ReportingNumber},
            {TimetableColumns.Origin,      train => train.ScheduledVisits.Count > 0 && train.FirstScheduled.Station != null ? train.FirstScheduled.Station.Name : null},
            {TimetableColumns.Destination, train => train.ScheduledVisits.Count > 1 && train.LastScheduled.Station != null ? train.LastScheduled.Station.Name : null},
            {TimetableColumns.Departure,   train => train.ScheduledVisits.Count > 0 ? train.FirstScheduled.To : (object)null},
            {TimetableColumns.Arrival,     train => train.ScheduledVisits.Count > 1 ? train.LastScheduled.From : (object)null},
            {TimetableColumns.Occurrence,  train => train.WaveOccurrenceFactor},
        };

        /// <summary>
        /// Filters for the text columns. Number matching is case-sensitive, while station names are
        /// matched ignoring case; a train without the needed visit or station never matches.
        /// </summary>
        private readonly Dictionary<TimetableColumns, Func<Train, string, bool>> filterDictionary = new Dictionary<TimetableColumns, Func<Train, string, bool>>
        {
            {TimetableColumns.Number,   (train, value) => train.ReportingNumber.Contains(value)},
            {TimetableColumns.Origin,   (train, value) => train.ScheduledVisits.Count > 0 && train.FirstScheduled.Station != null ? train.FirstScheduled.Station.Name.Contains(value, StringComparison.OrdinalIgnoreCase) : false},
            {TimetableColumns.Destination, (train, value) => train.ScheduledVisits.Count > 1 && train.LastScheduled.Station != null ? train.LastScheduled.Station.Name.Contains(value, StringComparison.OrdinalIgnoreCase) : false},
        };

        protected override TimetableColumns DefaultColumn => TimetableColumns.Default;
        protected override Dictionary<TimetableColumns, Func<Train, object>> OrderDictionary => orderDictionary;

        protected override Dictionary<TimetableColumns, Func<Train, string, bool>> FilterDictionary => filterDictionary;
        protected override void Awake() {
            base.Awake();
            // Takes the repository from the global context, replacing any value set on the public
            // field.
            TrainRepository = Ctx.Deps.TrainRepository;
        }

        protected void OnEnable() {
            Deps.EventManager.StartListening(Deps.EventManager.StationRemoved, StationRemoved);
            Deps.EventManager.StartListening(Deps.EventManager.PlatformRemoved, PlatformRemoved);
            Deps.EventManager.EditorStarted += EditorStarted;
            Deps.EventManager.EditorGameModeChanged += OnEditorGameModeChanged;
        }

        protected void OnDisable() {
            Deps.EventManager.StopListening(Deps.EventManager.StationRemoved, StationRemoved);
            Deps.EventManager.StopListening(Deps.EventManager.PlatformRemoved, PlatformRemoved);
            Deps.EventManager.EditorGameModeChanged -= OnEditorGameModeChanged;
        }

        protected override void OnShow() {
            base.OnShow();
            UpdateFieldVisibility();
        }

        /// <summary>
        /// Runs once per subscription: it refreshes the column visibility for the started level and
        /// then unsubscribes itself.
        /// </summary>
        private void EditorStarted(LevelDefinition levelDefinition) {
            UpdateFieldVisibility();
            Deps.EventManager.EditorStarted -= EditorStarted;
        }

        /// <summary>
        /// With no current level the comparison is false, so the departure and arrival columns are
        /// shown.
        /// </summary>
        public void UpdateFieldVisibility() {
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour) {
                DepartureFilter.SetActive(false);
                DepartureHeader.SetActive(false);
                ArrivalFilter.SetActive(false);
                ArrivalHeader.SetActive(false);
                OccurrenceFilter.SetActive(true);
                OccurrenceHeader.SetActive(true);
            } else {
                DepartureFilter.SetActive(true);
                DepartureHeader.SetActive(true);
                ArrivalFilter.SetActive(true);
                ArrivalHeader.SetActive(true);
                OccurrenceFilter.SetActive(false);
                OccurrenceHeader.SetActive(false);
            }
        }

        /// <summary>
        /// Removes the visits at the removed station from every listed train, then calls
        /// UpdateNow(true) to refresh the rows.
        /// </summary>
        private void StationRemoved(object[] args) {
            Station station = (Station) args[0];
            if (station == null) {
                return; // can't happen, but just in case
            }
            foreach (Train train in Items) {
                train.ScheduledVisits.Where(visit => station.Equals(visit.Station))
                                     .ToList()
                                     .ForEach(visit => train.RemoveScheduledVisit(visit));
            }
            UpdateNow(true);
        }

        private void PlatformRemoved(object[] args) {
            Track track = (Track) args[1];
            if (track == null) {
                return; // can't happen, but just in case
            }
            foreach (Train train in Items) {
                // A visit with no station counts as active, so it is kept unless it is on the
                // removed platform.
                train.ScheduledVisits.Where(visit => (visit.Platform?.Equals(track) ?? false) || !(visit.Station?.Active ?? true))
                                     .ToList()
                                     .ForEach(visit => train.RemoveScheduledVisit(visit));
            }
            UpdateNow(true);
        }

        /// <summary>
        /// Also refreshes the contracts hint. Once at least one train is listed, AutomaticUpdate is
        /// set to false, and nothing in this class sets it back.
        /// </summary>
        protected override IList<Train> GetItems() {
            RefreshContractsHint();
            IEnumerable<Train> items = Timetable.GetScheduledTrainsEnumerable();
            List<Train> result = SortAndFilterEnumerable(items).ToList();
            if (result.Count > 0) {
                AutomaticUpdate = false;
            }
            return result;
        }

        public void RefreshContractsHint() {
            // The hint is shown only for a level that uses the Economy scoring model.
            ContractsHint.gameObject.SetActive(LevelController.CurrentLevel != null && LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy);
        }

        protected override TimetablePanelItem GetItemPrefab() {
            return Prefab;
        }

        protected override void SetItem(TimetablePanelItem panelItem, Train item, bool evenItem) {
            base.SetItem(panelItem, item, evenItem);
            panelItem.TimetablePanel = this;
            // Each new row takes the panel's current maximize state.
            panelItem.SetMaximize(DetailPanel.IsMaximized());
        }

        public void RemoveTrain(Train item) {
            Timetable.RemoveCancelledTrain(item);
            UpdateNowAsync();
        }

        /// <summary>
        /// Visits are cloned one by one and vehicles are deep-copied, so editing the clone leaves
        /// the source untouched. The clone gets a fresh reporting number, its times passed through
        /// ChangeArrivalTimes with the slider time, and the source's max speed and braking setting.
        /// NewTrain has already added it to the timetable.
        /// </summary>
        public Train CloneTrain(Train train) {
            List<StationVisit> visits = train.ScheduledVisits.Select(visit => (StationVisit)visit.Clone()).ToList();
            List<Vehicle> vehicles = Vehicle.DeepCopy(train.Vehicles, false);
            Train clone = NewTrain(RandomReportingNum(), train.TrainType, visits, vehicles);
            clone.ChangeArrivalTimes(TimeSlider.GetCurrentTime());
            clone.MaxSpeed = train.MaxSpeed;
            clone.NoBrakingPenalization = train.NoBrakingPenalization;
            return clone;
        }

        public void NewEntryClicked() {
            // Each new entry starts as a commuter with the default vehicles, no stops and a random
            // number, and it is already in the timetable before the detail view opens.
            Train train = NewTrain(RandomReportingNum(), TrainType.COMMUTER, new List<StationVisit>(), TrainBuilder.ConstructVehicles(TrainType.COMMUTER));
            EditorDetailPanel.ShowDetail(train);
        }

        /// <summary>
        /// Registers the train in the timetable at once, so it stays listed even if the detail view
        /// is left without edits.
        /// </summary>
        private Train NewTrain(string reportingNum, TrainType trainType, List<StationVisit> visits, List<Vehicle> vehicles) {
            Train train = new Train(null, reportingNum, 33.333336f, visits, vehicles, true, false, null) {
                TrainType = trainType
            };
            Timetable.AddTrain(train);
            return train;
        }

        /// <summary>
        /// Draws three-digit numbers from 001 to 999 until one is unused. Random.Range with
        /// integers excludes 1000, and D3 pads 7 to "007". It stops after 1000 draws and returns
        /// the last number drawn.
        /// </summary>
        private string RandomReportingNum() {
            string randomReportingNum;
            int attempts = 0;
            do {
                randomReportingNum = $"{Random.Range(1, 1000):D3}";
                attempts += 1;
            } while (TrainRepository.GetTrainByReportingNumber(randomReportingNum) != null && attempts < 1000);
            return randomReportingNum;
        }

        public void ItemClicked(Train item) {
            EditorDetailPanel.ShowDetail(item);
        }

        /// <summary>
        /// The toggle comes first so every existing row reads the new state; the layout is then
        /// rebuilt in a coroutine.
        /// </summary>
        public void MaximizeClicked() {
            DetailPanel.ToggleMaximizeLeft();
            foreach(TimetablePanelItem item in ItemsHolder.GetComponentsInChildren<TimetablePanelItem>()) {
                item.SetMaximize(DetailPanel.IsMaximized());
            }
            StartCoroutine(ManualRefreshLayoutGroup());
        }

        public void SortByNumber(SortingIcon icon) {
            ChangeOrder(TimetableColumns.Number, icon);
        }

        public void SortByOrigin(SortingIcon icon) {
            ChangeOrder(TimetableColumns.Origin, icon);
        }

        public void SortByDestination(SortingIcon icon) {
            ChangeOrder(TimetableColumns.Destination, icon);
        }

        public void SortByDeparture(SortingIcon icon) {
            ChangeOrder(TimetableColumns.Departure, icon);
        }

        public void SortByArrival(SortingIcon icon) {
            ChangeOrder(TimetableColumns.Arrival, icon);
        }
  
        public void FilterByNumber(TMP_InputField inputField) {
            SetFilter(TimetableColumns.Number, inputField.text);
        }

        public void FilterByOrigin(TMP_InputField inputField) {
            SetFilter(TimetableColumns.Origin, inputField.text);
        }

        public void FilterByDestination(TMP_InputField inputField) {
            SetFilter(TimetableColumns.Destination, inputField.text);
        }

        public void SortByOccurrence(SortingIcon icon) {
            ChangeOrder(TimetableColumns.Occurrence, icon);
        }

        /// <summary>
        /// Ignored while inactive. Otherwise it resets the list, updates the column visibility if
        /// the panel is shown, and then shows the panel.
        /// </summary>
        private void OnEditorGameModeChanged() {
            if (!isActiveAndEnabled) return;
            UpdateNow(true); // Reset
            if (IsShown()) UpdateFieldVisibility();
            Show();
        }
    }
}
