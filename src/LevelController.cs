/*
 * Loads a level into the running game and sets up everything that depends on it: grid, board,
 * clock, schedules or contracts, research, inventory, wallet and score. All five public start
 * methods set LoadedFromSave and return the private StartLevel coroutine, which does nothing until
 * the caller iterates it. StartLevel takes a level-script object from SelectLevel, replaces
 * CurrentLevel, builds the grid and board, then branches on scoring model and game mode to prepare
 * contracts or a timetable before ApplyLevelDefinition sets up money or score. The nested
 * SavedLevelController encodes the current level, wallet, score and start settings, and later
 * replays them through StartLevelFromLoadedData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Level.Waves;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Railroad;
using Game.Score;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using Utils;
using Game.Time;
using Game.Controller;

namespace Game
{
    public class LevelController : AbstractController, ILevelController
    {
        /// <summary>
        /// StartLevel uses GameBoardBuilder and GameGrid without null checks, so both must be set
        /// before a level starts; TimeController is checked for null there.
        /// </summary>
        public GameBoardBuilder GameBoardBuilder;
        public GameController GameController;
        public TimeController TimeController;
        public ContractController ContractController;
        public GameGrid GameGrid;
        public StationRepository StationRepository;
        public IncreasingScore IncreasingScore;
        /// <summary>
        /// Filled by FindObjectOfType in Awake and exposed read-only through Wallet; stays null if
        /// the scene has no wallet, which makes ApplyLevelDefinition return early.
        /// </summary>
        private CryptoCurrencyWallet wallet;

        public CryptoCurrencyWallet Wallet => wallet;

        /// <summary>
        /// PrepareTimetable fills this with the level's trains, and ApplyLevelDefinition reads the
        /// scheduled trains back for Score levels.
        /// </summary>
        public Timetable Timetable;
        public BuyController BuyController;

        /// <summary>
        /// Null until StartLevel assigns a level, and null again after ClearCurrentLevel.
        /// </summary>
        [CanBeNull] public Game.Level.Level CurrentLevel { get; private set; }
        /// <summary>
        /// When true, StartLevel skips RunLevelScript at the end, so a restored level does not
        /// rerun its script.
        /// </summary>
        public bool LoadedFromSave { get; private set; } // true if the level is loaded from a save
        /// <summary>
        /// Stored by StartLevel and reused by RestartLevel, PrepareContracts, PrepareTimetable and
        /// by SavedLevelController when saving.
        /// </summary>
        public IMapSettings StartSettings { get; set; }

        /// <summary>
        /// Shown as a dismissible side notification when a loaded level's storage cannot be
        /// determined.
        /// </summary>
        public CachedLocalizedString LsStorageNotFound;

        /// <summary>
        /// These three lookups replace whatever was assigned to those fields before Awake; each
        /// stays null if no such object exists in the scene.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ContractController = FindObjectOfType<ContractController>();
            BuyController = FindObjectOfType<BuyController>();
            wallet = FindObjectOfType<CryptoCurrencyWallet>();
        }

        /// <summary>
        /// Lets the active level script run its BeforeLevelCleared hook when this controller is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            ClearCurrentLevel();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Forwards physics ticks to the script of the loaded level; StartLevel assigns
            // LevelScript before CurrentLevel can be seen here with a new level.
            CurrentLevel?.LevelScript.OnFixedUpdate();
        }

        /// <summary>
        /// Returns the StartLevel enumerator without running it; the caller must drive it, for
        /// example with StartCoroutine or a yield return.
        /// </summary>
        public IEnumerator StartLevelFromBeginning(Game.Level.Level level, IMapSettings mapStartSettings)
        {
            LoadedFromSave = false;
            return StartLevel(level, mapStartSettings);
        }

        public IEnumerator StartLevelFromLoadedData(string levelRawData, IMapSettings mapStartSettings)
        {
            // The save text is parsed first, then DetermineStorage sets the definition's Storage,
            // which the next check reads.
            var loadedLevel = Codec.ParseLevel(levelRawData);
            Deps.StorageController.DetermineStorage(loadedLevel.LevelDefinition);

            // A missing notification controller only suppresses the message; the level still
            // loads.
            if (loadedLevel.LevelDefinition.Storage == Storage.Unknown &&
                Deps.NotificationController != null)
            {
                Deps.NotificationController.CreateSideNotification()
                    .Text(LsStorageNotFound)
                    .CanBeDismissed();
            }

            LoadedFromSave = true;
            return StartLevel(loadedLevel, mapStartSettings);
        }

        /// <summary>
        /// Builds a blank grid of the given size, for example StartEmptyLevel(20, 30) gives 20 rows
        /// and 30 columns, and starts it with DefaultSettings.
        /// </summary>
        public IEnumerator StartEmptyLevel(int rows, int columns)
        {
            var level = Level.Level.EmptyLevel(rows, columns);
            LoadedFromSave = false;
            return StartLevel(level, new DefaultSettings());
        }

        /// <summary>
        /// Because this method contains yield statements, nothing runs until it is iterated.
        /// Without a current level or remembered start settings it ends without doing anything.
        /// </summary>
        public IEnumerator RestartLevel()
        {
            if (CurrentLevel == null)
            {
                yield break;
            }

            if (StartSettings == null)
            {
                yield break;
            }

            // A restart counts as a failure: LevelFailed is raised with the old level before it is
            // replaced.
            Deps.EventManager.TriggerEvent(Deps.EventManager.LevelFailed, CurrentLevel);

            // The new level object comes from the storage controller using the current definition,
            // not from the in-memory CurrentLevel.
            var level = Deps.StorageController.LoadLevel(CurrentLevel.LevelDefinition);
            LoadedFromSave = false;
            yield return StartLevel(level, StartSettings);
        }

        /// <summary>
        /// A null settings argument is replaced by DefaultSettings, so StartSettings is never null
        /// after an editor load.
        /// </summary>
        public IEnumerator LoadLevelToEdit(Game.Level.Level level, IMapSettings startSettings)
        {
            LoadedFromSave = false;
            return StartLevel(level, startSettings ?? new DefaultSettings());
        }

        /// <summary>
        /// Order matters: the grid must be loaded before the board is built on it, and the board
        /// must exist before train references are resolved and contracts, coach yards and inventory
        /// are set up.
        /// </summary>
        private IEnumerator StartLevel(Game.Level.Level level, IMapSettings startSettings)
        {
            // Raised before the previous level is cleared, so listeners still see the old
            // CurrentLevel.
            Deps.EventManager.TriggerBeforeLevelStarted(level);

            StartSettings = startSettings;

            // Only the LevelScript of the returned object is kept; the passed-in level stays the
            // one that is loaded.
            var levelLogic = SelectLevel(level.LevelDefinition);

            // The previous level's script gets BeforeLevelCleared before the new level takes its
            // place.
            if (CurrentLevel != null) ClearCurrentLevel();

            CurrentLevel = level;
            CurrentLevel.LevelScript = levelLogic.LevelScript;

            Deps.CameraController.UpdateBounds();

            // Each yield waits until that loading step finishes before the next step runs.
            yield return GameGrid.LoadLevel(level.RailNetwork);

            // build the board on top of the grid
            yield return GameBoardBuilder.BuildBoardFromGameGrid(level);

            // initialize the time settings
            if (TimeController is not null)
                TimeController.ResetTime(startSettings.InitialTime, startSettings.ContractRepeatTime);

            // Place the camera basically best it can be
            Deps.CameraController.ResetCamera();

            // CurrentLevel can become null during the yields above if ClearCurrentLevel runs, for
            // example from OnDestroy; the rest of the setup is then skipped.
            if (CurrentLevel != null)
            {
                // resolves references to nodes in the level definition after the game board is loaded
                CurrentLevel.ResolveTrainRefs();
                // Rush hour state is applied only after train references are resolved against the
                // built board.
                if (CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
                    CurrentLevel.RushHourConfiguration.ApplyState(level);

                // Example: a keep-type train with visits A, B, C ends with only C marked as
                // Terminus; a train that is not keep-type gets no terminus at all.
                var trains = level.Trains;
                foreach (var train in trains)
                {
                    foreach (var stationVisit in train.ScheduledVisits)
                    {
                        // Last stops indicate terminal stops only when the train teleports
                        stationVisit.Terminus = stationVisit == train.LastScheduled && train.IsKeepType;
                    }

                    // Only keep-type trains that are not freight stay stabled at their terminus.
                    train.StableAtTerminus = train.TrainType != TrainType.FREIGHT && train.IsKeepType;
                }

                // Guarded cases are matched top to bottom. Economy and RushHour prepare contracts
                // or nothing only in Play mode; in Editor mode they fall through to timetable
                // preparation. Any other mode for those two reaches the default and is not
                // prepared.
                switch (level.LevelDefinition.ScoringModel)
                {
                    case ScoringModel.Economy when Deps.CurrentMode == GameMode.Play:
                        PrepareContracts(trains);
                        break;
                    case ScoringModel.RushHour when Deps.CurrentMode == GameMode.Play:
                        // No preparation needed
                        break;
                    case ScoringModel.Score:
                    case ScoringModel.None:
                    case ScoringModel.Economy when Deps.CurrentMode == GameMode.Editor:
                    case ScoringModel.RushHour when Deps.CurrentMode == GameMode.Editor:
                        PrepareTimetable(trains);
                        break;
                    default:
                        // No preparation needed
                        break;
                }

                // Coach yards are initialized with the level's trains in every mode except Editor.
                if (Deps.CurrentMode != GameMode.Editor)
                {
                    foreach (var coachYard in Deps.NodeRepository.GetCoachYards())
                    {
                        coachYard.InitEnoughTrains(trains);
                    }
                }

                // Initialize level with values_ from the level definition, like available trains, track types, etc.
                CurrentLevel.ResearchState.ApplyState(Deps.ResearchController, level.LevelDefinition.GameVersion,
                    CurrentLevel.LevelDefinition.ScoringModel);
                // Raised after the research state is applied, so listeners read the new state.
                Deps.EventManager.TriggerStartingResearchStateChanged();

                // in case of game rush hour mode, use update_inventory event of rush hour config to apply inventory state
                if (Deps.CurrentMode == GameMode.Editor ||
                    CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.RushHour)
                    CurrentLevel.Inventory.ApplyState(Deps.InventoryController);

                // apply the level definition
                ApplyLevelDefinition(CurrentLevel);

                // Waits one frame after all state is applied before the level script may start.
                yield return null;

                // running the level script is the last thing that should be done here
                // as it tells the world this level should be ready to play
                if (!LoadedFromSave) CurrentLevel.RunLevelScript();
            }

            // Playtime tracking starts only when the main controller is the GameController, so
            // editor sessions are not tracked.
            if (MainControllerHolder.Current is GameController)
            {
                Deps.SteamController.StartPlaytimeTracking(level);
            }

            yield return null; // wait for the next frame to make sure all objects are loaded
        }


        /// <summary>
        /// When ForTrialTrain is set, only trains with that reporting number get a contract, and it
        /// is a TRIAL contract that is accepted explicitly; otherwise every train gets an already
        /// accepted contract.
        /// </summary>
        private void PrepareContracts(IEnumerable<Game.Train.Train> trains)
        {
            if (StartSettings.ForTrialTrain != null)
            {
                trains = trains.Where(train => StartSettings.ForTrialTrain == train.ReportingNumber);
            }

            foreach (var train in trains)
            {
                // Effective mapping: reuse and keep gives REUSE_KEEP, reuse without keep gives
                // REUSE_EXIT, keep without reuse gives ARRIVE_KEEP, and neither gives ARRIVE_EXIT.
                var reuseMode = train.IsReuseType
                    ? train.IsKeepType // both keep, underlying facility has to be keep type too
                        ? ReuseMode.REUSE_KEEP
                        : train.IsKeepType
                            ? ReuseMode.REUSE_EXIT
                            : ReuseMode.REUSE_EXIT
                    : train.IsKeepType
                        ? ReuseMode.ARRIVE_KEEP
                        : !train.IsKeepType
                            ? ReuseMode.ARRIVE_EXIT
                            : ReuseMode.ARRIVE_EXIT;
                // A freight train that would arrive and be kept is made to disappear instead.
                if (train.TrainType == TrainType.FREIGHT && reuseMode == ReuseMode.ARRIVE_KEEP)
                    reuseMode = ReuseMode.ARRIVE_DISAPPEAR;

                if (StartSettings.ForTrialTrain != null)
                {
                    // Contract terms are fixed here: mandatory count 3, max count 2000, payment 50
                    // per train, no penalties, one primary research point. The commuter flag
                    // follows the train type, and the period is the time controller's cycle.
                    var contract = ContractController.CreateContractFromSchedule(
                        ContractStatus.TRIAL,
                        train,
                        train.TrainType,
                        reuseMode,
                        ContractController.GenerateContractNumber().Value,
                        train.TrainType == TrainType.COMMUTER,
                        Deps.GameControllers.TimeController.CyclePeriod,
                        mandatoryCount: 3,
                        maxCount: 2000,
                        paymentPerTrain: 50,
                        delayPenalization: 0,
                        wrongPlatformPenalization: 0,
                        primaryResearchPoints: 1,
                        secondaryResearchPoints: 0,
                        expectedAvgSpeed: null);
                    // The trial train is registered in the train repository before its contract is
                    // accepted.
                    Deps.TrainRepository.AddTrain(train);
                    ContractController.AcceptContract(contract);
                    // The train's vehicles are copied onto the prototype of the first contract in
                    // the controller's list.
                    ContractController.Contracts.First().Prototype.Vehicles = train.Vehicles;
                }
                else
                {
                    ContractController.CreateAcceptedContractFromSchedule(
                        train,
                        train.TrainType,
                        reuseMode,
                        ContractController.GenerateContractNumber().Value,
                        train.TrainType == TrainType.COMMUTER,
                        Deps.GameControllers.TimeController.CyclePeriod,
                        mandatoryCount: 3,
                        maxCount: 2000,
                        paymentPerTrain: 50,
                        delayPenalization: 0,
                        wrongPlatformPenalization: 0);
                }
            }

            var focus = new List<Node>();
            // Every station track with at least one endpoint that is not a SinkEntry and has more
            // than one connection is bought for free and collected for the camera.
            Deps.StationRepository.GetStations()
                .SelectMany(station => station.Tracks.Values)
                .Where(track => track.EndPoints.Any(point =>
                    !(point is SinkEntry) && point.Connections.Count > 1))
                .ForEach(track =>
                {
                    BuyController.BuyStationTrackForFree(track);
                    focus.Add(track);
                });
            // The camera moves only when at least one track was bought.
            if (focus.Count > 0)
            {
                Ctx.Deps.CameraController.FocusCameraToObjects(focus);
            }
        }

        /// <summary>
        /// With SkipTime outside the editor, trains are kept only if PrepareTime is not earlier
        /// than InitialTime; for example, with 08:00 a train preparing at 07:30 is dropped and one
        /// at 08:00 is kept. Otherwise all trains are scheduled and the clock jumps to the earliest
        /// PrepareTime.
        /// </summary>
        private void PrepareTimetable(IReadOnlyCollection<Game.Train.Train> trains)
        {
            if (StartSettings.SkipTime && Deps.CurrentMode != GameMode.Editor)
            {
                Timetable.SetTrains(trains
                    .Where(train => train.PrepareTime.CompareTo(StartSettings.InitialTime) >= 0));
            }
            else
            {
                Timetable.SetTrains(trains);
                // The Count check keeps Min from running on an empty collection.
                if (TimeController is not null && trains.Count > 0)
                    TimeController.SetTime(trains.Min(train => train.PrepareTime));
            }
        }

        /// <summary>
        /// A second call finds CurrentLevel null, so the hook runs once per loaded level.
        /// </summary>
        public void ClearCurrentLevel()
        {
            CurrentLevel?.LevelScript?.BeforeLevelCleared();
            CurrentLevel = null;
        }

        /// <summary>
        /// In the editor every level gets a DefaultLevel. Otherwise the Uuid is compared with
        /// exact, case-sensitive string equality against fixed ids, top to bottom. Unmatched
        /// rush-hour levels get WavesLevel and all others get DefaultLevel.
        /// </summary>
        private Game.Level.Level SelectLevel(LevelDefinition levelDefinition)
        {
            if (MainControllerHolder.Current is EditorController)
            {
                return new DefaultLevel(levelDefinition);
            }

            if (levelDefinition.Uuid == "automaticRoutingTutorial")
            {
                return new Tutorial5();
            }
            else if (levelDefinition.Uuid == "stationSelectorTutorial")
            {
                return new StationSelectorTutorial();
            }
            else if (levelDefinition.Uuid == "stationSensorTutorial")
            {
                return new StationSensorTutorial();
            }
            else if (levelDefinition.Uuid == "platformSelectorTutorial")
            {
                return new PlatformSelectorTutorial();
            }
            else if (levelDefinition.Uuid == "debug")
            {
                return new DebugLevel();
            }
            else if (levelDefinition.Uuid == "Wakefield" || levelDefinition.Uuid == "timetable-campaign")
            {
                return new TimetableCampaign();
            }
            else if (levelDefinition.Uuid == "prague" ||
                     levelDefinition.Uuid == "campaign" ||
                     levelDefinition.Uuid == "prague-new-tutorial")
            {
                return new Campaign();
            }
            else if (levelDefinition.Uuid == "washington")
            {
                return new Washington();
            }
            else if (levelDefinition.Uuid == "unitTest" ||
                     levelDefinition.Uuid == "automationTest" ||
                     levelDefinition.Uuid == "trainMovementTest" ||
                     levelDefinition.Uuid == "shuntingTest")
            {
                return new UnitTestLevel(levelDefinition.Uuid);
            }
            else if (levelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                return new WavesLevel();
            }
            else
            {
                return new DefaultLevel(levelDefinition);
            }
        }

        /// <summary>
        /// Returns before any change, including the building step at the end, when the score or
        /// wallet component is missing.
        /// </summary>
        private void ApplyLevelDefinition(Game.Level.Level level)
        {
            if (level == null) return;

            if (IncreasingScore is null || Wallet is null) return;
            TimeSpan minTime, maxTime;

            switch (level.LevelDefinition.ScoringModel)
            {
                // Score levels turn the wallet off and start the increasing score from the
                // definition's PerfectScore and InitialScore.
                case ScoringModel.Score:
                    Wallet.Disable();
                    minTime = TimeSpan.MaxValue;
                    maxTime = TimeSpan.MinValue;
                    foreach (var stationVisit in Timetable.GetScheduledTrains()
                                 .SelectMany(scheduledTrain => scheduledTrain.ScheduledVisits))
                    {
                        if (stationVisit.From < minTime) minTime = stationVisit.From;
                        if (stationVisit.To > maxTime) maxTime = stationVisit.To;
                    }

                    IncreasingScore.Enable(level.LevelDefinition.PerfectScore);
                    IncreasingScore.InitScore(level.LevelDefinition.InitialScore);
                    break;

                // Rush hour mode
                case ScoringModel.RushHour:
                    Wallet.Disable();
                    break;

                // Economy (contract) mode - game
                case ScoringModel.Economy:
                    IncreasingScore.Disable();
                    Wallet.Enable();
                    Wallet.InitWallet(level.LevelDefinition.InitialScore);
                    break;

                default:
                    IncreasingScore.Disable();
                    Wallet.Disable();
                    break;
            }

            // With restricted building the whole board is activated; with unrestricted building
            // every AutoBlock node is set inactive.
            if (!level.LevelDefinition.UnrestrictedBuildingEnabled)
                GameBoardBuilder.GameBoard.ActivateAll();
            else
                // disable all automatic blocks
                Deps.NodeRepository.GetNodes().OfType<AutoBlock>().ForEach(block => { block.Active = false; });
        }

        /// <summary>
        /// Snapshot of a running level that can be stored and later restarted through Load.
        /// </summary>
        [System.Serializable]
        public class SavedLevelController
        {
            /// <summary>
            /// When set, this encoded level is used as is; otherwise LevelString builds one from
            /// rawLevelData and gameGridData.
            /// </summary>
            private readonly string levelString;
            private readonly CryptoCurrencyWallet.SavedWallet savedWallet;
            private readonly IncreasingScore.SavedScore savedScore;

            // only used if no levelString
            private readonly string rawLevelData;
            private readonly string gameGridData;
            private readonly IMapSettings startSettings;

            private string LevelString =>
                levelString ?? ConcatLevelString(rawLevelData, gameGridData);

            private SavedLevelController()
            {
            }

            /// <summary>
            /// The live grid is written into the level's rail network before encoding, so the saved
            /// text matches the board. This changes CurrentLevel itself and requires it to be
            /// non-null.
            /// </summary>
            public SavedLevelController(LevelController levelController)
            {
                levelController.CurrentLevel.RailNetwork =
                    levelController.CurrentLevel.RailNetwork.WithUpdatedGrid(
                        levelController.GameGrid.ToCharMatrix());
                levelString = Codec.WriteLevel(levelController.CurrentLevel);
                savedWallet = new CryptoCurrencyWallet.SavedWallet(levelController.Wallet);
                savedScore = new IncreasingScore.SavedScore(levelController.IncreasingScore);
                startSettings = levelController.StartSettings;
            }

            /// <summary>
            /// Wallet and score are restored after the level has started, so they override the
            /// values ApplyLevelDefinition set from the definition.
            /// </summary>
            public IEnumerator Load(LevelController levelController)
            {
                IMapSettings settings = null;
                // An endless save whose start time is zero is restarted at 7:59:59 with all its
                // other settings copied.
                if (startSettings is DefaultEndlessSettings endlessSettings &&
                    endlessSettings.InitialTime == TimeSpan.Zero)
                {
                    settings = new MapStartSettings(new TimeSpan(7, 59, 59),
                        endlessSettings.SkipTime, endlessSettings.PreviousSave,
                        endlessSettings.FromEditor, endlessSettings.ForTrialTrain,
                        endlessSettings.RandomGeneratorSeed, endlessSettings.ContestParticipation,
                        endlessSettings.ContinuationFlag);
                }

                // Settings are chosen in order: the converted endless settings, then the saved
                // ones, then defaults.
                yield return levelController.StartLevelFromLoadedData(LevelString,
                    settings ?? startSettings ?? new DefaultSettings());
                savedWallet.Load(levelController.Wallet);
                savedScore?.Load(levelController.IncreasingScore);
            }

            /// <summary>
            /// Keeps the first line and everything from the first "+++" onward, and puts the grid
            /// between them; for example, "head\nold\n+++tail" with grid "g" becomes
            /// "head\ng\n+++tail". Substring throws if the text has no line break or no "+++".
            /// </summary>
            private string ConcatLevelString(string originalLevelRawData, string gameGridData)
            {
                var firstNewLine = originalLevelRawData.IndexOf(Environment.NewLine, StringComparison.Ordinal);
                if (firstNewLine == -1)
                {
                    firstNewLine = originalLevelRawData.IndexOf("\n", StringComparison.Ordinal);
                }

                var first = originalLevelRawData.Substring(0, firstNewLine);
                var last = originalLevelRawData.Substring(
                    originalLevelRawData.IndexOf("+++", StringComparison.Ordinal));
                return first + "\n" + gameGridData + "\n" + last;
            }

            /// <summary>
            /// Reads the definition from the stored text without starting the level.
            /// </summary>
            public LevelDefinition ExtractLevelDefinition()
            {
                return Codec.ExtractLevelDefinition(LevelString);
            }
        }
    }
}
