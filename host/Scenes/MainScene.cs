using System;
using Cinemachine;
using Game;
using Game.Achievements;
using Game.Board;
using Game.Board.Build;
using Game.Building;
using Game.Contract;
using Game.Context;
using Game.Decoration;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Detail.TrainPanel;
using Game.Hud.LeftPanel;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.Level;
using Game.LevelStorage;
using Game.Narrations;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Steam;
using Game.Story;
using Game.Tasks;
using Game.Time;
using InputControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        private static readonly Type[] MainControllers =
        {
            typeof(ContextInit), typeof(ResearchController), typeof(InventoryController), typeof(GameController), typeof(LevelController), typeof(TimeController),
            typeof(StorageController), typeof(AnalyticsController), typeof(EventManager), typeof(SteamController),
            typeof(SteamUGCStorageController), typeof(ScreenshotController), typeof(NotificationController),
            typeof(NarrationController), typeof(StoryController), typeof(TasksController), typeof(HintsController),
            typeof(NodeRepository), typeof(StationRepository), typeof(TrainRepository), typeof(BuildingItemRepository),
            typeof(Timetable), typeof(GameBoardBuilder), typeof(Interlocking), typeof(TrainController),
            typeof(TrainSpawnController), typeof(RoutingController), typeof(ManualRoutingController),
            typeof(ContractController), typeof(BuyController), typeof(IncreasingScore), typeof(CryptoCurrencyWallet),
            typeof(WavesScore), typeof(AchievementController),
            typeof(PlaceableController), typeof(DecorationController), typeof(HighlightController),
            typeof(OverlayController), typeof(IllustrationController), typeof(InterfaceController),
            typeof(InputController), typeof(RoutingInputController), typeof(BuildInputController),
            typeof(CameraController), typeof(PauseController), typeof(SocialLinks), typeof(Colors)
        };

        private static readonly Color[] StationColors =
        {
            Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.gray
        };

        private static BoardTrain TrainPrefab()
        {
            GameObject train = Prefab("Train", typeof(BoardTrain));
            PrefabChild(train, "Sounds", typeof(BoardTrainSounds));
            return WirePrefab(train).GetComponent<BoardTrain>();
        }

        private static void BuildMain()
        {
            GameObject controllers = Object("Controllers");
            Add<Controllers>(controllers);
            foreach (Type type in MainControllers)
            {
                Add(type, controllers.transform);
            }
            var localization = controllers.GetComponentInChildren<LocalizationController>() ?? Add<LocalizationController>("LocalizationController", controllers.transform);
            localization.UiTable = UiTable;
            localization.TutorialTable = "Tutorial";

            Camera camera = Add<Camera>("Main Camera", controllers.transform);
            camera.tag = "MainCamera";
            camera.orthographic = true;
            Add<CinemachineBrain>(camera.gameObject);
            var boardCamera = Add<BoardCamera>(camera.gameObject);
            boardCamera.GameCamera = Add<CinemachineVirtualCamera>("Game Camera", controllers.transform);
            boardCamera.RenderTextureCamera = Add<Camera>("Render Texture Camera", controllers.transform);
            boardCamera.RenderTextureCamera.enabled = false;
            Add<Physics2DRaycaster>(camera.gameObject);
            Add<GameGrid>("GameGrid", controllers.transform).gameObject.layer = LayerMask.NameToLayer("BuildGrid");
            Add<GameBoard>("GameBoard", controllers.transform);

            Canvas canvas = UiCanvas("Canvas", controllers.transform);
            foreach (Type type in new[] { typeof(DetailPanel), typeof(NewContractsPanel) })
            {
                AddUi(type, canvas.transform);
            }
            var gameButtons = AddUi<GameButtons>("GameButtons", canvas.transform);
            gameButtons.Enabled = true;
            gameButtons.BuildButtons = BuildBar(gameButtons.transform);
            gameButtons.ResearchPanel = ResearchTree(gameButtons.transform);
            Add<UiHider>(canvas.gameObject);
            NotificationPanels(canvas.transform);
            SensorPanel(canvas.transform);
            Add<EventSystem>("EventSystem", controllers.transform);
            var colors = controllers.GetComponentInChildren<Colors>();
            colors.StationColorPool = StationColors;
            colors.StationColorRequireContrastMaterial = new bool[StationColors.Length];
            BoardTrain train = TrainPrefab();
            controllers.GetComponentInChildren<TrainSpawnController>().TrainPrefab = train;
            controllers.GetComponentInChildren<TrainRepository>().TrainPrefab = train;
            Wire(controllers);
            BoardPrefabParts(controllers);
            foreach (TrainDetail detail in controllers.GetComponentsInChildren<TrainDetail>(true))
            {
                detail.ControlVisibilityByCanvas = true;
            }
            controllers.GetComponentInChildren<ModalDialogUiController>(true).ModalPrefabs = Modals();
            RegisterBuilders();
            RegisterCustomElements();
        }
    }
}
