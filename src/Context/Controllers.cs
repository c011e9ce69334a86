/*
 * Scene-wide service locator. Awake configures DOTween and an FMOD setting, fills each dependency
 * property once, and creates input actions with the player's saved key bindings applied. The
 * top-level controllers come from this object's children, and most services come from anywhere in
 * the scene; FindObjectOfType yields null when nothing matches, leaving that property null.
 * CurrentMode is derived from which top-level controllers were found. ControllersFinder lets scene
 * objects reach the nearest Controllers among their parents, and the static Ctx holds the current
 * IControllers globally and forwards each change to the mod controller.
 */
using DG.Tweening;
using Extensions;
using FMODUnity;
using Game.Achievements;
using Game.Board;
using Game.Board.Build;
using Game.Building;
using Game.Controller;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Narrations;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Steam;
using Game.Story;
using Game.Train;
using InputControl;
using Game.Level;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Context {
    public class Controllers : MonoBehaviour, IControllers {

        /// <summary>
        /// Checked in order: Play when game controllers exist, else Editor when an editor
        /// controller exists, else Menu. A scene holding both a game and an editor controller
        /// therefore reports Play.
        /// </summary>
        public GameMode CurrentMode {
            get {
                if (GameControllers != null) {
                    return GameMode.Play;
                }

                if (this.EditorController != null) {
                    return GameMode.Editor;
                }

                return GameMode.Menu;
            }
        }
        public SceneController SceneController { get; private set; }
        public IGameController GameController { get; private set; }
        /// <summary>
        /// Reassigned in Awake; stays null if no EditorController child exists.
        /// </summary>
        public EditorController EditorController { get; private set; } = null;
        public MenuController MenuController { get; private set; }
        public IGameControllers GameControllers { get; private set; }

        public ISteamController SteamController { get; private set; }
        public ISteamUGCStorageController SteamStorageController { get; private set; }
        public IStorageController StorageController { get; private set; }
        public IModController ModController { get; private set; }
        public INotificationController NotificationController { get; private set; }
        public INarrationController NarrationController { get; private set; }
        public ILocalizationController LocalizationController { get; private set; }

        public ITrainRepository TrainRepository { get; private set; }
        public IBuildingItemRepository BuildingItemRepository { get; private set; }
        public ITimetable Timetable { get; private set; }
        public IGameBoard GameBoard { get; private set; }
        public ILevelController LevelController { get; private set; }
        public INodeRepository NodeRepository { get; private set; }
        public IStationRepository StationRepository { get; private set; }
        public IPlaceableController PlaceableController { get; private set; }
        public IInventoryController InventoryController { get; private set; }
        public IResearchController ResearchController { get; private set; }
        public IInterfaceController InterfaceController { get; private set; }
        public IAchievementController AchievementController { get; private set; }
        public Camera MainCamera { get; private set; }
        public IScreenshotController ScreenshotController { get; private set; }

        public IInputController InputController { get; private set; }

        public Colors Colors { get; private set; }
        public GameGrid GameGrid { get; private set; }

        public ICameraController CameraController { get; private set; }
        public ISocialLinks SocialLinks { get; private set; }
        public IEventManager EventManager { get; private set; }

        public DetailPanel DetailPanel { get; private set; }
        public GameButtons GameButtons { get; private set; }

        public InputActions InputActions { get; private set; }
        public IHighlightController HighlightController { get; private set; }
        
        public IStoryController StoryController { get; private set; }
        public IOverlayController OverlayController { get; private set; }
        public IIllustrationController IllustrationController { get; private set; }

        public AnalyticsController AnalyticsController { get; private set; }
        /// <summary>
        /// Not cached; reads the singleton Instance on every access.
        /// </summary>
        public IMusicController MusicController => Game.MusicController.Instance;

        public IWavesScore WavesScore { get; private set; }

        private void Awake() {
            // Recycles tweens by default and enables DOTween safe mode. Tweens don't start on
            // creation and must be played explicitly. Capacity is preallocated for 4000 tweeners
            // and 1500 sequences.
            DOTween.Init(true, true, LogBehaviour.Default);
            DOTween.defaultAutoPlay = AutoPlay.None;
            DOTween.SetTweensCapacity(4000, 1500);
            // Makes FMOD stop event instances that are outside their maximum distance.
            Settings.Instance.StopEventsOutsideMaxDistance = true;
            SceneController = FindObjectOfType<SceneController>();
            // The same component backs both GameControllers and GameController.
            GameController gameController = GetComponentInChildren<GameController>();
            GameControllers = gameController;
            GameController = gameController;
            // GetComponentInChildren searches this object and its active children, so these three
            // controllers must sit under this object.
            EditorController = GetComponentInChildren<EditorController>();
            MenuController = GetComponentInChildren<MenuController>();
            MainCamera = GetComponentInChildren<Camera>();
            Colors = GetComponentInChildren<Colors>();
            ScreenshotController = FindObjectOfType<ScreenshotController>();
            SteamController = FindObjectOfType<SteamController>();
            SteamStorageController = FindObjectOfType<SteamUGCStorageController>();
            StorageController = FindObjectOfType<StorageController>();
            LocalizationController = FindObjectOfType<LocalizationController>();
            ModController = FindObjectOfType<ModController>();
            NotificationController = FindObjectOfType<NotificationController>();
            NarrationController = FindObjectOfType<NarrationController>();
            GameGrid = FindObjectOfType<GameGrid>();
            PlaceableController = FindObjectOfType<PlaceableController>();
            TrainRepository = FindObjectOfType<TrainRepository>();
            BuildingItemRepository = FindObjectOfType<BuildingItemRepository>();
            NodeRepository = FindObjectOfType<NodeRepository>();
            StationRepository = FindObjectOfType<StationRepository>();
            GameBoard = FindObjectOfType<GameBoard>();
            Timetable = FindObjectOfType<Timetable>();
            LevelController = FindObjectOfType<LevelController>();
            CameraController = FindObjectOfType<CameraController>();
            SocialLinks = FindObjectOfType<SocialLinks>();
            HighlightController = FindObjectOfType<HighlightController>();
            StoryController = FindObjectOfType<StoryController>();
            OverlayController = FindObjectOfType<OverlayController>();
            InputController = FindObjectOfType<InputController>();
            AnalyticsController = FindObjectOfType<AnalyticsController>();
            InventoryController = FindObjectOfType<InventoryController>();
            ResearchController = FindObjectOfType<ResearchController>();
            InterfaceController = FindObjectOfType<InterfaceController>();
            IllustrationController = FindObjectOfType<IllustrationController>();
            WavesScore = FindObjectOfType<WavesScore>();
            AchievementController = FindObjectOfType<AchievementController>();
            EventManager = FindObjectOfType<EventManager>();
            DetailPanel = FindObjectOfType<DetailPanel>();
            GameButtons = FindObjectOfType<GameButtons>();

            // Registered before InputActions is created so bindings using this custom interaction
            // can resolve.
            InputSystem.RegisterInteraction<CustomHoldingInteraction>();
            this.InputActions = new InputActions();
            string keyBinds = PlayerSettings.GetKeyBinds();
            // The saved overrides replace any existing overrides, because the second argument
            // removes them first; an empty or missing string keeps the default bindings.
            if (!string.IsNullOrEmpty(keyBinds))
                this.InputActions.asset.LoadBindingOverridesFromJson(keyBinds, true);
            this.InputActions.Enable();
        }
    }

    /// <summary>
    /// Finds the Controllers on this object or a parent during Awake; when none exists, it logs an
    /// error and Ctx stays null.
    /// </summary>
    public class ControllersFinder : MonoBehaviour {
        private IControllers ctx;

        public IControllers Ctx => this.ctx;

        private void Awake() {
            ctx = GetComponentInParent<Controllers>();
            if (ctx == null) {
                Debug.LogError("Main GameContext object not found. Make sure, it's first in the scene hierarchy");
            }

        }
    }

    /// <summary>
    /// Deps stays null until ContextChanged is first called.
    /// </summary>
    public static class Ctx {
        public static IControllers Deps { get; private set; }

        public static void ContextChanged(IControllers controllers) {
            Deps = controllers;
            // Passing null throws, since ModController is read from it; the mod controller is
            // notified only when one exists.
            if (controllers.ModController != null) controllers.ModController.ContextChanged(controllers);
        }
    }
}
