/*
 * Runs the game scene: on Awake it finds the scene's sub-controllers, publishes them through typed
 * properties and registers itself, then each fixed step checks for level completion, autosave and
 * playtime, while a sparser step sets music intensity. Saving builds a SavedGame snapshot that
 * gathers one saved part per subsystem, then writes it in a coroutine guarded by the Saving flag.
 * Loading, starting and restarting all clear the board first, hold Loaded at false while the level
 * is rebuilt, and finish with LevelStarted. CurrentGameMode switches between Routing, Building and
 * Buying, and saving always leaves Building first.
 */
using System;
using System.Collections;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Contract;
using Game.Controller;
using Game.Decoration;
using Game.Level;
using Game.LevelStorage;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Modals;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using InputControl;
using Game.Tasks;
using UnityEngine;
using Game.Board.Build;
using Game.Train;
using Game.Context;
using Game.Hud.LeftPanel;
using Game.Narrations;
using Game.Hud.Notification;
using Game.Story;
using Game.Time;
using Pool;
using TMPro;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Game
{
    public class GameController : AbstractController, IGameController, MainController, IGameControllers {
        /// <summary>
        /// PlayerPrefs key under which StorePlaytime keeps an accumulated count of seconds played.
        /// </summary>
        private const string TotalTimePref = "totalTime";
        private const string ScoreTimePref = "totalTime";
        /// <summary>
        /// Seconds, measured against UnityEngine.Time.time. It spaces autosaves and playtime
        /// writes, and it is also the amount added to the stored playtime on each write, so every
        /// write adds 300 seconds.
        /// </summary>
        private const int AutoSaveInterval = 300;

        /// <summary>
        /// Seconds between banner showings; Awake and ShowGameBanner use it to set nextBannerShow
        /// relative to Time.time.
        /// </summary>
        private const int BannerShowInterval = 1800;
        public GameBoard GameBoard;
        /// <summary>
        /// Found in Awake, disabled in ClearBoard, and asked to show the victory screen when a
        /// Score level ends.
        /// </summary>
        private IncreasingScore increasingScore;

        public ModalDialogUiController ModalDialogInternal;

        /// <summary>
        /// !!!!!!!!
        /// This is temporary, it will be removed after the level controller refactoring. The internal suffix is there
        /// to discourage use of the GameController to access this controller.
        /// </summary>
        public LevelController LevelControllerInternal;

        /// <summary>
        /// !!!!!!!!
        /// This is temporary, it will be removed after the level controller refactoring. The internal suffix is there
        /// to discourage use of the GameController to access this controller.
        /// </summary>
        public TimeController TimeControllerInternal;
        /// <summary>
        /// The private controllers are not assigned in the scene; Awake fills them with
        /// FindObjectOfType, so each must exist in the loaded scene before Awake runs or its
        /// property returns null.
        /// </summary>
        private TrainController trainController;
        public TrainSpawnController TrainSpawnControllerInternal;
        public RoutingController RoutingControllerInternal;
        private BuyController buyController;
        public Interlocking InterlockingInternal;
        public GameGrid GameGridInternal;
        public Contract.ContractController ContractControllerInternal;
        public DetailPanel DetailPanelInternal;
        public NewContractsPanel NewContractsPanelInternal;
        public BoardCamera BoardCamera;
        public Colors Colors;
        public GridColors GridColors;
        private AnalyticsController analyticsController;
        private ManualRoutingController manualRoutingController;
        public ScrollText ScrollTextPrefabInternal;
        private StorageController storageController;
        public SteamUGCStorageController steamUGCStorageController;
        public TextMeshProUGUI PreviewText;
        public DecorationController DecorationController;

        /// <summary>
        /// Assigned in the scene; ClearBoard disables it on every board reset.
        /// </summary>
        public CryptoCurrencyWallet WalletInternal;

        public Highlighter Highlighter;
        public HoverPanel HoverPanel;
        public SavingIndicator SavingIndicator;
        public SavedIndicator SavedIndicator;
        public CanvasScaler UICanvasScaler;
        public Image UiHighlight;
        public LocalizationController LocalizationControllerInternal;
        public UiHider UiHider;
        public CachedLocalizedString LsAnyPlatform;
        private BoardDialog boardDialog;
        /// <summary>
        /// Awake sets this to true. AutoSave does nothing while it is false, but ForceAutoSave and
        /// SaveGame ignore it.
        /// </summary>
        public bool AutosaveEnabled;
        /// <summary>
        /// Copied from Application.version in Awake, appended to PreviewText, and stored in every
        /// SavedGame.
        /// </summary>
        public string ApplicationVersion
        {
            get;
            private set;
        }
        private HintsController hintsController;
        public Canvas uiCanvasInternal;
        private TasksController tasksController;

        // GameController extends Controller and Controller extends MonoBehavior, which
        // is not compatible with ISerializaton. We can get the serialization data from
        // our components instead.
        [Serializable]
        public class SavedGame {
            /// <summary>
            /// Version string of the build that took the snapshot, read from ApplicationVersion.
            /// </summary>
            private readonly string gameVersion;
            public readonly NodeRepository.SavedNodeRepository savedNodeRepository;
            private readonly StationRepository.SavedStationRepository savedStationRepository;
            private readonly TrainController.SavedTrainController savedTrainController;
            private readonly LevelController.SavedLevelController savedLevelController;
            private readonly Game.Contract.ContractController.SavedContractController savedContractController;
            private readonly TimeController.SavedTimeController savedTimeController;
            private readonly Timetable.SavedTimetable savedTimetable;
            private readonly ManualRoutingController.SavedManualRoutingController savedManualRoutingController;
            private readonly BuyController.SavedBuyController savedBuyController;
            private readonly TrainRepository.SavedTrainRepository savedTrainRepository;
            private readonly BoardCamera.SavedBoardCamera savedBoardCamera;
            private readonly AnalyticsController.SavedAnalyticsController savedAnalyticsController;
            private readonly ResearchController.SavedResearchController savedResearchController;
            private readonly GameGrid.SavedGameGrid savedGameGrid;
            private readonly Game.Level.SavedLevel savedLevel;
            private readonly SavedDecorationController savedDecorationController;
            private readonly NotificationController.SavedNotificationController savedNotificationController;
            private readonly NarrationController.SavedNarrationController savedNarrationController;
            /// <summary>
            /// Saved hint state; Load restores it first, before the level controller.
            /// </summary>
            private readonly HintsController.SavedHintsController hintsController;
            private readonly TasksController.SavedTaskController savedTaskController;
            private readonly StoryController.SavedStoryController savedStoryController;
            private readonly Game.Hud.Detail.Overview.OverviewPanel.SavedOverviewPanel savedOverviewPanel;
            private readonly InventoryController.SavedInventoryController savedInventoryController;
            private readonly Interlocking.SavedInterlocking savedInterlocking;
            private readonly InterfaceController.SavedInterfaceController savedInterfaceController;
            private readonly WavesScore.SavedWavesScore savedWavesScore;
            private readonly IllustrationController.SavedIllustrationController savedIllustrationController;


            /// <summary>
            /// Allows an instance without a GameController; every part then stays null until filled
            /// another way.
            /// </summary>
            private SavedGame() {
            }

            /// <summary>
            /// Takes a snapshot by building one saved part per subsystem. Some sources come from
            /// this controller's properties and others from Ctx.Deps. Several are downcast with
            /// `as`, so an implementation that is not the expected concrete type is passed on as
            /// null.
            /// </summary>
            public SavedGame(GameController gameController) {
                this.gameVersion = gameController.ApplicationVersion;
                this.savedLevel = new Game.Level.SavedLevel(gameController.LevelController.CurrentLevel);
                this.savedNodeRepository = new NodeRepository.SavedNodeRepository(Ctx.Deps.NodeRepository as NodeRepository);
                this.savedStationRepository = new StationRepository.SavedStationRepository(Ctx.Deps.StationRepository);
                this.savedTrainController = new TrainController.SavedTrainController(gameController.TrainController);
                this.savedLevelController = new LevelController.SavedLevelController(gameController.LevelControllerInternal);
                this.savedContractController = new Game.Contract.ContractController.SavedContractController(gameController.ContractController as Game.Contract.ContractController);
                this.savedTimeController = new TimeController.SavedTimeController(gameController.TimeControllerInternal);
                this.savedTimetable = new Timetable.SavedTimetable((Timetable)gameController.Timetable);
                this.savedManualRoutingController = new ManualRoutingController.SavedManualRoutingController(gameController.ManualRoutingController);
                this.savedBuyController = new BuyController.SavedBuyController(gameController.BuyController);
                this.savedTrainRepository = new TrainRepository.SavedTrainRepository(Ctx.Deps.TrainRepository as TrainRepository);
                this.savedBoardCamera = new BoardCamera.SavedBoardCamera(gameController.Deps.CameraController.BoardCamera);
                this.savedAnalyticsController = new AnalyticsController.SavedAnalyticsController(gameController.AnalyticsController);
                this.savedResearchController = new ResearchController.SavedResearchController(Ctx.Deps.ResearchController);
                this.savedDecorationController = new SavedDecorationController(gameController.DecorationController);
                this.savedNotificationController = new NotificationController.SavedNotificationController(Ctx.Deps.NotificationController);
                this.savedNarrationController = new NarrationController.SavedNarrationController(Ctx.Deps.NarrationController);
                this.hintsController = new HintsController.SavedHintsController(gameController.hintsController);
                this.savedOverviewPanel = new Game.Hud.Detail.Overview.OverviewPanel.SavedOverviewPanel(gameController.DetailPanel.OverviewPanel);
                this.savedTaskController = new TasksController.SavedTaskController(gameController.tasksController);
                this.savedStoryController = new StoryController.SavedStoryController(Ctx.Deps.StoryController as StoryController);
                this.savedInventoryController = new InventoryController.SavedInventoryController(Ctx.Deps.InventoryController as InventoryController);
                this.savedInterlocking = new Interlocking.SavedInterlocking(Ctx.Deps.GameControllers.Interlocking as Interlocking);
                this.savedInterfaceController = new InterfaceController.SavedInterfaceController(Ctx.Deps.InterfaceController as InterfaceController);
                this.savedWavesScore = new WavesScore.SavedWavesScore(Ctx.Deps.WavesScore as WavesScore);
                this.savedIllustrationController = new IllustrationController.SavedIllustrationController(Ctx.Deps.IllustrationController as IllustrationController);
            }

            /// <summary>
            /// Coroutine that restores the snapshot into a cleared board. The first yield lets one
            /// frame pass before any state is touched. The level controller is restored and awaited
            /// before anything else that is board-bound, and the train repository is restored
            /// before the train controller.
            /// </summary>
            public IEnumerator Load(GameController gameController) {
                yield return null;

                try
                {
                    gameController.DetailPanel.Reset();
                    // Parts loaded with `?.` are skipped when they are absent from the snapshot;
                    // the parts called directly must be present or Load throws.
                    this.hintsController?.Load(gameController.hintsController);

                    // Awaited, so the level is rebuilt before nodes, stations, time and contracts
                    // are applied on top of it.
                    yield return this.savedLevelController.Load(gameController.LevelControllerInternal);
                    this.savedNodeRepository.Load(Ctx.Deps.NodeRepository as NodeRepository);
                    this.savedStationRepository?.Load();
                    this.savedTimeController.Load(gameController.TimeControllerInternal);
                    this.savedContractController.Load(gameController.ContractController as Game.Contract.ContractController);
                    this.savedTrainRepository.Load(Ctx.Deps.TrainRepository, gameController.TrainSpawnController);
                    this.savedTrainController.Load(gameController.TrainController);

                    // Runs after the train repository and the train controller have been restored
                    // above, so contracts can be linked to trains that already exist; distances
                    // and rewards are then recomputed from the restored board.
                    this.savedContractController.LoadTrains(gameController.ContractController as Game.Contract.ContractController);
                    gameController.ContractController.RecalculateDistancesAndRewards();
                    this.savedLevel.Load(gameController.LevelController.CurrentLevel);
                    this.savedTimetable.Load((Timetable)gameController.Timetable);
                    this.savedManualRoutingController.Load(gameController.ManualRoutingController);
                    this.savedBuyController.Load(gameController.BuyController);
                    this.savedBoardCamera.Load(gameController.Deps.CameraController.BoardCamera);
                    this.savedAnalyticsController.Load(gameController.AnalyticsController);
                    this.savedResearchController.Load(Ctx.Deps.ResearchController);
                    this.savedDecorationController.Load(gameController.DecorationController);
                    this.savedNotificationController.Load(Ctx.Deps.NotificationController);
                    this.savedNarrationController?.Load(Ctx.Deps.NarrationController);
                    this.savedOverviewPanel?.Load(gameController.DetailPanel.OverviewPanel);
                    this.savedTaskController?.Load(gameController.tasksController);
                    this.savedStoryController?.Load(Ctx.Deps.StoryController as StoryController);
                    this.savedInventoryController?.Load(Ctx.Deps.InventoryController as InventoryController);
                    this.savedInterfaceController?.Load(Ctx.Deps.InterfaceController as InterfaceController);
                    this.savedInterlocking?.Load(Ctx.Deps.GameControllers.Interlocking as Interlocking);
                    this.savedWavesScore?.Load(Ctx.Deps.WavesScore as WavesScore);
                    this.savedIllustrationController?.Load(Ctx.Deps.IllustrationController as IllustrationController);
                }
                finally
                {
                    // Runs even if a restore step throws or the coroutine is stopped, so the
                    // bottom UI, the overlay fade and the LevelStarted event always happen.
                    gameController.LevelStarted();
                }
            }

            /// <summary>
            /// Reads the level definition straight from the snapshot without loading anything into
            /// the scene.
            /// </summary>
            public LevelDefinition ExtractLevelDefinition() {
                return this.savedLevelController.ExtractLevelDefinition();
            }

            /// <summary>
            /// Returns the in-game clock recorded in the snapshot without restoring it.
            /// </summary>
            public TimeSpan ExtractInGameTime()
            {
                return this.savedTimeController.InGameTime;
            }
        }


        /// <summary>
        /// Awake starts in Routing. BuildModeOn and BuyModeOn switch away from it, and their Off
        /// counterparts switch back. AutoSave only saves in Routing, and SaveGame leaves Building
        /// before it takes a snapshot.
        /// </summary>
        public enum GameMode {
            Routing,
            Building,
            Buying,
        }

        public GameMode CurrentGameMode {
            get;
            set;
        }

        public IncreasingScore IncreasingScore => this.increasingScore;

        public ModalDialogUiController ModalDialog => this.ModalDialogInternal;

        public ILevelController LevelController => LevelControllerInternal;

        public ITimeController TimeController => TimeControllerInternal;

        public TrainController TrainController => this.trainController;

        public ITrainSpawnController TrainSpawnController => this.TrainSpawnControllerInternal;

        public IRoutingController RoutingController => RoutingControllerInternal;

        public IRoutingInputController RoutingInputController { get; private set; }

        public BuildInputController BuildInputController { get; private set; }

        public BuyController BuyController => this.buyController;

        public IInterlocking Interlocking => InterlockingInternal;

        public Schedule.ITimetable Timetable { get; private set; }

        public GameGrid GameGrid => this.GameGridInternal;

        public IContractController ContractController => this.ContractControllerInternal;

        public DetailPanel DetailPanel => this.DetailPanelInternal;

        public NewContractsPanel NewContractsPanel => this.NewContractsPanelInternal;

        public AnalyticsController AnalyticsController => analyticsController;

        public IInputController InputController { get; private set; }

        public ManualRoutingController ManualRoutingController => manualRoutingController;

        public ScrollText ScrollTextPrefab => ScrollTextPrefabInternal;

        public IStorageController StorageController => storageController;

        public ISteamUGCStorageController SteamUGCStorageController => steamUGCStorageController;

        public IPauseController PauseController {
            get;
            private set;
        }

        public IWavesScore WavesScore
        {
            get;
            private set;
        }

        public CryptoCurrencyWallet Wallet => this.WalletInternal;

        public LocalizationController LocalizationController => LocalizationControllerInternal;

        public HintsController HintsController => hintsController;

        public Canvas UiCanvas => this.uiCanvasInternal;

        public ITasksController TasksController => this.tasksController;

        /// <summary>
        /// Returns whatever Ctx.Deps currently exposes as the game controllers, not a field of this
        /// instance.
        /// </summary>
        public static IGameControllers Current => Ctx.Deps.GameControllers;

        /// <summary>
        /// Order matters here. The context is published first, then the sub-controllers are looked
        /// up, some with includeInactive set to true so disabled objects are found too, and only
        /// then is the routing input made active. All three timers are absolute: Awake at Time.time
        /// 10 schedules the first autosave and the first playtime write at 310 and the banner at
        /// 1810.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            this.ApplicationVersion = Application.version;
            Ctx.ContextChanged(Deps);

            this.Timetable = FindObjectOfType<Timetable>();
            this.storageController = FindObjectOfType<StorageController>();
            this.buyController = FindObjectOfType<BuyController>();
            this.increasingScore = FindObjectOfType<IncreasingScore>();
            this.hintsController = FindObjectOfType<HintsController>();
            this.steamUGCStorageController = FindObjectOfType<SteamUGCStorageController>();
            this.analyticsController = FindObjectOfType<AnalyticsController>();
            this.manualRoutingController = FindObjectOfType<ManualRoutingController>();
            this.tasksController = FindObjectOfType<TasksController>();
            this.trainController = FindObjectOfType<TrainController>();
            this.InputController = FindObjectOfType<InputController>();
            this.NewContractsPanelInternal = FindObjectOfType<NewContractsPanel>(true);

            this.RoutingInputController = FindObjectOfType<RoutingInputController>();
            this.BuildInputController = FindObjectOfType<BuildInputController>();
            this.PauseController = FindObjectOfType<PauseController>(true);
            this.WavesScore = FindObjectOfType<WavesScore>(true);
            this.AutosaveEnabled = true;

            ClearHighlight();
            UpdateUiScale();
            // Registers the GameController found in the scene, which is looked up again rather
            // than taken from this.
            MainControllerHolder.Set(FindObjectOfType<GameController>());
            this.CurrentGameMode = GameMode.Routing;
            this.InputController.SetActiveController(this.RoutingInputController);
            // Appends to any text already present, so the preview label ends with the version.
            this.PreviewText.text += this.ApplicationVersion;

            this.nextAutoSave = UnityEngine.Time.time + AutoSaveInterval;
            this.nextPlayTimeSave = UnityEngine.Time.time + AutoSaveInterval;
            this.nextBannerShow = UnityEngine.Time.time + BannerShowInterval;
            this.LsAnyPlatform.GetLocalizedString();
        }

        /// <summary>
        /// False while a level is being cleared, loaded, started or restarted. FixedUpdate does
        /// nothing until it is true, and LoadGameAndWait polls it.
        /// </summary>
        public bool Loaded { get; set; } = false;

        public Bounds? Highlighted => this.Highlighter?.Highlighted;

        /// <summary>
        /// Absolute Time.time deadlines in seconds; a timer fires once Time.time passes its value.
        /// </summary>
        private double nextAutoSave;
        private double nextPlayTimeSave;
        private double nextBannerShow;

        /// <summary>
        /// A level ends only when all of these hold: a level is loaded, it is not a tutorial, its
        /// script is running, it is not endless, and the timetable has no trains left to dispatch.
        /// The script is stopped before the result dialog opens, so the dialog appears on a halted
        /// level.
        /// </summary>
        protected override void FixedUpdate() {
            base.FixedUpdate();

            if (!this.Loaded) {
                return;
            }

            if (this.LevelController.CurrentLevel != null && this.LevelController.CurrentLevel.LevelDefinition.Storage != Level.Storage.Tutorial
                && this.LevelController.CurrentLevel.LevelScript.Running
                && !this.LevelController.CurrentLevel.LevelDefinition.Endless
                && this.Timetable.TrainsToDispatchCount() == 0
                ) {
                this.LevelController.CurrentLevel.LevelScript.StopLevel();
                // Score levels get the victory screen; every other scoring model gets the generic
                // dialog that leads to the main menu.
                if (this.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score){
                    ShowScoreDialog();
                }
                else{
                  ShowNextLevelDialog();
                }

            }

            // AutoSave moves the deadline only when it actually saves, so while it is blocked
            // (time paused, autosave off, or not in Routing mode) it is retried on every fixed
            // step until it succeeds.
            if (UnityEngine.Time.time > nextAutoSave) {
                AutoSave();
            }

            if (UnityEngine.Time.time > nextPlayTimeSave) {
                this.StorePlaytime();
            }
        }

        /// <summary>
        /// Sets music intensity only for a running, non-tutorial level. Scoring models other than
        /// Score and Economy leave the intensity unchanged.
        /// </summary>
        protected override void SparseFixedUpdate()
        {
            base.SparseFixedUpdate();

            if (this.LevelController.CurrentLevel == null)
            {
                return;
            }

            if (this.LevelController.CurrentLevel.LevelDefinition.Storage == Storage.Tutorial)
            {
                return;
            }

            if (!this.LevelController.CurrentLevel.LevelScript.Running)
            {
                return;
            }

            switch (this.LevelController.CurrentLevel.LevelDefinition.ScoringModel) {
                case ScoringModel.Score: {
                    // Intensity rises as the queue empties. With 20 level trains and 5 still to
                    // dispatch it is 5.1 - (5/20)*5 = 3.85. With all 20 left it is 0.1, and with
                    // none left it is 5.1.
                    Ctx.Deps.MusicController.SetIntensity(5.1f - (((float)Deps.Timetable.TrainsToDispatchCount() / (float)this.LevelController.CurrentLevel.LevelDefinition.Trains) * 5f));
                    break;
                }

                case ScoringModel.Economy: {
                    // Counts trains that are on the board and have a speed above zero; parked or
                    // off-board trains add nothing.
                    int trainsMoving = 0;
                    foreach (var train in Deps.TrainRepository.Trains)
                    {
                        if (train.OnBoard && train.CurrentSpeed > 0)
                        {
                            trainsMoving++;
                        }
                    }

                    // Each known time multiplier has its own base and per-train step. At 1x with 4
                    // moving trains the intensity is 3.5 + 4*0.25 = 4.5. At 25x with 100 moving
                    // trains it is min(4, 0.2 + 5) = 4. Any other multiplier gives 0.1.
                    var intensity = Ctx.Deps.GameControllers.TimeController.TimeMultiplier switch
                    {
                        1 => 3.5f + (trainsMoving * 0.25f),
                        5 => 2.5f + (trainsMoving * 0.15f),
                        15 => 1.5f + (trainsMoving * 0.1f),
                        25 => Math.Min(4f, 0.2f + (trainsMoving * 0.05f)),
                        _ => 0.1f
                    };
                    Ctx.Deps.MusicController.SetIntensity(intensity);

                    break;
                }
            }
        }

        /// <summary>
        /// Adds the fixed interval rather than measured time: a stored 900 becomes 1200. A missing
        /// key counts as 0. The next write is scheduled an interval ahead, so one write happens per
        /// interval no matter how often FixedUpdate runs.
        /// </summary>
        private void StorePlaytime() {
            var playTime = 0;
            if (PlayerPrefs.HasKey(TotalTimePref)) {
                playTime = PlayerPrefs.GetInt(TotalTimePref);
            }

            playTime += AutoSaveInterval;
            PlayerPrefs.SetInt(TotalTimePref,playTime);
            this.nextPlayTimeSave = UnityEngine.Time.time + AutoSaveInterval;
        }

        /// <summary>
        /// Every guard returns without moving nextAutoSave. The deadline is pushed forward just
        /// before ForceAutoSave, so a save that is slow to finish still starts only once per
        /// interval.
        /// </summary>
        public void AutoSave() {
            if (!this.TimeController.IsTimeRunning() || !this.AutosaveEnabled) {
                return;
            }

            if (!this.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible) {
                return;
            }

            // this probably works, but is buggy - saving
            // and loading is not the same thing
            if (this.CurrentGameMode != GameMode.Routing) {
                return;
            }

            this.nextAutoSave = UnityEngine.Time.time + AutoSaveInterval;
            ForceAutoSave();
        }
        /// <summary>
        /// Saves as an autosave while skipping AutoSave's checks for running time, the enabled
        /// flag, save permission and mode. It returns without saving when no level is loaded, and a
        /// null or empty saveName falls back to the level's Name.
        /// </summary>
        public void ForceAutoSave(string saveName = null)
        {
            if (this.LevelController.CurrentLevel == null)
            {
                return;
            }
            var levelDefinition = this.LevelController.CurrentLevel.LevelDefinition;

            this.SaveGame(string.IsNullOrEmpty(saveName) ? levelDefinition.Name : saveName, true);
          
        }

        /// <summary>
        /// CreateCustom can return null, so Show is called only on a created banner. The next
        /// showing is rescheduled either way.
        /// </summary>
        private void ShowGameBanner()
        {
            var modal = ModalDialogUiController.CreateCustom<SlideBanner>();
            modal?.Show();

            this.nextBannerShow = UnityEngine.Time.time + BannerShowInterval;
        }

        /// <summary>
        /// Destroys the dialog's GameObject and drops the reference, so calling this again is a
        /// no-op.
        /// </summary>
        public void HideBoardDialog() {
            if (this.boardDialog == null) {
                return;
            }

            Destroy(this.boardDialog.gameObject);
            this.boardDialog = null;
        }

        public void HideUIBottom()
        {
            this.UiHider.HideBottom();
        }

        public void ShowUIBottom()
        {
            this.UiHider.ShowBottom();
        }

        /// <summary>
        /// TimeController.Stopped serves as a once-only guard: the first crash stops time and opens
        /// the game-over screen, and later reports return at once. Loading is offered only when the
        /// level permits saves and saves exist for this level and its start-settings discriminator.
        /// </summary>
        public void TrainCrashGameOver(string train1, string train2)
        {
            if (this.TimeController.Stopped)
            {
                return; // The game is already over
            }
            this.TimeController.Stopped = true;

            LevelDefinition def = this.LevelController.CurrentLevel.LevelDefinition;
            string levelDiscriminator = StorageController.LevelDiscriminator(this.LevelController.StartSettings);
            bool loadAvailable = def.SaveLoadPossible && this.StorageController.HasSaves(def, levelDiscriminator);
            // RushHour levels show the crash sequence on the waves screen; every other scoring
            // model uses the game-over modal. Either may be null and is then skipped.
            if (this.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                WavesScreen screen = ModalDialogUiController.CreateCustom<WavesScreen>();
                screen?.ShowTrainCrashSequence(loadAvailable, train1, train2);
            }
            else
            {
                GameOverModal modal = ModalDialogUiController.CreateCustom<GameOverModal>();
                modal?.ShowTrainCrashGameOver(loadAvailable, train1, train2);
            }
            // The crash event fires after the screen is requested, so listeners see time already
            // stopped.
            Deps.EventManager.TriggerTrainCrashed(train1, train2);
        }

        /// <summary>
        /// Picks the newest save for this level and its start-settings discriminator and hands it
        /// to the scene controller, which performs the load.
        /// </summary>
        public void LoadLastSave()
        {
            string levelDiscriminator = StorageController.LevelDiscriminator(this.LevelController.StartSettings);
            SceneController.Get().LoadSavedGame(this.StorageController.LastSave(this.LevelController.CurrentLevel.LevelDefinition, levelDiscriminator));
        }

        /// <summary>
        /// Opens the pause menu and then its load view.
        /// </summary>
        public void ShowSaves() {
            this.PauseController.ShowPauseMenu();
            this.PauseController.Load();
        }

        private void ShowScoreDialog()
        {
         increasingScore.ShowVictoryScreen();
        }

        /// <summary>
        /// Topmost modal whose default button leads to MainMenu, so finishing a non-Score level
        /// returns to the menu.
        /// </summary>
        private void ShowNextLevelDialog()
        {
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(this.LsGreat)
                .WithText(this.LsGoodJob)
                .DefaultButton(this.MainMenu)
                .Show();
        }

        /// <summary>
        /// Runs through a coroutine so a save in progress, such as an autosave, can finish before
        /// the scene changes.
        /// </summary>
        public void MainMenu()
        {
            StartCoroutine(this.WaitForSaveAndMainMenu());
        }

        /// <summary>
        /// Checks Saving once per frame, at end of frame, and switches scenes only after it clears.
        /// </summary>
        private IEnumerator WaitForSaveAndMainMenu()
        {
            while (this.Saving)
            {
                yield return new WaitForEndOfFrame();
            }

            SceneController.Get().SwitchToMenuScene();
        }

        private void ClearSelection() {
            this.RoutingController.ClearSelection();
        }

        public IGameBoard GetGameBoard()
        {
            return this.GameBoard;
        }

        public ITimetable GetTimetable()
        {
            return this.Timetable;
        }

        public ITimeController GetTimeController()
        {
            return this.TimeController;
        }

        public BoardCamera GetBoardCamera()
        {
            return BoardCamera;
        }

        /// <summary>
        /// Uses the default 30 by 30 expansion.
        /// </summary>
        public void Highlight(Bounds bounds) {
            Highlight(bounds, new Vector2(30, 30));
        }

        /// <summary>
        /// Nodes without a board node are ignored, and no highlight is shown for them.
        /// </summary>
        public void Highlight(Node node) {
            if (node.GetBoardNode() == null) {
                return;
            }
            Highlight(node.GetBoardNode().GetBounds(), new Vector2(30, 30));
        }

        /// <summary>
        /// Clears any existing highlight first, so at most one highlighter is ever held.
        /// </summary>
        public void Highlight(Bounds bounds, Vector2 expands)
        {
            this.ClearHighlight();
            Highlighter = Deps.HighlightController.Highlight(bounds, expands);
        }

        /// <summary>
        /// Nothing to clear when no highlighter is held; otherwise it is cleared and the reference
        /// dropped.
        /// </summary>
        public void ClearHighlight() {
            if(!this.Highlighter) {
                return;
            }

            this.Highlighter.Clear();
            this.Highlighter = null;
        }

        public ModalDialogUiController GetModalDialog() {
            return this.ModalDialog;
        }

        private void HideDetailPanels() {
            this.DetailPanel.Hide();
        }

        /// <summary>
        /// Returns null when no level is loaded. Build mode is left first, which also sets the mode
        /// back to Routing, so the snapshot never holds build state. The snapshot parts are built
        /// here, before the background coroutine starts writing. The method returns the name it was
        /// given, not the generated file name.
        /// </summary>
        public string SaveGame(string saveName = "", bool autoSave = false) {
            if (this.LevelController.CurrentLevel == null)
            {
                return null;
            }
            if (this.CurrentGameMode == GameMode.Building)
            {
                Deps.GameButtons.DeactivateAll();
                this.BuildModeOff();
            }

            var savedGame = new SavedGame(this);
            StartCoroutine(this.SaveGameInBackground(this.GetSaveName(saveName, autoSave), savedGame, true, false, autoSave));
            return saveName;
        }

        /// <summary>
        /// Saves under the level's Name (the empty name is replaced in GetSaveName) and then calls
        /// doAfterSave.
        /// </summary>
        public void SaveGameAndWait(Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            StartCoroutine(this.SaveGameAndWaitAsync("", null, doAfterSave, fullscreenIndicator, autoSave));
        }

        public void SaveGameAndWait(string saveName, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            StartCoroutine(this.SaveGameAndWaitAsync(saveName, null, doAfterSave, fullscreenIndicator, autoSave));
        }

        /// <summary>
        /// doBeforeSave receives the generated file name before the snapshot is taken.
        /// </summary>
        public void SaveGameAndWait(string saveName, Action<string> doBeforeSave, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            this.StartCoroutine(this.SaveGameAndWaitAsync(saveName, doBeforeSave, doAfterSave, fullscreenIndicator, autoSave));
        }

        /**
         * This method saves the game and executes the provided callback every time. The callback can be either
         * a terminal action or a method that continues the game.
         */
        public IEnumerator SaveGameAndWaitAsync(string saveName, Action<string> doBeforeSave, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            // With no level, or a level that forbids saving, nothing is written and doAfterSave
            // gets the unchanged name straight away. Otherwise the background save runs nested
            // inside this coroutine. The background step is always told this is not an autosave,
            // so it shows the saved indicator and skips pruning; autoSave only decides which
            // file-name builder is used. doAfterSave is called without a null check.
            if (this.LevelController.CurrentLevel != null && this.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
            {
                if (this.CurrentGameMode == GameMode.Building)
                {
                    Deps.GameButtons.DeactivateAll();
                    this.BuildModeOff();
                }
                // From here on saveName holds the generated file name, which both callbacks
                // receive.
                saveName = GetSaveName(saveName, autoSave);

                doBeforeSave?.Invoke(saveName);
                var savedGame = new SavedGame(this);
                yield return this.SaveGameInBackground(saveName, savedGame, true, fullscreenIndicator, false);

                // Also waits out a save started elsewhere that is still running.
                while (this.Saving)
                {
                    yield return null;
                }
            }

            doAfterSave(saveName);
        }

        /// <summary>
        /// An empty name becomes the level's Name. The storage controller then builds the file name
        /// from the level Uuid, the start-settings discriminator, that name and the current in-game
        /// time, using a separate builder for autosaves.
        /// </summary>
        private string GetSaveName(string saveName, bool autoSave) {
            var levelDefinition = this.LevelController.CurrentLevel.LevelDefinition;
            if (string.IsNullOrEmpty(saveName)) {
                saveName = levelDefinition.Name;
            }
            var levelDiscriminator = StorageController.LevelDiscriminator(this.LevelController.StartSettings);
            if (!autoSave) {
                return StorageController.GetSaveFileName(levelDefinition.Uuid, levelDiscriminator, saveName, this.TimeController.CurrentTime);
            } else  {
                return StorageController.GetAutoSaveFileName(levelDefinition.Uuid, levelDiscriminator, saveName, this.TimeController.CurrentTime);
            }
        }

        /// <summary>
        /// True for the whole run of SaveGameInBackground. MainMenu, Quit and SaveGameAndWaitAsync
        /// wait on it.
        /// </summary>
        public bool Saving;

        /// <summary>
        /// Sets Saving, shows the indicator, and waits for the storage task to complete through
        /// AsIEnumerator. For autosaves it then prunes old autosaves, keyed by the level's Name. It
        /// captures a screenshot next to the save, hides the indicator, shows the saved indicator
        /// only for manual saves, and clears Saving last.
        /// </summary>
        private IEnumerator SaveGameInBackground(string saveName, SavedGame savedGame, bool captureScreenshot, bool fullscreenIndicator, bool autoSave) {
            this.Saving = true;
            this.SavingIndicator.Show(fullscreenIndicator);
            yield return this.StorageController.Save(saveName, savedGame).AsIEnumerator();
            if (autoSave) {
                var levelDefinition = this.LevelController.CurrentLevel.LevelDefinition;
                yield return this.StorageController.PruneAutosaves(levelDefinition.Name);
            }
            if (captureScreenshot) {
                Deps.ScreenshotController.CaptureScreenshot(StorageController.GetScreenshotPath(saveName), 0.5f);
            }
            this.SavingIndicator.Hide();
            if (!autoSave) {
                this.SavedIndicator.Show();
            }
            this.Saving = false;
        }


        /// <summary>
        /// Starts the load and returns at once; Loaded turns true when it finishes.
        /// </summary>
        public void LoadGame(StorageController.SaveFile saveFile, IMapSettings mapStartSettings)
        {
            StartCoroutine(LoadSavedGameAsync(saveFile, mapStartSettings));
        }

        /// <summary>
        /// Runs the load, then polls Loaded before handing the save file to doAfterLoad, which must
        /// not be null.
        /// </summary>
        public IEnumerator LoadGameAndWait(StorageController.SaveFile saveFile, Action<StorageController.SaveFile> doAfterLoad)
        {
            yield return LoadSavedGameAsync(saveFile, null);
            while (!this.Loaded) {
                yield return null;
            }

            doAfterLoad(saveFile);
        }

        /// <summary>
        /// Loaded goes false before anything is torn down, so FixedUpdate stops reacting during the
        /// load. The snapshot is deserialized before ClearBoard, and the clock is zeroed before the
        /// restore. Start settings are applied only when given, after the restore.
        /// </summary>
        private IEnumerator LoadSavedGameAsync(StorageController.SaveFile saveFile, IMapSettings mapStartSettings = null) {
            yield return null;  // wait for all objects to update

            this.Loaded = false;
            SavedGame savedGame = this.StorageController.Load(saveFile);
            ClearBoard();
            this.TimeController.TimeZero();
            yield return savedGame.Load(this);
            if (mapStartSettings != null)
            {
                LevelController.StartSettings = mapStartSettings;
            }
            this.Loaded = true;
            yield return null;  // wait for all objects to update
        }

        /// <summary>
        /// Stops the level script and all narration sounds right away; the board is cleared and
        /// rebuilt in the coroutine.
        /// </summary>
        public void RestartLevel() {
            this.LevelController.CurrentLevel?.LevelScript.StopLevel();
            Ctx.Deps.NarrationController.StopAllSounds();

            StartCoroutine(this.RestartLevelAsync());
        }

        /// <summary>
        /// LevelStarted runs only after Loaded is true again.
        /// </summary>
        private IEnumerator RestartLevelAsync()
        {
            this.Loaded = false;
            ClearBoard();
            yield return this.LevelController.RestartLevel();
            this.Loaded = true;

            LevelStarted();
        }

        /// <summary>
        /// Waits for any save in progress before quitting, checking once per frame.
        /// </summary>
        public void Quit() {
            StartCoroutine(this.WaitForSaveAndQuit());
        }

        private IEnumerator WaitForSaveAndQuit()
        {
            while (this.Saving)
            {
                yield return null;
            }

            Application.Quit();
        }

        /// <summary>
        /// Resolves the definition and loads the level synchronously; only the board setup runs as
        /// a coroutine. Missing start settings become DefaultSettings.
        /// </summary>
        public void StartNewGame(Storage levelStorage, string uuid, MapStartSettings startSettings = null) {
            Debug.Log($"Starting new game: {levelStorage} / {uuid}");
            LevelDefinition levelDefinition = this.StorageController.GetLevelDefinition(levelStorage, uuid);
            Level.Level level = this.StorageController.LoadLevel(levelDefinition);

            if (startSettings == null) {
                startSettings = new DefaultSettings();
            }
            StartCoroutine(this.StartNewGameAsync(level, startSettings));
        }

        /// <summary>
        /// Loaded is cleared before the first yield. A null settings value is replaced with
        /// DefaultSettings, so the level controller always receives settings.
        /// </summary>
        public IEnumerator StartNewGameAsync(Level.Level level, IMapSettings settings = null) {
            this.Loaded = false;
            yield return null;  // wait for all objects to update

            ClearBoard();
            yield return this.LevelController.StartLevelFromBeginning(level, settings ?? new DefaultSettings());
            this.Loaded = true;
            LevelStarted();
        }

        /// <summary>
        /// Clears the board and unloads unused assets without calling LevelStarted; Loaded stays
        /// false afterwards.
        /// </summary>
        public IEnumerator ExitToMenu() {
            this.Loaded = false;
            ClearBoard();
            yield return null;  // wait for all objects to update
            yield return Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Resets every subsystem, UI overlay and panel, then destroys every object pool and kills
        /// every DOTween tween so no leftover object or animation reaches the next level. The
        /// board-cleared event fires last, when everything is already empty. Repositories reached
        /// with `?.` may be absent and are then skipped.
        /// </summary>
        private void ClearBoard() {
            this.Deps.OverlayController.Clear();
            this.Deps.EventManager.ClearTransient();
            this.Deps.GameButtons.DeactivateAll();
            this.PauseController.ClosePauseMenu();
            this.TimeController.Clear();
            this.GameBoard.ClearBoard();
            this.RoutingController.Clear();
            this.TrainController.Clear();
            this.Deps.TrainRepository.Clear();
            this.Interlocking.Clear();
            this.Timetable.Clear();
            this.Interlocking.Clear();
            this.Deps.NodeRepository?.Clear();
            this.ContractController.Clear();
            this.Deps.StationRepository?.Clear();
            this.Deps.MusicController.Clear();
            this.ManualRoutingController.Clear();
            this.DecorationController.Clear();
            this.Wallet.Disable();
            this.increasingScore.Disable();
            this.Deps.NotificationController.Clear();
            this.Deps.NarrationController.Clear();
            this.GameGrid.Clear();
            this.BuyController.Clear();
            this.Deps.ResearchController.Reset();
            this.Deps.CameraController.ResetRaycast();
            this.tasksController.Clear();
            this.Deps.StoryController.Clear();
            this.Deps.InventoryController.Clear();
            this.Deps.WavesScore.Clear();
            this.HideUiHighlight();
            this.HideDetailPanels();
            this.HideBoardDialog();

            // Clean up any leftover entities in object pools. Management of entity destruction in this pool is not
            // robust, and it's preferable to just start each level with a clean slate.
            foreach (ObjectPool objectPool in FindObjectsOfType<ObjectPool>())
            {
                Destroy(objectPool.gameObject);
            }

            string message = "Killing tweens: ";
            // KillAll returns how many tweens it stopped, and that count is logged.
            int count = DOTween.KillAll();
            Debug.Log(message + count);
            DOTween.ClearCachedTweens();

            Deps.EventManager.TriggerBoardClearedAction();
        }


        /// <summary>
        /// Clears the routing selection before changing mode, so nothing stays selected across
        /// modes.
        /// </summary>
        public void BuyModeOn() {
            this.ClearSelection();
            this.CurrentGameMode = GameMode.Buying;
            this.BuyController.SwitchToBuyMode();
        }

        public void BuyModeOff() {
            this.ClearSelection();
            this.CurrentGameMode = GameMode.Routing;
            this.BuyController.SwitchFromBuyMode();
        }


        /// <summary>
        /// Sets the mode before switching input and visuals; calling SwitchToBuildMode directly
        /// leaves CurrentGameMode unchanged.
        /// </summary>
        public void BuildModeOn()
        {
            this.ClearSelection();
            this.CurrentGameMode = GameMode.Building;
            
            SwitchToBuildMode();
        }

        public void BuildModeOff()
        {
            this.ClearSelection();
            this.CurrentGameMode = GameMode.Routing;
            this.SwitchFromBuildMode();
        }

        private void OnEnable() {
        }

        private void OnDisable() {
        }


        /// <summary>
        /// Writes a manual save named "redeploy" through SaveGame, so the file name is generated
        /// from that name.
        /// </summary>
        private void OnBeforeAssemblyReload()
        {
            Debug.Log("Before Assembly Reload");

            SaveGame("redeploy", false);

            
        }

        /// <summary>
        /// Looks up the "redeploy" save file and loads it without new start settings.
        /// </summary>
        private void OnAfterAssemblyReload()
        {
            StartCoroutine(LoadSavedGameAsync(Deps.StorageController.GetSaveFile("redeploy")));

            Debug.Log("After Assembly Reload");

        }

        /// <summary>
        /// Shows the bottom UI, fades the overlay out over one second unless it is already faded,
        /// then raises LevelStarted with the current level.
        /// </summary>
        private void LevelStarted() {
            this.ShowUIBottom();
            if (!Deps.OverlayController.IsFaded()) {
                Deps.OverlayController.FadeOut(1f);
            }
            Deps.EventManager.TriggerEvent(Deps.EventManager.LevelStarted, this.LevelController.CurrentLevel);
        }

        public Colors GetColors() {
            return this.Colors;
        }

        public HoverPanel GetHoverPanel() {
            return HoverPanel;
        }


        public TimeSpan GetCurrentTime() {
            return this.TimeController.CurrentTime;
        }

        /// <summary>
        /// Finishes the pending build first, then gives every node with a board node its routing
        /// visuals back and hands input back to routing. It ends by building a fresh interlocking
        /// from the edited layout.
        /// </summary>
        private void SwitchFromBuildMode() {
            GameGrid.FinishBuild();
            this.BoardCamera.PannedDisabled = false;
            Deps.NodeRepository.GetNodes().ForEach(node => {
                if (node.GetBoardNode() != null) {
                    node.GetBoardNode().BuildModeOff();
                }
            });
            this.GameGrid.Hide();
            this.InputController.SetActiveController(this.RoutingInputController);
            this.BuildInputController.Enabled = false;
            Deps.CameraController.ResetRaycast();
            this.DetailPanel.DefaultDisplayOfUselessDetails();
            Ctx.Deps.PlaceableController.BuildModeOff();
            new InterlockingBuilder().Build();

        }

        /// <summary>
        /// Does not set CurrentGameMode; BuildModeOn does that before calling this. Nodes without a
        /// board node are skipped, input and camera raycasts are pointed at the grid, and the
        /// build-mode event fires last.
        /// </summary>
        public void SwitchToBuildMode()
        {
            Deps.NodeRepository.GetNodes().ForEach(node => {
                if (node.GetBoardNode() != null) {
                    node.GetBoardNode().BuildModeOn();
                }
            });
            this.HideDetailPanels();
            this.InputController.SetActiveController(this.BuildInputController);
            this.BuildInputController.Enabled = true;
            Deps.CameraController.SetRaycastForGrid();
            this.DetailPanel.HideUselessDetails();
            this.GameGrid.Show();
            Deps.PlaceableController.BuildModeOn();
            Deps.EventManager.TriggerEvent(Deps.EventManager.SwitchedToBuildMode);
        }

        /// <summary>
        /// Applies the scale factor that UiScalingUtils computes to the main UI canvas.
        /// </summary>
        public void UpdateUiScale()
        {
            this.UICanvasScaler.scaleFactor = UiScalingUtils.GetUiScale();
        }

        /// <summary>
        /// Searches the canvas scaler's object and its children and returns the first match, or the
        /// default when none is found.
        /// </summary>
        public T GetUiComponent<T>()
        {
            return this.UICanvasScaler.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Moves the highlight image to the element's position, raised by yOffset and with z set to
        /// 0, then raises the UiHighlighted event with the element.
        /// </summary>
        public void HighlightUi(Transform uiElement, float yOffset = 10)
        {
            this.UiHighlight.enabled = true;
            Vector3 position = uiElement.position;
            this.UiHighlight.transform.position = new Vector3(position.x, position.y + yOffset, 0);
            Deps.EventManager.TriggerEvent(Deps.EventManager.UiHighlighted, uiElement);
        }

        public void HideUiHighlight() {
            this.UiHighlight.enabled = false;
        }

        /// <summary>
        /// When the current start settings point to a previous save, that save is loaded and then
        /// deleted once loading finishes; otherwise the game returns to the menu scene.
        /// </summary>
        public static void ReturnBackToSave(GameController instance)
        {
            if (instance.LevelController.StartSettings.PreviousSave != null)
            {
                StorageController.SaveFile saveFile = Ctx.Deps.StorageController.GetSaveFile(instance.LevelController.StartSettings.PreviousSave);
                instance.StartCoroutine(instance.LoadGameAndWait(saveFile, (StorageController.SaveFile file) =>
                {
                    instance.storageController.DeleteSave(file);
                }));
            }
            else
            {
                SceneController.Get().SwitchToMenuScene();
            }

        }

        public bool IsLoaded() { return this.Loaded; }

        /// <summary>
        /// Title and body text for the dialog shown when a non-Score level ends.
        /// </summary>
        public CachedLocalizedString LsGreat;
        public CachedLocalizedString LsGoodJob;
    }
}
