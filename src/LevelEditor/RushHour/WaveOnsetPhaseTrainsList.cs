/*
 * Lists trains for the phase chosen in ShownPhase, one row per train. Setting ShownPhase updates
 * the phase label and refreshes the rows, and each row receives the phase index before its base
 * SetItem runs. While shown, the list refreshes on timetable stop changes and on phase
 * configuration changes. It subscribes in OnShow and unsubscribes in OnHide.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Hud;
using static Game.LevelStorage.LevelContent;
using Game.Train;
using TMPro;

namespace Game.LevelEditor.RushHour
{
    public class WaveOnsetPhaseTrainsList : AbstractListPanel<Train.Train, WaveOnsetPhaseTrainSchedule>
    {
        public TextMeshProUGUI ShownPhaseNumber;
        public WaveOnsetPhaseTrainSchedule WaveOnsetPhaseTrainSchedulePrefab;

        /// <summary>
        /// -1 means no phase is chosen yet, and GetItems then returns no rows.
        /// </summary>
        private int shownPhase = -1;
        public int ShownPhase
        {
            get => shownPhase;
            set
            {
                shownPhase = value;
                // The label is 1-based, so phase 0 shows as "1".
                ShownPhaseNumber.text = (ShownPhase + 1).ToString();
                UpdateNowAsync(true);
            }
        }

        private List<WaveOnsetPhase> waveOnsetPhases =>
            Deps.LevelController.CurrentLevel?.RushHourConfiguration.waveOnsetPhases;

        protected override void OnShow()
        {
            base.OnShow();
            Deps.EventManager.TimetableStopChanged += OnTimetableStopChanged;
            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged += OnPhaseConfigurationChanged;
        }

        protected override void OnHide()
        {
            base.OnHide();
            Deps.EventManager.TimetableStopChanged -= OnTimetableStopChanged;
            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged -= OnPhaseConfigurationChanged;
        }

        protected override WaveOnsetPhaseTrainSchedule GetItemPrefab()
        {
            return WaveOnsetPhaseTrainSchedulePrefab;
        }

        protected override IList<Train.Train> GetItems()
        {
            // Returns nothing when there are no phases or no phase is chosen. Otherwise it returns
            // every repository train, the same list for each phase; each row reads its own phase
            // flag.
            if (waveOnsetPhases == null || ShownPhase < 0 || waveOnsetPhases.Count == 0) 
                return new List<Train.Train>();

            return Deps.TrainRepository.Trains.ToList();
        }

        protected override void SetItem(WaveOnsetPhaseTrainSchedule panelItem, Train.Train item, bool evenItem)
        {
            // This must come before base.SetItem, because the row's SetItem reads this index to
            // set its toggle.
            panelItem.shownOnsetPhaseIndex = ShownPhase;

            base.SetItem(panelItem, item, evenItem);
        }

        private void OnTimetableStopChanged()
        {
            // Events that arrive while the panel is hidden are ignored.
            if (!IsShown()) return;
            UpdateNow(true);
        }

        private void OnPhaseConfigurationChanged()
        {
            // Only update the list if we're not Hidden, to avoid unnecessary object access or updates if
            // this panel is not visible 
            if (!IsShown()) return;
            UpdateNowAsync(true);
        }

    }
}
