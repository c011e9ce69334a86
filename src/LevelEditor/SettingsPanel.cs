/*
 * Drives the level editor's settings panel. Before a level exists, it collects a name, width and
 * height and creates an empty map. Once a level is loaded, it mirrors and edits the current
 * LevelDefinition. RefreshFields copies definition values into the widgets without firing change
 * events, ControlUIVisibility shows or hides sections by level presence and scoring model, and
 * OnAnyFieldUpdate writes edits back. Mode switches pass through a confirmation dialog before
 * ChangeMode resets research, inventory and mode-specific flags. Save actions disable the save
 * button until saving ends or times out.
 */
using System;
using System.Collections;
using System.Linq;
using Game.Controller;
using Game.Hud;
using Game.Hud.Detail.EditorTimetable;
using Game.Level;
using Game.Schedule;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.LevelEditor
{
    public class SettingsPanel : AbstractUiView
    {
        [Header("General information")]
        public GameObject IdContent;
        public TextMeshProUGUI IdField;
        public TMP_InputField NameField;
        public GameObject MapWikiContent;

        [Header("Map size")]
        public GameObject MapSizeContent;
        public TextMeshProUGUI SizeField;
        public GameObject MapSizeWarning;
        public GameObject WidthFieldContent;
        public TMP_InputField WidthField;
        public TMP_Text WidthPlaceholderText;
        public GameObject HeightFieldContent;
        public TMP_InputField HeightField;
        public TMP_Text HeightPlaceholderText;

        [Header("Mode specific settings")]
        public GameObject ModeContent;
        public TMP_Dropdown ModeDropdown;
        public GameObject InventoryContent;
        public Toggle InventoryToggle;
        public GameObject BuildingEnabledContent;
        public Toggle BuildingEnabledToggle;
        public GameObject StartingMoneyContent;
        public TMP_InputField StartingMoneyField;
        public GameObject PerfectTimeFieldContent;
        public TMP_InputField PerfectTimeField;
        public GameObject PerfectScoreHolder;
        public TextMeshProUGUI ComputedScore;
        public GameObject WaveTrainEnterTimeoutContent;
        public TextMeshProUGUI WaveTrainEnterTimeoutField;

        [Header("Map general settings")]
        public GameObject DifficultyContent;
        public TMP_Dropdown Difficulty;
        public ImageView ImageView;
        public GameObject ScreenshotContent;
        public GameObject ErrorMessage;
        public TimetablePanel TimetablePanel;

        [Header("Map saving")]
        public Button SaveButton;
        public TextMeshProUGUI SaveButtonText;
        public CachedLocalizedString LsSaveText;
        public CachedLocalizedString LsSavedText;
        public Button CreateButton;

        [Header("Mode change modal localisations")]
        public CachedLocalizedString LsInventoryReset;
        public CachedLocalizedString LsInventoryResetTurnedOff;
        public CachedLocalizedString LsResearchReset;
        public CachedLocalizedString LsResearchResetDescription;
        public CachedLocalizedString LsInventoryAndResearchReset;
        public CachedLocalizedString LsInventoryAndResearchResetDescription;
        public CachedLocalizedString LsInventoryAndResearchAndRushHourReset;
        public CachedLocalizedString LsInventoryAndResearchAndRushHourResetDescription;
        public CachedLocalizedString LsContinue;
        public CachedLocalizedString LsCancel;

        [Header("Map size limit localisation")]
        public CachedLocalizedString LsMapSize;

        [Header("Mode checklist")]
        public GameObject ModeChecklistContent;
        public GameObject ManualChecksContent;
        public GameObject ModeChecklistTrainsContent;
        public Toggle ModeChecklistTrainsToggle;
        public GameObject ModeChecklistStationsContent;
        public Toggle ModeChecklistStationsToggle;
        public GameObject ModeChecklistTwoStopsContent;
        public Toggle ModeChecklistTwoStopsToggle;
        public GameObject ModeChecklistStationSignsContent;
        public Toggle ModeChecklistStationSignsToggle;
        public GameObject ModeChecklistInitialStationsContent;
        public Toggle ModeChecklistInitialStationsToggle;

        /// <summary>
        /// Re-entrancy guard held for the length of RefreshFields. OnAnyFieldUpdate returns early
        /// while it is set, so values pushed into widgets are not written back into the definition.
        /// </summary>
        private bool refreshingFields;
        /// <summary>
        /// Captured once in Awake. The default comes from StartingMoneyField's background and the
        /// error colour from the first text inside ErrorMessage, so invalid fields are tinted to
        /// match the error message.
        /// </summary>
        private Color defaultTextFieldBackground;
        private Color erroneousTextFieldBackground;
        /// <summary>
        /// Inclusive bounds for a new map's width and height; ValidateMapSize clamps to them and
        /// Awake puts them into both placeholders.
        /// </summary>
        private const int minMapSize = 3;
        private const int maxMapSize = 350;
        /// <summary>
        /// Working copy of the rush-hour train enter timeout. It moves in one-minute steps and
        /// wraps between the two bounds below.
        /// </summary>
        private TimeSpan waveTrainEnterTimeout;
        private TimeSpan minWavesTimeValue = TimeSpan.FromMinutes(1);
        private TimeSpan maxWavesTimeValue = TimeSpan.FromHours(1);

        /// <summary>
        /// Null-safe check. The levelDefinition accessor below dereferences the same chain without
        /// checks, so use it only once this is true.
        /// </summary>
        private bool LevelInitialized => Deps?.LevelController?.CurrentLevel != null;
        private LevelDefinition levelDefinition => Deps.LevelController.CurrentLevel.LevelDefinition;
        /// <summary>
        /// Dropdown index to model: 0 is Score, 1 is Economy and any other index is RushHour.
        /// RefreshFields applies the inverse mapping.
        /// </summary>
        private ScoringModel Mode => ModeDropdown.value switch
        {
            0 => ScoringModel.Score,
            1 => ScoringModel.Economy,
            _ => ScoringModel.RushHour,
        };

        protected override void Awake()
        {
            base.Awake();
            // Replaces whatever was assigned in the inspector with the first TimetablePanel found
            // in the scene; it may be null, which OnAnyFieldUpdate checks.
            TimetablePanel = FindObjectOfType<TimetablePanel>();
            // Read before any field has been tinted, so this is the untouched background.
            defaultTextFieldBackground = StartingMoneyField.image.color;
            var text = ErrorMessage.GetComponentsInChildren<TextMeshProUGUI>().First();
            erroneousTextFieldBackground = text.color;
            // Both placeholders get the same range text, filled with 3 and 350.
            LsMapSize.FillLocalizedString((s) => WidthPlaceholderText.text = s, minMapSize, maxMapSize);
            LsMapSize.FillLocalizedString((s) => HeightPlaceholderText.text = s, minMapSize, maxMapSize);
        }

        protected override void OnShow()
        {
            RefreshFields();
            ControlUIVisibility();
        }

        /// <summary>
        /// Pushes the current definition into every widget using the WithoutNotify setters. When no
        /// level exists, it only pre-fills and focuses the name field.
        /// </summary>
        private void RefreshFields()
        {
            if (refreshingFields)
            {
                return;
            }
            refreshingFields = true;
            if (LevelInitialized)
            {
                // The grid is indexed row first: the outer length is the height and the first
                // row's length is the width. For example, 40 rows of 60 cells show as "60x40".
                var height = Deps.LevelController.CurrentLevel.RailNetwork.Grid.Length;
                var width = Deps.LevelController.CurrentLevel.RailNetwork.Grid[0].Length;
                IdField.text = levelDefinition.Uuid;
                SizeField.text = $"{width}x{height}";
                NameField.SetTextWithoutNotify(levelDefinition.Name);
                BuildingEnabledToggle.SetIsOnWithoutNotify(levelDefinition.UnrestrictedBuildingEnabled);
                StartingMoneyField.SetTextWithoutNotify(levelDefinition.InitialScore.ToString());
                // Any scoring model other than the three handled throws here.
                ModeDropdown.SetValueWithoutNotify(levelDefinition.ScoringModel switch
                {
                    ScoringModel.Score => 0,
                    ScoringModel.Economy => 1,
                    ScoringModel.RushHour => 2,
                    _ => throw new ArgumentOutOfRangeException(),
                });
                InventoryToggle.SetIsOnWithoutNotify(levelDefinition.HasInventory);
                PerfectTimeField.SetTextWithoutNotify(levelDefinition.PerfectScore.ToString());

                // A null timeout is shown as five minutes but is not written back; only the step
                // buttons or a switch to rush hour store one. The label shows hours and minutes,
                // so five minutes reads "00:05".
                waveTrainEnterTimeout = levelDefinition.TrainEnterTimeout ?? TimeSpan.FromMinutes(5);
                WaveTrainEnterTimeoutField.text = $"{waveTrainEnterTimeout.Hours:D2}:{waveTrainEnterTimeout.Minutes:D2}";

                Difficulty.SetValueWithoutNotify(levelDefinition.Difficulty);
                ShowScreenshot();
            }
            else
            {
                NameField.SetTextWithoutNotify(Deps.LocalizationController.NewLevelName);
                NameField.ActivateInputField();
            }
            refreshingFields = false;
        }

        /// <summary>
        /// Runs on every UI update while the checklist is visible. It recomputes only the toggles
        /// whose rows ControlUIVisibility has enabled for the current mode.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (!ModeChecklistContent.activeSelf)
            {
                return;
            }
            // Lazy query, enumerated again by each check that uses it below.
            var borderStations = Deps.StationRepository.GetStations().Where(station => station.BorderStation);
            if (ModeChecklistTrainsContent.activeSelf)
            {
                ModeChecklistTrainsToggle.isOn = Deps.TrainRepository.Trains.Count > 0;
            }
            if (ModeChecklistTwoStopsContent.activeSelf)
            {
                // Passes when any train visits exactly two distinct stations, every visit has a
                // station that may be initial, and the first and last visits are at border
                // stations. A→B→A with border stations A and B passes; A→B→C fails. An empty visit
                // list fails the count test first, so First and Last are never reached on it.
                ModeChecklistTwoStopsToggle.isOn = Deps.TrainRepository.Trains.Any(train =>
                {
                    return train.ScheduledVisits.Select(visit => visit.Station).Distinct().Count() == 2
                        && train.ScheduledVisits.All(visit => visit.Station != null && visit.Station.MayBeInitial)
                        && train.ScheduledVisits.First().Station.BorderStation
                        && train.ScheduledVisits.Last().Station.BorderStation;
                });
            }
            if (ModeChecklistStationsContent.activeSelf)
            {
                ModeChecklistStationsToggle.isOn = borderStations.Count() > 0;
            }
            if (ModeChecklistStationSignsContent.activeSelf)
            {
                // All is true on an empty set, so with no border stations this toggle is on while
                // the stations toggle above is off.
                ModeChecklistStationSignsToggle.isOn = borderStations.All(station => station.StationSign != null);
            }
            if (ModeChecklistInitialStationsContent.activeSelf)
            {
                // Every border station that may be initial must appear in at least one train's
                // visits. This is also vacuously true when there are none.
                ModeChecklistInitialStationsToggle.isOn = borderStations
                    .Where(station => station.MayBeInitial)
                    .All(initialBorderStation => Deps.TrainRepository.Trains
                    .Any(train => train.ScheduledVisits.Any(visit => visit.Station == initialBorderStation)));
            }
        }

        private void ShowScreenshot()
        {
            // Loads into the definition before its texture is read, so the order of these two
            // lines matters.
            Deps.StorageController.LoadScreenshot(levelDefinition);
            ImageView.Image.texture = levelDefinition.Screenshot;
            ImageView.Refresh();
        }

        /// <summary>
        /// Restores the save button, then picks between the creation-only layout and the edit
        /// layout. In the edit layout, the general rows are enabled first and the mode switch then
        /// overrides some of them.
        /// </summary>
        private void ControlUIVisibility()
        {
            ResetSaveButtonNow();
            if (!LevelInitialized)
            {
                WidthFieldContent.SetActive(true);
                HeightFieldContent.SetActive(true);
                CreateButton.gameObject.SetActive(true);
                MapSizeWarning.SetActive(true);
                IdContent.SetActive(false);
                MapSizeContent.SetActive(false);
                ModeContent.SetActive(false);
                InventoryContent.SetActive(false);
                StartingMoneyContent.SetActive(false);
                PerfectTimeFieldContent.SetActive(false);
                DifficultyContent.SetActive(false);
                PerfectScoreHolder.SetActive(false);
                ComputedScore.gameObject.SetActive(false);
                ScreenshotContent.SetActive(false);
                SaveButton.gameObject.SetActive(false);
                WaveTrainEnterTimeoutContent.SetActive(false);
                MapWikiContent.SetActive(false);
                ModeChecklistContent.SetActive(false);
            }
            else
            {
                WidthFieldContent.SetActive(false);
                HeightFieldContent.SetActive(false);
                CreateButton.gameObject.SetActive(false);
                MapSizeWarning.SetActive(false);
                IdContent.SetActive(true);
                MapSizeContent.SetActive(true);
                ModeContent.SetActive(true);
                StartingMoneyContent.SetActive(true);
                PerfectTimeFieldContent.SetActive(true);
                DifficultyContent.SetActive(true);
                ComputedScore.gameObject.SetActive(true);
                PerfectScoreHolder.SetActive(true);
                ScreenshotContent.SetActive(true);
                SaveButton.gameObject.SetActive(true);
                MapWikiContent.SetActive(true);
                switch (levelDefinition.ScoringModel)
                {
                    case ScoringModel.Score:
                        StartingMoneyContent.SetActive(false);
                        PerfectScoreHolder.SetActive(true);
                        // Ten per scheduled visit across all trains. For example, three trains
                        // with four visits each give 120. FillComputedScore copies this value into
                        // the perfect score field.
                        ComputedScore.text = (Deps.Timetable.GetScheduledTrains().SelectMany(train => train.ScheduledVisits).Count() * 10).ToString();
                        InventoryContent.SetActive(true);
                        WaveTrainEnterTimeoutContent.SetActive(false);
                        ModeChecklistContent.SetActive(true);
                        ModeChecklistStationsContent.SetActive(false);
                        ModeChecklistTrainsContent.SetActive(true);
                        ModeChecklistTwoStopsContent.SetActive(false);
                        ModeChecklistStationSignsContent.SetActive(false);
                        ModeChecklistInitialStationsContent.SetActive(false);
                        ManualChecksContent.SetActive(false);
                        break;
                    case ScoringModel.Economy:
                        StartingMoneyContent.SetActive(true);
                        PerfectScoreHolder.SetActive(false);
                        InventoryContent.SetActive(false);
                        WaveTrainEnterTimeoutContent.SetActive(false);
                        // With the checklist hidden, OnUiUpdate returns at once for economy
                        // levels.
                        ModeChecklistContent.SetActive(false);
                        break;
                    case ScoringModel.RushHour:
                        StartingMoneyContent.SetActive(false);
                        PerfectScoreHolder.SetActive(false);
                        InventoryContent.SetActive(false);
                        WaveTrainEnterTimeoutContent.SetActive(true);
                        ModeChecklistContent.SetActive(true);
                        ModeChecklistStationsContent.SetActive(true);
                        ModeChecklistTrainsContent.SetActive(false);
                        ModeChecklistTwoStopsContent.SetActive(true);
                        ModeChecklistStationSignsContent.SetActive(true);
                        ModeChecklistInitialStationsContent.SetActive(true);
                        ManualChecksContent.SetActive(true);
                        break;
                }
            }
        }

        /// <summary>
        /// UI callback for any field edit. Visibility and name sanitising run even during a refresh
        /// or before a level exists; nothing is written to the definition in those cases.
        /// </summary>
        [UsedImplicitly]
        public void OnAnyFieldUpdate()
        {
            ControlUIVisibility();
            NameField.text = StringUtils.SanitizeLevelName(NameField.text);
            if (refreshingFields || !LevelInitialized)
            {
                return;
            }
            var foundFieldWithError = false;
            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Score:
                    // TryParse writes straight into the definition and stores 0 on failure. Input
                    // "12a" therefore leaves PerfectScore at 0 with the field tinted.
                    var scoreError = !int.TryParse(PerfectTimeField.text, out levelDefinition.PerfectScore);
                    PerfectTimeField.image.color = scoreError ? erroneousTextFieldBackground : defaultTextFieldBackground;
                    foundFieldWithError |= scoreError;
                    break;
                case ScoringModel.Economy:
                    var moneyError = !int.TryParse(StartingMoneyField.text, out levelDefinition.InitialScore);
                    StartingMoneyField.image.color = moneyError ? erroneousTextFieldBackground : defaultTextFieldBackground;
                    foundFieldWithError |= moneyError;
                    break;
            }
            // Only the active mode's numeric field is validated; rush hour validates none, so the
            // message is hidden.
            ErrorMessage.SetActive(foundFieldWithError);
            UpdateInventoryEnabled();
            levelDefinition.Difficulty = Difficulty.value;
            levelDefinition.Name = NameField.text;
            // Both flags are forced on with every edit, whatever the widgets show.
            levelDefinition.ConfirmEachContract = true;
            levelDefinition.SaveLoadPossible = true;

            if (TimetablePanel != null)
            {
                TimetablePanel.RefreshContractsHint();
            }
        }

        /// <summary>
        /// Dropdown callback. A change to the mode already stored does nothing. Otherwise a dialog
        /// confirms the switch: Continue runs ChangeMode, and Cancel leaves the definition
        /// untouched and sets the dropdown value from the stored model.
        /// </summary>
        public void OnModeChanged()
        {
            if (Mode == levelDefinition.ScoringModel)
            {
                return;
            }

            var dialogBuilder = ModalDialogUiController.CreateTopmostModalDialog();
            // The warning text depends on the mode being left, not the one chosen.
            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Score:
                    dialogBuilder.WithTitle(LsResearchReset).WithText(LsResearchResetDescription);
                    break;
                case ScoringModel.Economy:
                    dialogBuilder.WithTitle(LsInventoryAndResearchReset).WithText(LsInventoryAndResearchResetDescription);
                    break;
                case ScoringModel.RushHour:
                    dialogBuilder.WithTitle(LsInventoryAndResearchAndRushHourReset).WithText(LsInventoryAndResearchAndRushHourResetDescription);
                    break;
            }
            dialogBuilder
                .WithButton(LsContinue, ChangeMode)
                .WithButton(LsCancel, () => ModeDropdown.value = (int)levelDefinition.ScoringModel)
                .Show();
        }

        /// <summary>
        /// Stores the new model and announces it before applying that mode's defaults. The closing
        /// event, refresh and visibility pass then show those defaults in the widgets.
        /// </summary>
        private void ChangeMode()
        {
            levelDefinition.ScoringModel = Mode;
            Deps.EventManager.TriggerEditorGameModeChanged();
            switch (Mode)
            {
                case ScoringModel.Score:
                    // Research is rebuilt for the new model in every branch.
                    ResetResearch(Mode);
                    levelDefinition.InitialScore = 0;
                    levelDefinition.Endless = false;
                    levelDefinition.ContractsEnabled = false;
                    levelDefinition.HasInventory = true;
                    levelDefinition.UnrestrictedBuildingEnabled = false;
                    break;

                case ScoringModel.Economy:
                    ResetResearch(Mode);
                    Deps.InventoryController.Clear();
                    levelDefinition.PerfectScore = 0;
                    levelDefinition.Endless = true;
                    levelDefinition.ContractsEnabled = true;
                    levelDefinition.HasInventory = false;
                    levelDefinition.UnrestrictedBuildingEnabled = true;
                    break;

                case ScoringModel.RushHour:
                    ResetResearch(Mode);
                    Deps.InventoryController.Clear();
                    levelDefinition.InitialScore = 0;
                    levelDefinition.Endless = true;
                    levelDefinition.ContractsEnabled = false;
                    levelDefinition.HasInventory = true;
                    // Rush hour also converts existing trains to a waves schedule, sets a
                    // five-minute enter timeout and restores the default wave onset configuration.
                    Deps.Timetable.ConvertTrainsToWavesSchedule();
                    levelDefinition.TrainEnterTimeout = TimeSpan.FromMinutes(5);
                    Deps.EditorController.WaveOnsetConfigController.ResetToDefault();
                    levelDefinition.UnrestrictedBuildingEnabled = true;
                    break;
            }

            Deps.EventManager.TriggerInventoryPresenceChanged();
            RefreshFields();
            ControlUIVisibility();
        }

        /// <summary>
        /// Turning the inventory off asks first, because UpdateInventoryEnabled then clears it.
        /// Cancel re-checks the toggle without notify. Turning it on applies at once.
        /// </summary>
        public void OnInventoryToggled()
        {
            if (!InventoryToggle.isOn)
            {
                ModalDialogUiController.CreateTopmostModalDialog()
                    .WithTitle(LsInventoryReset).WithText(LsInventoryResetTurnedOff)
                    .WithButton(LsContinue, UpdateInventoryEnabled)
                    .WithButton(LsCancel, () => InventoryToggle.SetIsOnWithoutNotify(true))
                    .Show();
                return;
            }
            UpdateInventoryEnabled();
        }

        private void UpdateInventoryEnabled()
        {
            // Does nothing when the definition already matches the toggle, so repeated calls from
            // OnAnyFieldUpdate raise no extra events.
            if (levelDefinition.HasInventory == InventoryToggle.isOn)
            {
                return;
            }
            if (!InventoryToggle.isOn)
            {
                Deps.InventoryController.Clear();
            }
            levelDefinition.HasInventory = InventoryToggle.isOn;
            Deps.EventManager.TriggerInventoryPresenceChanged();
        }

        public void FillComputedScore()
        {
            PerfectTimeField.text = ComputedScore.text;
        }

        [UsedImplicitly]
        public void CaptureScreenshot()
        {
            SaveClicked(ShowScreenshot);
        }

        /// <summary>
        /// Starts the save coroutine, shows the saved label and disables the button. A second
        /// coroutine re-enables it.
        /// </summary>
        private void SaveClicked(Action onFinish)
        {
            StartCoroutine(Deps.EditorController.Save(false, onFinish));
            LsSavedText.FillLocalizedString(s => SaveButtonText.text = s);
            SaveButton.interactable = false;
            StartCoroutine(ResetSaveButton());
        }

        public void SaveClicked()
        {
            SaveClicked(null);
        }

        private IEnumerator ResetSaveButton()
        {
            // Resumes when the controller's savingInProgress flag clears, or when the timeout of
            // 30 passes.
            yield return new WaitUntilWithTimeout(() => !Deps.EditorController.savingInProgress, 30);
            ResetSaveButtonNow();
        }

        /// <summary>
        /// ControlUIVisibility also calls this, so any visibility pass restores the save label and
        /// enables the button.
        /// </summary>
        private void ResetSaveButtonNow()
        {
            LsSaveText.FillLocalizedString(s => SaveButtonText.text = s);
            SaveButton.interactable = true;
        }

        public void GenerateNewId()
        {
            // The chained assignment stores one new GUID string in both the definition and the
            // label.
            IdField.text = levelDefinition.Uuid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Needs a non-empty height, width and name; the numbers are clamped earlier by
        /// ValidateMapSize.
        /// </summary>
        public void CreateButtonClicked()
        {
            if (HeightField.text == string.Empty || WidthField.text == string.Empty || NameField.text == string.Empty)
            {
                return;
            }
            StartCoroutine(CreateMap());
        }

        /// <summary>
        /// Clamps each non-empty size field into the range 3 to 350. For example, 2 becomes 3, 500
        /// becomes 350 and 120 stays 120. Empty fields are left alone.
        /// </summary>
        public void ValidateMapSize()
        {
            if (HeightField.text != string.Empty)
            {
                var heightValue = int.Parse(HeightField.text);
                heightValue = Math.Max(Math.Min(heightValue, maxMapSize), minMapSize);
                HeightField.text = heightValue.ToString();
            }
            if (WidthField.text != string.Empty)
            {
                var widthValue = int.Parse(WidthField.text);
                widthValue = Math.Max(Math.Min(widthValue, maxMapSize), minMapSize);
                WidthField.text = widthValue.ToString();
            }
        }

        /// <summary>
        /// Waits for the empty level to be built, passing height before width. Only after that does
        /// levelDefinition resolve, so the name is set after the yield, and the panel is then shown
        /// and refreshed in its edit layout.
        /// </summary>
        private IEnumerator CreateMap()
        {
            var height = int.Parse(HeightField.text);
            var width = int.Parse(WidthField.text);
            yield return Deps.EditorController.StartEmptyLevel(height, width);
            levelDefinition.Name = StringUtils.SanitizeLevelName(NameField.text);
            Show();
            RefreshFields();
            ControlUIVisibility();
        }

        /// <summary>
        /// Clears the stored item states if any exist, resets the research controller, then
        /// re-applies the state for the definition's game version and the given model before
        /// announcing the change.
        /// </summary>
        private void ResetResearch(ScoringModel currentScoringModel)
        {
            Deps.LevelController.CurrentLevel.ResearchState.researchItemStates?.Clear();
            Deps.ResearchController.Reset();
            Deps.LevelController.CurrentLevel.ResearchState.ApplyState(Deps.ResearchController, levelDefinition.GameVersion, currentScoringModel);
            Deps.EventManager.TriggerStartingResearchStateChanged();
        }

        /// <summary>
        /// Adds one minute and wraps from the one-hour cap back to one minute, so 5 becomes 6 and
        /// 60 becomes 1. The value is stored in the definition, and RefreshFields then reformats
        /// the label along with every other field.
        /// </summary>
        public void TrainEnterTimeoutIncreaseClicked()
        {
            if (waveTrainEnterTimeout >= maxWavesTimeValue)
            {
                waveTrainEnterTimeout = minWavesTimeValue;
            }
            else
            {
                waveTrainEnterTimeout = waveTrainEnterTimeout + TimeSpan.FromMinutes(1);
            }
            levelDefinition.TrainEnterTimeout = waveTrainEnterTimeout;
            RefreshFields();
        }

        /// <summary>
        /// Mirror of the increase: subtracts one minute and wraps from one minute up to one hour.
        /// </summary>
        public void TrainEnterTimeoutDecreaseClicked()
        {
            if (waveTrainEnterTimeout <= minWavesTimeValue)
            {
                waveTrainEnterTimeout = maxWavesTimeValue;
            }
            else
            {
                waveTrainEnterTimeout = waveTrainEnterTimeout - TimeSpan.FromMinutes(1);
            }
            levelDefinition.TrainEnterTimeout = waveTrainEnterTimeout;
            RefreshFields();
        }

        /// <summary>
        /// Opens the editor help page in the system browser through Application.OpenURL.
        /// </summary>
        public void OpenWiki()
        {
            Application.OpenURL("https://docs.example/level-editor-help");
        }
    }
}
