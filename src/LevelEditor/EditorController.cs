/*
 * Runs the level editor scene. Awake finds the other scene controllers, registers the scene's
 * EditorController as the main controller and routes input to the editor build input controller.
 * Coroutines load a level to edit, a test level or an empty grid; they clear or expect a cleared
 * board and set Loaded only after the board and buttons are active. Save collects grid, stations,
 * speeds, trains, inventory, research and semaphores into the current level and stores it. Build
 * and station modes switch the same input controller, and at most one Highlighter is kept at a
 * time.
 */
using System;
using System.Collections;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.Menu;
using Game.Level;
using Game.LevelEditor.RushHour;
using Game.LevelStorage;
using Game.Railroad;
using Game.Schedule;
using InputControl;
using Utils;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.LevelEditor
{
    public class EditorController : AbstractController, MainController
    {
        private const int gridSize = 120;

        public IStorageController StorageController => storageController;
        public ILevelController LevelController => levelController;
        public ISteamUGCStorageController SteamUGCStorageController => steamUGCStorageController;
        public IWaveOnsetConfigController WaveOnsetConfigController => waveOnsetConfigController;

        /// <summary>
        /// Requires a loaded level, because CurrentLevel is dereferenced directly; Save and
        /// CaptureScreenshot read it.
        /// </summary>
        private LevelDefinition levelDefinition => LevelController.CurrentLevel.LevelDefinition;
        
        /// <summary>
        /// False while EditLevel or LoadLevelForTest runs, and set true only after the board is
        /// activated and the first connection button is chosen.
        /// </summary>
        public bool Loaded;

        public GameGrid GameGrid;
        public GameBoard GameBoard;
        public Colors Colors;
        public HoverPanel HoverPanel;
        public Highlighter Highlighter;
        public BoardCamera BoardCamera;
        public EditorBuildInputController EditorBuildInputController { get; private set; }
        public EditorGameButtons EditorGameButtons;
        public Timetable Timetable;
        public CanvasScaler UiCanvasScaler;
        public ModalDialogUiController ModalDialog;
        public Image Overlay;
        public GameObject BottomPanel;
        public TimeSlider TimeSlider;
        public EditorPauseController EditorPauseController;
        public SavedIndicator SavedIndicator;
        private StorageController storageController;
        private LevelController levelController;
        private SteamUGCStorageController steamUGCStorageController;
        private WaveOnsetConfigController waveOnsetConfigController;
        private ModController modController;

        /// <summary>
        /// Null when no highlight is active, because ClearHighlight sets Highlighter to null.
        /// </summary>
        public Bounds? Highlighted => Highlighter?.Highlighted;

        /// <summary>
        /// True from the first step of Save to its last step, across the frames Save yields.
        /// </summary>
        public bool savingInProgress { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Registers Deps with the shared context before the scene lookups below.
            Ctx.ContextChanged(Deps);

            // Each controller is found by type in the loaded scene; if one is absent its field
            // stays null and the matching property returns null.
            TimeSlider = FindObjectOfType<TimeSlider>();
            storageController = FindObjectOfType<StorageController>();
            levelController = FindObjectOfType<LevelController>();
            steamUGCStorageController = FindObjectOfType<SteamUGCStorageController>();
            waveOnsetConfigController = FindObjectOfType<WaveOnsetConfigController>();
            modController= FindObjectOfType<ModController>();
            EditorBuildInputController = FindObjectOfType<EditorBuildInputController>();
            // Registers the EditorController found in the scene by type, rather than this
            // reference, as the main controller.
            MainControllerHolder.Set(FindObjectOfType<EditorController>());
            
            UpdateUiScale();
            ClearHighlight();

            // Input goes to the editor build input controller from the start; build and station
            // modes later switch its Enabled flag.
            Deps.InputController.SetActiveController(EditorBuildInputController);
        }

        /// <summary>
        /// Loads already decompressed level text with default settings. It clears the board,
        /// reactivates the grid and bottom panel, waits for the level to start, and only then
        /// activates buttons and the board. The fades on either side last 0.5 seconds each.
        /// </summary>
        private IEnumerator LoadLevelForTest(string levelData)
        {
            Loaded = false;
            Deps.OverlayController.FadeIn(0.5f);
            // Clear hides the grid and bottom panel, so both are switched back on right after it.
            yield return Clear();

            GameGrid.gameObject.SetActive(true);

            BottomPanel.gameObject.SetActive(true);
            yield return LevelController.StartLevelFromLoadedData(levelData, new DefaultSettings());

            EditorGameButtons.BuildButtons.ActivateFirstConnectionButton();
            GameBoard.ActivateAll();
            Loaded = true;
            GameGrid.Show();
            // Opens the settings panel once Loaded is true; the click does nothing while
            // EditorGameButtons.Enabled is false.
            EditorGameButtons.SettingsClicked();
            Deps.OverlayController.FadeOut(0.5f);
        }

        public Colors GetColors()
        {
            return Colors;
        }

        public HoverPanel GetHoverPanel()
        {
            return HoverPanel;
        }

        public IGameBoard GetGameBoard()
        {
            return GameBoard;
        }

        public ITimetable GetTimetable()
        {
            return Timetable;
        }

        public BoardCamera GetBoardCamera()
        {
            return BoardCamera;
        }

        public TimeSpan GetCurrentTime()
        {
            return TimeSlider.GetCurrentTime();
        }

        public void UpdateUiScale()
        {
            // Awake applies the global UI scale once; call again to pick up a changed scale.
            UiCanvasScaler.scaleFactor = UiScalingUtils.GetUiScale();
        }

        public IEnumerator Clear()
        {
            // Transient handlers are removed and the board-cleared event is raised before any
            // state is reset, so listeners run against the old board.
            Deps.EventManager.ClearTransient();
            Deps.EventManager.TriggerBoardClearedAction();

            GameBoard.ClearBoard();
            // NodeRepository may be null here, while StationRepository is expected to exist.
            Deps.NodeRepository?.Clear();
            Deps.StationRepository.Clear();

            Timetable.Clear();

            GameGrid.Clear();
            EditorGameButtons.DeactivateAll();
            LevelController.ClearCurrentLevel();
            GameGrid.gameObject.SetActive(false);
            BottomPanel.gameObject.SetActive(false);
            Deps.CameraController.ResetRaycast();
            Deps.InventoryController.Clear();
            // Waits one frame, so a caller using yield return Clear() resumes on the next frame.
            yield return null;
        }

        /// <summary>
        /// With a definition, reads the level from storage, loads it with the optional start
        /// settings and shows the grid and bottom panel. A null definition leaves the editor empty
        /// with both hidden. Both paths then activate buttons and the board, put switches into
        /// build mode and raise the editor-started event.
        /// </summary>
        public IEnumerator EditLevel(LevelDefinition levelDefinition, IMapSettings startSettings = null)
        {
            Loaded = false;
            Deps.OverlayController.FadeIn(0.5f);
            Level.Level level = null;
            if (levelDefinition != null)
            {
                level = StorageController.LoadLevel(levelDefinition);
                yield return LevelController.LoadLevelToEdit(level, startSettings);
                GameGrid.Show();
                BottomPanel.gameObject.SetActive(true);

                // For a Uuid u the keys are currentHour_u and currentMinutes_u; the slider is set
                // only when both exist.
                var hourKey = "currentHour_" + levelDefinition.Uuid;
                var minutesKey = "currentMinutes_" + levelDefinition.Uuid;
                if (PlayerPrefs.HasKey(hourKey) && PlayerPrefs.HasKey(minutesKey))
                {
                    TimeSlider.SetCurrentTime(PlayerPrefs.GetInt(hourKey),
                        PlayerPrefs.GetInt(minutesKey));
                }
            }
            else
            {
                GameGrid.gameObject.SetActive(false);
                BottomPanel.gameObject.SetActive(false);
            }

            EditorGameButtons.BuildButtons.ActivateFirstConnectionButton();
            GameBoard.ActivateAll();
            // Puts the board part of every switch node into build mode.
            Deps.NodeRepository.GetNodes().OfType<Switch>().ForEach(swich => swich.BoardSwitch.BuildModeOn());
            if (LevelController.CurrentLevel != null)
            {
                // Stamps the running application version onto the current definition whenever a
                // level is loaded.
                LevelController.CurrentLevel.LevelDefinition.GameVersion = Application.version;
            }
            Loaded = true;
            EditorGameButtons.SettingsClicked();
            // Raised after Loaded becomes true, with the definition that was passed in, which may
            // be null.
            Deps.EventManager.TriggerEditorStarted(levelDefinition);

            Deps.OverlayController.FadeOut(0.5f);
        }

        /// <summary>
        /// Creates an empty level of the given rows and columns, shows the grid and bottom panel,
        /// then moves the board camera to the full grid background.
        /// </summary>
        public IEnumerator StartEmptyLevel(int rows, int columns)
        {
            yield return LevelController.StartEmptyLevel(rows, columns);
            GameGrid.gameObject.SetActive(true);
            BottomPanel.gameObject.SetActive(true);

            // Bounds are computed in the grid background's own local space.
            var gridBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(GameGrid.GridBackgroundFull.rectTransform);
            BoardCamera.MoveToBound(gridBounds, true, false, false, -1f);
        }

        /// <summary>
        /// Touches only active Connection nodes: true paints each by its speed, false deselects it,
        /// which is how BuildModeOff removes the speed colours.
        /// </summary>
        private void PaintConnectionsBySpeed(bool enabled)
        {
            Deps.NodeRepository.GetNodes().Where(node => node.Active).OfType<Railroad.Connection>().ForEach(connection =>
            {
                if (enabled)
                {
                    connection.BoardConnection.PaintBySpeed();
                }
                else
                {
                    connection.BoardConnection.Deselect();
                }
            });
        }
        
        /// <summary>
        /// Writes the editor state into the current level and saves it, yielding single frames
        /// between stages. Trains without platforms are dropped first, and RushHour levels convert
        /// trains to a waves schedule, so the counts below reflect the cleaned timetable. asNew
        /// gives the level a fresh Uuid before it is stored.
        /// </summary>
        public IEnumerator Save(bool asNew, Action onFinish = null)
        {
            savingInProgress = true;

            Deps.Timetable.RemovePlatformlessTrains();
            
            if (levelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                Deps.Timetable.ConvertTrainsToWavesSchedule();
            }
            
            levelDefinition.Trains = Deps.Timetable.GetScheduledTrainsCount();
            // Counts only stations that have at least one track.
            levelDefinition.Stations = Deps.StationRepository.GetStations().Count(station => !station.Tracks.IsNullOrEmpty());
            // TotalTime is set only for Score scoring; it is null for every other model.
            levelDefinition.TotalTime = levelDefinition.ScoringModel == ScoringModel.Score ? (TimeSpan?)Deps.Timetable.Duration() : null;
            if (asNew)
            {
                LevelController.CurrentLevel.LevelDefinition.Uuid = Guid.NewGuid().ToString();
            }

            // Stores only tunnels whose length is overridden, keyed by tunnel id; a repeated id
            // makes ToDictionary throw.
            var lengthOverrides = Deps.NodeRepository.GetNodes().OfType<Tunnel>()
                .Where(tunnel => tunnel.LengthOverriden).ToDictionary(tunnel => tunnel.TunnelId, tunnel => tunnel.BuildLength);
            var stations = new LevelStorage.LevelContent.Stations(Deps.StationRepository.GetStations().ToList()).stations;
            // The most common MaxSpeedIdx becomes the stored default. For speeds 2, 2, 2, 1 the
            // default is 2, and only the connection at 1 becomes an override. On a tie, the group
            // ToLookup yielded first wins, because OrderByDescending is stable.
            var mostAbundantSpeedIdx = Deps.NodeRepository.GetNodes().OfType<Connection>().ToLookup(connection => connection.MaxSpeedIdx)
                .OrderByDescending(grouping => grouping.Count()).FirstOrDefault()?.Key;
            // With no connections there is no group, so the default falls back to speed index 0.
            if (!mostAbundantSpeedIdx.HasValue)
            {
                mostAbundantSpeedIdx = 0;
            }
            // Overrides are keyed by connection name, so two connections with the same name make
            // ToDictionary throw.
            var speedOverrides = Deps.NodeRepository.GetNodes().OfType<Connection>()
                .Where(connection => connection.MaxSpeedIdx != mostAbundantSpeedIdx.Value).ToDictionary(connection => connection.Name, tunnel => tunnel.MaxSpeedIdx);

            yield return null;
            
            // The grid is stored as a character matrix, together with stations, tunnel lengths,
            // the default speed and the speed overrides.
            var worldData = new RailNetwork(GameGrid.ToCharMatrix(), stations, lengthOverrides, mostAbundantSpeedIdx.Value, speedOverrides);
            
            yield return null;

            var currentLevel = LevelController.CurrentLevel;
            currentLevel.RailNetwork = worldData;
            currentLevel.Trains = Timetable.GetScheduledTrains();
            currentLevel.Inventory = new InventoryController.SavedInventoryController((InventoryController)Deps.InventoryController).inventoryState;
            currentLevel.ResearchState = new LevelStorage.LevelContent.AvailableResearchState(Deps.ResearchController.ResearchItems);
            // Must follow the Trains assignment, since the rush-hour configuration is updated from
            // that list.
            currentLevel.RushHourConfiguration.UpdateTrainsConfiguration(currentLevel.Trains);
            currentLevel.SemaphoreContent = new LevelStorage.LevelContent.SemaphoreContent(Deps.NodeRepository.GetSemaphores());
            StorageController.SaveCommunityLevel(currentLevel, "");

            yield return null;
            
            // The screenshot and callback run only when onFinish is given; Play in
            // EditorGameButtons saves without one.
            if (onFinish != null)
            {
                CaptureScreenshot(onFinish);
            }

            // Refreshes the timetable panel only while it is visible.
            if (Deps.DetailPanel.TimetablePanel.isActiveAndEnabled)
            {
                Deps.DetailPanel.TimetablePanel.UpdateNow(false);
            }

            SavedIndicator.Show();
            savingInProgress = false;
        }

        /// <summary>
        /// Captures to the file name derived from the current definition, then invokes onFinish as
        /// soon as the capture call returns.
        /// </summary>
        private void CaptureScreenshot(Action onFinish)
        {
            Deps.ScreenshotController.CaptureScreenshot(Deps.StorageController.ScreenshotFileName(levelDefinition), 0.5f);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Clears the board and reopens the editor empty, because EditLevel(null) hides the grid
        /// and bottom panel.
        /// </summary>
        public IEnumerator Reload()
        {
            yield return Clear();
            yield return EditLevel(null);
        }

        /// <summary>
        /// Starts the test load only when decompression returns non-null; otherwise nothing
        /// happens.
        /// </summary>
        public void LoadTestLevel(string levelData)
        {
            var level = CompressUtils.Decompress(levelData);
            if (level != null)
            {
                StartCoroutine(LoadLevelForTest(level));
            }
        }

        public void Highlight(Bounds bounds)
        {
            // Uses an expansion of (30, 30).
            Highlight(bounds, new Vector2(30, 30));
        }

        public void Highlight(Bounds bounds, Vector2 expands)
        {
            // Keeps a single highlight: the previous one is cleared before the new Highlighter
            // replaces it.
            ClearHighlight();
            Highlighter = Deps.HighlightController.Highlight(bounds, expands);
        }

        public void ClearHighlight()
        {
            if (Highlighter == null)
            {
                return;
            }

            Highlighter.Clear();
            Highlighter = null;
        }

        public ModalDialogUiController GetModalDialog()
        {
            return ModalDialog;
        }

        /// <summary>
        /// Turns on speed painting, editor input, placeable build mode and grid raycasting;
        /// BuildModeOff reverses each step in the same order.
        /// </summary>
        public void BuildModeOn()
        {
            PaintConnectionsBySpeed(true);
            EditorBuildInputController.Enabled = true;
            Deps.PlaceableController.BuildModeOn();
            Deps.CameraController.SetRaycastForGrid();
        }

        public void BuildModeOff()
        {
            PaintConnectionsBySpeed(false);
            EditorBuildInputController.Enabled = false;
            Deps.PlaceableController.BuildModeOff();
            Deps.CameraController.ResetRaycast();
        }

        /// <summary>
        /// Station placement switches only the input controller, leaving painting and raycasting
        /// unchanged.
        /// </summary>
        public void StationPlaceModeOn()
        {
            EditorBuildInputController.Enabled = true;
        }

        public void StationPlaceModeOff()
        {
            EditorBuildInputController.Enabled = false;
        }

        /// <summary>
        /// Clears everything, waits one frame, then waits for Unity to unload assets that are no
        /// longer referenced.
        /// </summary>
        public IEnumerator ExitToMenu()
        {
            ClearBoard();
            yield return null;
            yield return Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Resets more than Clear: trains, music, notifications, narration, research, story and
        /// wave scores as well. It destroys every ObjectPool game object in the scene before
        /// raising the board-cleared event. Node and station repositories may be null here.
        /// </summary>
        private void ClearBoard()
        {
            Deps.OverlayController.Clear();

            Deps.EventManager.ClearTransient();

            Deps.GameButtons.DeactivateAll();
            GameBoard.ClearBoard();
            Deps.TrainRepository.Clear();
            Timetable.Clear();
            Deps.NodeRepository?.Clear();
            Deps.StationRepository?.Clear();
            Deps.MusicController.Clear();
            Deps.NotificationController.Clear();
            Deps.NarrationController.Clear();
            GameGrid.Clear();
            Deps.ResearchController.Reset();
            Deps.CameraController.ResetRaycast();
            Deps.StoryController.Clear();
            Deps.InventoryController.Clear();
            Deps.WavesScore.Clear();

            var switches = (from trackObject in FindObjectsOfType<Pool.ObjectPool>()
                select trackObject.gameObject).ToList();
            foreach (var switchObject in switches)
            {
                Destroy(switchObject);
            }

            Deps.EventManager.TriggerBoardClearedAction();
        }
    }
}
