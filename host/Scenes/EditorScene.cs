using System;
using System.Linq;
using System.Reflection;
using Cinemachine;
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
            typeof(CameraController), typeof(Colors), typeof(SocialLinks)
        };

        /// <summary>The editor's own services.</summary>
        private static readonly Type[] EditorOnlyControllers =
        {
            typeof(EditorBuildInputController), typeof(WaveOnsetConfigController), typeof(UnlimitedWallet)
        };

        /// <summary>
        /// Play-mode controllers that the editor scene does not hold: fields of these types stay
        /// empty (LevelController checks TimeController and IncreasingScore for null,
        /// GameBoardBuilder builds the interlocking only when it has an Interlocking, and
        /// Controllers.CurrentMode is Editor only while no GameController is found). The options
        /// dialog is not in the scene either: the pause menu opens it from the modals' prefab.
        /// </summary>
        private static readonly Type[] EditorAbsent =
        {
            typeof(GameController), typeof(TimeController), typeof(IncreasingScore), typeof(ContractController),
            typeof(BuyController), typeof(TrainController), typeof(ManualRoutingController), typeof(Interlocking),
            typeof(Game.Hud.Modals.ModalOptions)
        };

        private static void BuildEditor()
        {
            joined = 0;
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
            // The editor builds for free: the grid and the board pay from the unlimited wallet
            // (no code names UnlimitedWallet; the scene does).
            var unlimited = root.GetComponentInChildren<UnlimitedWallet>();
            root.GetComponentInChildren<GameGrid>().CurrencyWallet = unlimited;
            root.GetComponentInChildren<GameBoard>().Wallet = unlimited;
            EditorUi(root.transform, editor);
            Add<EventSystem>("EventSystem", root.transform);
            WireWithout(root, EditorAbsent);
            HudParts(root);
            foreach (ModalDialogUiController modals in root.GetComponentsInChildren<ModalDialogUiController>(true))
            {
                ModalCanvas(modals, root.transform);
            }
            RegisterBuilders();
        }

        // ---- parts that a game board needs as well (Main) ----

        /// <summary>
        /// The camera, grid and board, and the settings the code reads from them. The main camera
        /// is the first Camera under Controllers (Ctx.Deps.MainCamera) and carries BoardCamera;
        /// CameraController takes the Physics2DRaycaster and the CinemachineVirtualCamera from
        /// BoardCamera's children. The grid's collider is on the layer that building raycasts.
        /// </summary>
        private static void EditorBoard(Transform hub)
        {
            Camera camera = Add<Camera>("Main Camera", hub);
            camera.tag = "MainCamera";
            camera.orthographic = true;
            Add<CinemachineBrain>(camera.gameObject);
            var boardCamera = Add<BoardCamera>(camera.gameObject);
            Add<Physics2DRaycaster>(camera.gameObject);
            boardCamera.GameCamera = Add<CinemachineVirtualCamera>("Game Camera", camera.transform);
            boardCamera.RenderTextureCamera = Add<Camera>("Render Texture Camera", hub);
            boardCamera.RenderTextureCamera.enabled = false;
            Add<GameGrid>("GameGrid", hub).gameObject.layer = LayerMask.NameToLayer("BuildGrid");
            Add<GameBoard>("GameBoard", hub);
            var colors = hub.GetComponentInChildren<Colors>();
            colors.StationColorPool = StationColors.ToArray();
            colors.StationColorRequireContrastMaterial = new bool[StationColors.Length];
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
            Children(buttons, "BuildButton", "StationsButton", "ResearchButton", "SettingsButton", "ShareButton",
                "ModeConfigurationButton", "PlayMapButton");
            buttons.SecondaryButtonsPanel = AddUi<Game.Hud.Panels.VisibilityPanel>("SecondaryButtonsPanel", buttons.transform, false);
            buttons.StationsPanel = AddUi<Game.Hud.LeftPanel.StationsPanel>("StationsPanel", buttons.transform, false);
            buttons.BuildButtons = BuildBar(buttons.transform);
            buttons.SettingsPanel = EditorSettingsPanel(buttons.transform);
            buttons.ResearchPanel = ResearchTree(buttons.transform);
            buttons.ShareLevelPanel = EditorShareLevelPanel(buttons.transform);
            EditorDetail(AddUi<DetailPanel>("DetailPanel", ui));
            // The game's button bar is in the scene (EditorController.ClearBoard deactivates it)
            // but switched off: the editor's bar is EditorGameButtons.
            AddUi<GameButtons>("GameButtons", ui).enabled = false;
        }

        /// <summary>
        /// The build bar. BuildButtons looks its building buttons up under the category objects,
        /// so each section sits in its category; its Awake makes one button per building item
        /// from the prefab, which the section's layout group sets in a row at the foot of the
        /// screen. It stays active (hidden by its own canvas): the editor calls it before it is
        /// first shown. Its category, bulldoze and wall buttons call their handlers; a
        /// decoration's button is made from a button prefab of its own.
        /// </summary>
        private static BuildButtons BuildBar(Transform parent)
        {
            var build = AddUi<BuildButtons>("BuildButtons", parent);
            ((RectTransform)build.transform).anchoredPosition = new Vector2(0f, 100f - Screen.height / 2f);
            build.ControlVisibilityByCanvas = true;
            build.ConnectionsCategory = UiObject("ConnectionsCategory", build.transform);
            build.ConnectionsSection = UiObject("ConnectionsSection", build.ConnectionsCategory.transform);
            build.ControlsCategory = UiObject("ControlsCategory", build.transform);
            build.SignalsSection = UiObject("SignalsSection", build.ControlsCategory.transform);
            build.SensorsSection = UiObject("SensorsSection", build.ControlsCategory.transform);
            foreach (GameObject section in new[] { build.ConnectionsSection, build.SignalsSection, build.SensorsSection })
            {
                Add<UnityEngine.UI.HorizontalLayoutGroup>(section);
            }
            build.WallsCategory = UiObject("WallsCategory", build.transform);
            build.BuildWallButton = EditorGameButton("BuildWallButton", build.WallsCategory.transform, build.BuildWall);
            build.RemoveWallButton = EditorGameButton("RemoveWallButton", build.WallsCategory.transform, build.RemoveWall);
            Children(build, "Tracks", "Controls", "Walls", "Bulldoze");
            Add<Accordion>(build.gameObject).Holder = build.transform;
            build.TracksCategoryAccordion = Accordion(build.Tracks, build.ConnectionsCategory, true, build.TracksCategoryClicked);
            build.ControlsCategoryAccordion = Accordion(build.Controls, build.ControlsCategory, false, build.ControlsCategoryClicked);
            build.WallsCategoryAccordion = Accordion(build.Walls, build.WallsCategory, false, build.WallsCategoryClicked);
            build.Bulldoze.onClick.AddListener(build.BulldozeClicked);
            build.BuildingButtonPrefab = BuildingButtonPrefab();
            GameObject decoration = Prefab("ButtonPrefab", typeof(RectTransform), typeof(UIElements.MultiTargetButton), typeof(GameButton));
            decoration.GetComponent<GameButton>().Button = decoration.GetComponent<UIElements.MultiTargetButton>();
            build.ButtonPrefab = WirePrefab(decoration).GetComponent<GameButton>();
            return build;
        }

        /// <summary>
        /// The editor's detail panel holds the timetable: the train list and one train's detail,
        /// pointing at each other; the detail's composition and speed fields carry tooltips.
        /// </summary>
        private static void EditorDetail(DetailPanel detail)
        {
            var editorDetail = AddUi<EditorDetailPanel>("EditorDetailPanel", detail.transform);
            var timetable = detail.TimetablePanel = editorDetail.TimetablePanel = AddUi<Game.Hud.Detail.EditorTimetable.TimetablePanel>("TimetablePanel", editorDetail.transform);
            var train = editorDetail.TimetableDetailPanel = AddUi<Game.Hud.Detail.EditorTimetable.TimetableDetailPanel>("TimetableDetailPanel", editorDetail.transform, false);
            timetable.EditorDetailPanel = train.EditorDetailPanel = editorDetail;
            train.TimetablePanel = timetable;
            Children(train, "Composition", "MaxSpeed");
            Add<Tooltip>(train.Composition.gameObject);
            Add<Tooltip>(train.MaxSpeed.gameObject);
            train.StopPrefab = StopPrefab();
        }

        /// <summary>
        /// A train's stop in the timetable detail: its station is picked by a click on a track
        /// (the station selector's own selection starts and ends that), and the duration and
        /// any-platform fields report their changes.
        /// </summary>
        private static Game.Hud.Detail.EditorTimetable.TimetablePanelItemStop StopPrefab()
        {
            GameObject prefab = Prefab("TimetablePanelItemStop", typeof(RectTransform), typeof(Game.Hud.Detail.EditorTimetable.TimetablePanelItemStop));
            var stop = prefab.GetComponent<Game.Hud.Detail.EditorTimetable.TimetablePanelItemStop>();
            stop.StationSelect = PrefabChild(prefab, "StationSelect", typeof(RectTransform), typeof(Game.Automation.SelectObject)).GetComponent<Game.Automation.SelectObject>();
            stop.StationSelect.Type = Game.Automation.SelectObject.SelectType.Custom;
            stop.Duration = PrefabChild(prefab, "Duration", typeof(RectTransform), typeof(TMPro.TMP_InputField)).GetComponent<TMPro.TMP_InputField>();
            stop.Duration.textComponent = PrefabChild(stop.Duration.gameObject, "Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
            WirePrefab(prefab);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(stop.StationSelect.OnCustomSelect, stop.OnPlatformSelect);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(stop.StationSelect.OnCustomDeselect, stop.OnPlatformDeselect);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(stop.Duration.onEndEdit, stop.OnDurationUpdated);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(stop.AnyPlatform.onValueChanged, stop.OnAnyUpdated);
            return stop;
        }

        /// <summary>
        /// The level settings, shown when the editor starts (hidden until then). Its Awake reads
        /// the colour of the money field's background image and of the error message's text; its
        /// input fields have background images, and the level's fields report each change.
        /// </summary>
        private static SettingsPanel EditorSettingsPanel(Transform parent)
        {
            var settings = AddUi<SettingsPanel>("SettingsPanel", parent, false);
            Children(settings, "NameField", "WidthField", "HeightField", "StartingMoneyField", "PerfectTimeField");
            foreach (TMPro.TMP_InputField field in settings.GetComponentsInChildren<TMPro.TMP_InputField>(true))
            {
                field.image = Add<UnityEngine.UI.Image>(field.gameObject);
            }
            foreach (TMPro.TMP_InputField field in new[] { settings.NameField, settings.StartingMoneyField, settings.PerfectTimeField })
            {
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(field.onValueChanged, settings.OnAnyFieldUpdate);
            }
            settings.ErrorMessage = UiObject("ErrorMessage", settings.transform);
            AddUi<TMPro.TextMeshProUGUI>("Text", settings.ErrorMessage.transform);
            return settings;
        }

        private static ResearchPanelItem ResearchItemPrefab(string name) =>
            WirePrefab(Prefab(name, typeof(RectTransform), typeof(ResearchPanelItem))).GetComponent<ResearchPanelItem>();

        /// <summary>
        /// The research tree. It is awake from the start (hidden by its own canvas), because it
        /// fills itself when the level's research state is set. Its Awake opens the contracts tab
        /// through the content panel, whose own Awake must have run: that panel comes first and
        /// holds the four tabs' panels (awake, so that it finds them). The research detail is
        /// awake too (its Start clears it); its locked text is localized by its own component.
        /// Each tab's button opens its tab; an item's button shows its detail, and in the editor its
        /// toggles set the level's initial research state.
        /// </summary>
        private static Game.Hud.Menu.ResearchPanel ResearchTree(Transform parent)
        {
            var content = AddUi<Game.Hud.Panels.ContentPanel>("ResearchContent", parent);
            var research = AddUi<Game.Hud.Menu.ResearchPanel>("ResearchPanel", parent);
            research.ControlVisibilityByCanvas = true;
            research.ResearchContent = content;
            research.ContractResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("ContractResearch", content.transform);
            research.AutomationResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("AutomationResearch", content.transform);
            research.ControlsResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("ControlsResearch", content.transform);
            research.InterfaceResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("InterfaceResearch", content.transform);
            Children(research, "ContractResearchButton", "AutomationResearchButton", "ControlsResearchButton", "InterfaceResearchButton");
            research.ContractResearchButton.onClick.AddListener(research.ShowContractsCategory);
            research.AutomationResearchButton.onClick.AddListener(research.ShowAutomationCategory);
            research.ControlsResearchButton.onClick.AddListener(research.ShowControlCategory);
            research.InterfaceResearchButton.onClick.AddListener(research.ShowInterfaceCategory);
            ResearchDetail detail = research.ResearchDetail = AddUi<ResearchDetail>("ResearchDetail", research.transform);
            detail.LockedDescription = AddUi<TMPro.TextMeshProUGUI>("LockedDescription", detail.transform);
            Add<UnityEngine.Localization.Components.LocalizeStringEvent>(detail.LockedDescription.gameObject);
            detail.DetailResearchButton = AddUi<UIElements.MultiTargetButton>("DetailResearchButton", detail.transform);
            detail.DetailResearchButton.onClick.AddListener(detail.ResearchClicked);
            ResearchPanelItem item = research.ResearchPanelItemPrefab = ResearchItemPrefab("ResearchPanelItemPrefab");
            UnityEditor.Events.UnityEventTools.AddPersistentListener(item.ResearchButton.onClick, item.ResearchButtonClicked);
            ResearchPanelItem editorItem = research.EditorResearchPanelItemPrefab = ResearchItemPrefab("EditorResearchPanelItemPrefab");
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(editorItem.DefaultResearchedStateToggle.onValueChanged, editorItem.ToggleResearchedOnStartClicked);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(editorItem.ResearchableStateToggle.onValueChanged, editorItem.ToggleLockedClicked);
            return research;
        }

        /// <summary>
        /// Sharing the level: the share button carries its tooltip, and the error message holds
        /// its text.
        /// </summary>
        private static Game.Hud.MainMenu.ShareLevelPanel EditorShareLevelPanel(Transform parent)
        {
            var share = AddUi<Game.Hud.MainMenu.ShareLevelPanel>("ShareLevelPanel", parent, false);
            share.ShareButton = AddUi<UnityEngine.UI.Button>("ShareButton", share.transform);
            Add<Tooltip>(share.ShareButton.gameObject);
            share.ErrorMessage = UiObject("ErrorMessage", share.transform);
            AddUi<TMPro.TextMeshProUGUI>("Text", share.ErrorMessage.transform);
            return share;
        }

        private static GameButton EditorGameButton(string name, Transform parent, UnityEngine.Events.UnityAction click = null)
        {
            var button = AddUi<GameButton>(name, parent);
            button.Button = Add<UIElements.MultiTargetButton>(button.gameObject);
            if (click != null)
            {
                button.Button.onClick.AddListener(click);
            }
            return button;
        }

        /// <summary>
        /// A build-bar category: its header button carries the bar's accordion item that opens its
        /// content (the tracks stay open), and calls the bar's handler after it.
        /// </summary>
        private static AccordionItem Accordion(UIElements.MultiTargetButton header, GameObject content, bool foreverOpen, UnityEngine.Events.UnityAction clicked)
        {
            var item = Add<AccordionItem>(header.gameObject);
            item.Parent = header.GetComponentInParent<Accordion>();
            item.Content = content;
            item.ForeverOpen = foreverOpen;
            if (!foreverOpen)
            {
                header.onClick.AddListener(item.Toggle);
            }
            header.onClick.AddListener(clicked);
            return item;
        }

        /// <summary>
        /// A building button: its GameButton and TextChangeButton sit on the same object, the
        /// inventory count is read back as a number, and its two count buttons (its decrease
        /// button its own, not the building button) sit in the holder that the editor shows.
        /// </summary>
        private static BuildingButton BuildingButtonPrefab()
        {
            GameObject prefab = Prefab("BuildingButton", typeof(RectTransform), typeof(UIElements.MultiTargetButton),
                typeof(GameButton), typeof(TextChangeButton), typeof(BuildingButton), typeof(Game.Hud.Elements.UnlockedByResearch));
            var button = prefab.GetComponent<BuildingButton>();
            button.InventoryAmountChangeButtons = PrefabChild(prefab, "InventoryAmountChangeButtons", typeof(RectTransform));
            button.InventoryDecreaseAmount = PrefabChild(button.InventoryAmountChangeButtons, "InventoryDecreaseAmount", typeof(RectTransform), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
            WirePrefab(prefab);
            prefab.transform.Find(nameof(button.IncreaseInventoryCountClicked)).SetParent(button.InventoryAmountChangeButtons.transform, false);
            button.InventoryAmountPlayMode.text = "0";
            button.InventoryAmountEditor.text = "0";
            return button;
        }

        // ---- helpers ----

        /// <summary>
        /// Points each named field of target at a child of its own, named after the field (Wire
        /// would give every field of one of the game's types the same object).
        /// </summary>
        private static void Children(Component target, params string[] fields)
        {
            foreach (string name in fields)
            {
                FieldInfo field = target.GetType().GetField(name);
                Component child = UiObject(name, target.transform).AddComponent(field.FieldType);
                FillTexts(child);
                field.SetValue(target, child);
            }
        }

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
