using System;
using System.Linq;
using System.Reflection;
using Game;
using Game.Board;
using Game.Board.Build;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.Level;
using Game.LevelEditor;
using Game.LevelEditor.RushHour;
using Game.LevelStorage;
using Game.Narrations;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Steam;
using Game.Story;
using Game.Time;
using Game.Train;
using InputControl;
using UnityEngine;
using UnityEngine.EventSystems;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// The level editor scene, loaded additively after the Loader by SceneController.EditLevel.
    /// Everything sits under one Controllers root: Controllers.Awake finds EditorController, the
    /// main Camera and Colors among its children, and every AbstractController finds the hub
    /// through its parents.
    /// </summary>
    public static partial class GameScenes
    {
        /// <summary>Board services that a game board needs as well (Main holds them too).</summary>
        private static readonly Type[] EditorBoardControllers =
        {
            typeof(StorageController), typeof(AnalyticsController), typeof(EventManager), typeof(SteamController),
            typeof(SteamUGCStorageController), typeof(ScreenshotController), typeof(NotificationController),
            typeof(NarrationController), typeof(StoryController), typeof(ResearchController), typeof(InventoryController),
            typeof(LevelController), typeof(NodeRepository), typeof(StationRepository), typeof(TrainRepository),
            typeof(BuildingItemRepository), typeof(Timetable), typeof(GameBoardBuilder),
            typeof(CryptoCurrencyWallet), typeof(WavesScore), typeof(PlaceableController), typeof(HighlightController),
            typeof(OverlayController), typeof(InterfaceController), typeof(InputController), typeof(EmptyInputController),
            typeof(CameraController), typeof(Colors)
        };

        /// <summary>The editor's own services.</summary>
        private static readonly Type[] EditorOnlyControllers =
        {
            typeof(EditorBuildInputController), typeof(WaveOnsetConfigController)
        };

        /// <summary>
        /// Play-mode controllers that the editor scene does not hold: fields of these types stay
        /// empty (LevelController checks TimeController and IncreasingScore for null,
        /// GameBoardBuilder builds the interlocking only when it has an Interlocking, and
        /// Controllers.CurrentMode is Editor only while no GameController is found).
        /// </summary>
        private static readonly Type[] EditorAbsent =
        {
            typeof(GameController), typeof(TimeController), typeof(IncreasingScore), typeof(ContractController),
            typeof(BuyController), typeof(TrainController), typeof(ManualRoutingController), typeof(Interlocking)
        };

        private static readonly Color[] EditorStationColors =
        {
            Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.gray
        };

        private static void BuildEditor()
        {
            GameObject root = Object("Controllers");
            Add<Controllers>(root);
            // First child: its Awake points Ctx.Deps at this scene's hub before the components
            // that read Ctx.Deps in their own Awake/OnEnable wake.
            var editor = Add<EditorController>("EditorController", root.transform);
            foreach (Type type in EditorBoardControllers.Concat(EditorOnlyControllers))
            {
                Add(type, root.transform);
            }
            EditorBoard(root.transform);
            EditorUi(root.transform, editor);
            Add<EventSystem>("EventSystem", root.transform);
            WireWithout(root, EditorAbsent);
        }

        // ---- parts that a game board needs as well (Main) ----

        /// <summary>
        /// The camera, grid and board, and the settings the code reads from them: the main camera
        /// is the first Camera under Controllers (Ctx.Deps.MainCamera); CameraController takes the
        /// Physics2DRaycaster and the CinemachineVirtualCamera from BoardCamera's children.
        /// </summary>
        private static void EditorBoard(Transform hub)
        {
            Camera camera = Add<Camera>("Main Camera", hub);
            camera.tag = "MainCamera";
            camera.orthographic = true;
            Add<BoardCamera>(camera.gameObject);
            Add<Physics2DRaycaster>(camera.gameObject);
            Add<GameGrid>("GameGrid", hub);
            Add<GameBoard>("GameBoard", hub);
            var colors = hub.GetComponentInChildren<Colors>();
            colors.StationColorPool = EditorStationColors.ToArray();
            colors.StationColorRequireContrastMaterial = new bool[EditorStationColors.Length];
            var localization = Add<LocalizationController>("LocalizationController", hub);
            localization.UiTable = UiTable;
            localization.TutorialTable = "Tutorial";
        }

        // ---- the editor's own UI ----

        private static void EditorUi(Transform hub, EditorController editor)
        {
            Canvas canvas = UiCanvas("Canvas", hub);
            editor.UiCanvasScaler = canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
            Transform ui = canvas.transform;
            editor.HoverPanel = AddUi<HoverPanel>("HoverPanel", ui);
            editor.BottomPanel = UiObject("BottomPanel", ui);
            editor.TimeSlider = AddUi<TimeSlider>("TimeSlider", editor.BottomPanel.transform);
            var buttons = AddUi<EditorGameButtons>("EditorGameButtons", ui);
            buttons.Enabled = true;
            AddUi<DetailPanel>("DetailPanel", ui);
            // The game's button bar is in the scene (EditorController.ClearBoard deactivates it)
            // but switched off: the editor's bar is EditorGameButtons.
            AddUi<GameButtons>("GameButtons", ui).enabled = false;
        }

        // ---- helpers ----

        /// <summary>
        /// Wire(root), leaving out the given types: stand-ins for them are put last under root so
        /// that Wire links every field of these types to them (and whatever Wire makes for their
        /// own fields stays under them), then the fields are emptied and the stand-ins removed.
        /// </summary>
        private static void WireWithout(GameObject root, params Type[] absent)
        {
            GameObject standIns = Object("Absent", root.transform, false);
            foreach (Type type in absent)
            {
                standIns.AddComponent(type);
            }
            Wire(root);
            var removed = standIns.GetComponents<Component>().Where(c => absent.Any(t => t.IsInstanceOfType(c))).ToList();
            foreach (Component component in root.GetComponentsInChildren<Component>(true))
            {
                for (Type t = component.GetType(); t != null && t.Assembly.GetName().Name == "Game"; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(component) is Component value && removed.Contains(value))
                        {
                            f.SetValue(component, null);
                        }
                    }
                }
            }
            UnityEngine.Object.DestroyImmediate(standIns);
        }
    }
}
