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
            PostProcessing(root.transform);
            // The editor builds for free: the grid and the board pay from the unlimited wallet
            // (no code names UnlimitedWallet; the scene does).
            var unlimited = root.GetComponentInChildren<UnlimitedWallet>();
            root.GetComponentInChildren<GameGrid>().CurrencyWallet = unlimited;
            root.GetComponentInChildren<GameBoard>().Wallet = unlimited;
            EditorUi(root.transform, editor);
            editor.EditorPauseController = PauseMenu<EditorPauseController>(root.transform);
            Add<EventSystem>("EventSystem", root.transform);
            WireWithout(root, EditorAbsent);
            PassClicks(root);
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
            editor.TimeSlider.Slider = AddUi<UnityEngine.UI.Slider>("Slider", editor.TimeSlider.transform);
            editor.TimeSlider.Slider.maxValue = 59;
            editor.TimeSlider.Slider.wholeNumbers = true;
            var buttons = AddUi<EditorGameButtons>("EditorGameButtons", ui);
            buttons.Enabled = true;
            // The research tree's content lies under the bar and the other panels.
            buttons.ResearchPanel = ResearchTree(buttons.transform);
            Children(buttons, "BuildButton", "StationsButton", "ResearchButton", "SettingsButton", "ShareButton",
                "ModeConfigurationButton", "PlayMapButton");
            Hover(buttons.PlayMapButton.gameObject, buttons.PlayMouseEntered, buttons.PlayMouseExited);
            buttons.MapStartSettingsPanel = AddUi<Game.Hud.Elements.MapStartSettingsPanel>("MapStartSettingsPanel", buttons.transform, false);
            PullOut(buttons.MapStartSettingsPanel, -Screen.width / 2f - StartSettingsOutOfView, 0f);
            buttons.SecondaryButtonsPanel = AddUi<Game.Hud.Panels.VisibilityPanel>("SecondaryButtonsPanel", buttons.transform, false);
            buttons.StationsPanel = AddUi<Game.Hud.LeftPanel.StationsPanel>("StationsPanel", buttons.transform, false);
            buttons.StationsPanel.StationsPanelItemPrefab = StationsPanelItemPrefab();
            buttons.WaveOnsetPhasesPanel = WaveOnsetPhasesPanel(buttons.transform);
            buttons.BuildButtons = BuildBar(buttons.transform);
            buttons.SettingsPanel = EditorSettingsPanel(buttons.transform);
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
        /// decoration's button is made from a button prefab of its own (its text lets a click
        /// through), in the decorations' row above the categories' contents.
        /// </summary>
        private static BuildButtons BuildBar(Transform parent)
        {
            var build = AddUi<BuildButtons>("BuildButtons", parent);
            build.ControlVisibilityByCanvas = true;
            build.ConnectionsCategory = UiObject("ConnectionsCategory", build.transform);
            build.ConnectionsSection = UiObject("ConnectionsSection", build.ConnectionsCategory.transform);
            build.ControlsCategory = UiObject("ControlsCategory", build.transform);
            build.SignalsSection = UiObject("SignalsSection", build.ControlsCategory.transform);
            build.SensorsSection = UiObject("SensorsSection", build.ControlsCategory.transform);
            build.WallsCategory = UiObject("WallsCategory", build.transform);
            build.DecorationsCategory = UiObject("DecorationsCategory", build.transform);
            build.DecorationsContent = UiObject("DecorationsContent", build.DecorationsCategory.transform);
            build.BuildWallButton = EditorGameButton("BuildWallButton", build.WallsCategory.transform, build.BuildWall);
            build.RemoveWallButton = EditorGameButton("RemoveWallButton", build.WallsCategory.transform, build.RemoveWall);
            Children(build, "Tracks", "Controls", "Walls", "Bulldoze");
            Row(-360, build.Tracks.gameObject, build.Controls.gameObject, build.Walls.gameObject, build.Bulldoze.gameObject);
            foreach (GameObject content in new[] { build.ConnectionsCategory, build.ConnectionsSection, build.ControlsCategory, build.SignalsSection, build.SensorsSection, build.WallsCategory, build.DecorationsContent })
            {
                Add<UnityEngine.UI.HorizontalLayoutGroup>(content);
            }
            foreach (GameObject category in new[] { build.ConnectionsCategory, build.ControlsCategory, build.WallsCategory })
            {
                Row(-240, category);
            }
            Row(-120, build.DecorationsCategory);
            foreach (UIElements.MultiTargetButton header in new[] { build.Tracks, build.Controls, build.Walls, build.Bulldoze })
            {
                Pressable(header);
            }
            Add<Accordion>(build.gameObject).Holder = build.transform;
            build.TracksCategoryAccordion = Accordion(build.Tracks, build.ConnectionsCategory, true, build.TracksCategoryClicked);
            build.ControlsCategoryAccordion = Accordion(build.Controls, build.ControlsCategory, false, build.ControlsCategoryClicked);
            build.WallsCategoryAccordion = Accordion(build.Walls, build.WallsCategory, false, build.WallsCategoryClicked);
            build.Bulldoze.onClick.AddListener(build.BulldozeClicked);
            build.BuildingButtonPrefab = BuildingButtonPrefab();
            GameObject decoration = Prefab("ButtonPrefab", typeof(RectTransform), typeof(UIElements.MultiTargetButton), typeof(GameButton));
            decoration.GetComponent<GameButton>().Button = Pressable(decoration.GetComponent<UIElements.MultiTargetButton>());
            build.ButtonPrefab = WirePrefab(decoration).GetComponent<GameButton>();
            PassClicks(decoration);
            return build;
        }

        /// <summary>
        /// The editor's detail panel holds the timetable: the train list and one train's detail,
        /// pointing at each other; the detail's composition and speed fields carry tooltips. The
        /// list's column headers (the number, origin and destination ones of their own) each hold
        /// the sorting icon that their click passes.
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
            train.Stops = UiObject("Stops", train.transform).transform;
            Add<UnityEngine.UI.VerticalLayoutGroup>(train.Stops.gameObject);
            train.StopPrefab = Row(StopPrefab(), 555f);
            timetable.DepartureHeader = UiObject("DepartureHeader", timetable.transform);
            timetable.ArrivalHeader = UiObject("ArrivalHeader", timetable.transform);
            timetable.OccurrenceHeader = UiObject("OccurrenceHeader", timetable.transform);
            foreach ((string sort, string header) in new[]
            {
                (nameof(timetable.SortByNumber), null), (nameof(timetable.SortByOrigin), null), (nameof(timetable.SortByDestination), null),
                (nameof(timetable.SortByDeparture), nameof(timetable.DepartureHeader)), (nameof(timetable.SortByArrival), nameof(timetable.ArrivalHeader)),
                (nameof(timetable.SortByOccurrence), nameof(timetable.OccurrenceHeader))
            })
            {
                var icon = AddUi<SortingIcon>("SortingIcon", timetable.transform);
                icon.transform.SetParent(Join(timetable, sort, header, icon).transform, false);
            }
            timetable.Prefab = Row(WirePrefab(Prefab("TimetablePanelItem", typeof(RectTransform), typeof(Game.Hud.Detail.EditorTimetable.TimetablePanelItem))).GetComponent<Game.Hud.Detail.EditorTimetable.TimetablePanelItem>(), 375f);
            timetable.Prefab.OccurrenceDropdown.AddOptions(Enumerable.Range(1, OccurrenceFactors).Select(f => f.ToString()).ToList());
        }

        /// <summary>
        /// The Rush Hour occurrence factors that a timetable row's dropdown offers, from 1 (the
        /// code reads an option's factor as its index plus one): a chosen count.
        /// </summary>
        private const int OccurrenceFactors = 10;

        /// <summary>
        /// A train's stop in the timetable detail: its station is picked by a click on a track
        /// (the station selector's own selection starts and ends that), the duration (with its
        /// background) and any-platform fields report their changes, and the time shift buttons
        /// report the pointer's entry, exit and hovering. Its time picker stays empty: the detail
        /// hands each row the editor's.
        /// </summary>
        private static Game.Hud.Detail.EditorTimetable.TimetablePanelItemStop StopPrefab()
        {
            GameObject prefab = Prefab("TimetablePanelItemStop", typeof(RectTransform), typeof(Game.Hud.Detail.EditorTimetable.TimetablePanelItemStop));
            var stop = prefab.GetComponent<Game.Hud.Detail.EditorTimetable.TimetablePanelItemStop>();
            stop.StationSelect = PrefabChild(prefab, "StationSelect", typeof(RectTransform), typeof(Game.Automation.SelectObject)).GetComponent<Game.Automation.SelectObject>();
            stop.StationSelect.Type = Game.Automation.SelectObject.SelectType.Custom;
            stop.Duration = PrefabChild(prefab, "Duration", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(TMPro.TMP_InputField)).GetComponent<TMPro.TMP_InputField>();
            stop.Duration.targetGraphic = stop.Duration.GetComponent<UnityEngine.UI.Image>();
            stop.Duration.textComponent = PrefabChild(stop.Duration.gameObject, "Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
            stop.ButtonPlus = PrefabChild(prefab, "ButtonPlus", typeof(RectTransform), typeof(UIElements.MultiTargetButton), typeof(UIElements.HoverAction)).GetComponent<UIElements.MultiTargetButton>();
            stop.ButtonMinus = PrefabChild(prefab, "ButtonMinus", typeof(RectTransform), typeof(UIElements.MultiTargetButton), typeof(UIElements.HoverAction)).GetComponent<UIElements.MultiTargetButton>();
            WirePrefab(prefab);
            UnityEngine.Object.DestroyImmediate(stop.TimeSlider.gameObject);
            stop.TimeSlider = null;
            Hover(stop.ButtonPlus.GetComponent<UIElements.HoverAction>(), stop.OnPointerEnterShiftPlusButton, stop.OnPointerExitShiftButton, stop.OnPointerHoveringPlus);
            Hover(stop.ButtonMinus.GetComponent<UIElements.HoverAction>(), stop.OnPointerEnterShiftMinusButton, stop.OnPointerExitShiftButton, stop.OnPointerHoveringMinus);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(stop.StationSelect.OnCustomSelect, stop.OnPlatformSelect);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(stop.StationSelect.OnCustomDeselect, stop.OnPlatformDeselect);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(stop.Duration.onEndEdit, stop.OnDurationUpdated);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(stop.AnyPlatform.onValueChanged, stop.OnAnyUpdated);
            return stop;
        }

        /// <summary>
        /// A station's row in the stations panel: its platforms' rows stack in their list.
        /// </summary>
        private static Game.Hud.LeftPanel.StationsPanelItem StationsPanelItemPrefab()
        {
            GameObject prefab = Prefab("StationsPanelItemPrefab", typeof(RectTransform), typeof(Game.Hud.LeftPanel.StationsPanelItem));
            var item = prefab.GetComponent<Game.Hud.LeftPanel.StationsPanelItem>();
            item.Platforms = PrefabChild(prefab, "Platforms", typeof(RectTransform), typeof(UnityEngine.UI.VerticalLayoutGroup)).transform;
            item.PlatformPrefab = Row(WirePrefab(Prefab("PlatformPrefab", typeof(RectTransform), typeof(Game.Hud.LeftPanel.StationsPanelItemPlatform))).GetComponent<Game.Hud.LeftPanel.StationsPanelItemPlatform>(), -675f);
            return Row(WirePrefab(prefab).GetComponent<Game.Hud.LeftPanel.StationsPanelItem>(), -945f);
        }

        /// <summary>
        /// The Rush Hour wave phases: the phase list with its row prefab, and the trains of the
        /// phase shown. The panel and its lists start hidden; the bar's mode button shows them. Its
        /// graph lies below the bar, so that its labels and legend leave the bar's buttons free. As
        /// a left panel, it closes with the others when the bar closes all panels.
        /// </summary>
        private static WaveOnsetPhasesPanel WaveOnsetPhasesPanel(Transform parent)
        {
            var panel = AddUi<WaveOnsetPhasesPanel>("WaveOnsetPhasesPanel", parent, false);
            Add<LeftPanel>(panel.gameObject);
            panel.Graph = AddUi<GraphTimeSpanInt>("Graph", panel.transform);
            ((RectTransform)panel.Graph.transform).anchoredPosition = new Vector2(0f, -300f);
            panel.WaveOnsetPhasesList = AddUi<WaveOnsetPhasesList>("WaveOnsetPhasesList", panel.transform, false);
            panel.WaveOnsetPhasesList.WaveOnsetPhasesItem = Row(WirePrefab(Prefab("WaveOnsetPhasesItem", typeof(RectTransform), typeof(WaveOnsetPhasesItem))).GetComponent<WaveOnsetPhasesItem>(), -945f);
            panel.WaveOnsetPhaseTrainList = AddUi<WaveOnsetPhaseTrainsList>("WaveOnsetPhaseTrainList", panel.transform, false);
            panel.WaveOnsetPhaseTrainList.WaveOnsetPhaseTrainSchedulePrefab = Row(WirePrefab(Prefab("WaveOnsetPhaseTrainSchedulePrefab", typeof(RectTransform), typeof(WaveOnsetPhaseTrainSchedule))).GetComponent<WaveOnsetPhaseTrainSchedule>(), -675f);
            return panel;
        }

        /// <summary>
        /// Texts without a tooltip or a call of their own let a pointer click through to the
        /// elements under them.
        /// </summary>
        private static void PassClicks(GameObject root)
        {
            foreach (TMPro.TMP_Text text in root.GetComponentsInChildren<TMPro.TMP_Text>(true).Where(t => t.GetComponent<Tooltip>() == null && t.GetComponent<UnityEngine.UI.Selectable>() == null))
            {
                text.raycastTarget = false;
            }
        }

        /// <summary>
        /// A list row's elements side by side on the row's own band, three lines high, from x off
        /// its centre (beside the elements of the panels, which lie around the centre, and within
        /// the screen), so that stacked rows keep their elements apart.
        /// </summary>
        private static T Row<T>(T row, float x) where T : Component
        {
            UnityEngine.UI.Selectable[] elements = row.GetComponentsInChildren<UnityEngine.UI.Selectable>(true).Where(e => e.targetGraphic != null && e.targetGraphic.gameObject == e.gameObject).ToArray();
            int columns = (elements.Length + 2) / 3;
            x = Mathf.Min(x, Screen.width / 2f - 90f - columns * 30f);
            for (int i = 0; i < elements.Length; i++)
            {
                ((RectTransform)elements[i].transform).anchoredPosition = new Vector2(x + i % columns * 30f, 30f - i / columns * 30f);
            }
            PassClicks(row.gameObject);
            return row;
        }

        private static void Hover(UIElements.HoverAction hover, UnityEngine.Events.UnityAction enter, UnityEngine.Events.UnityAction exit, UnityEngine.Events.UnityAction hovering)
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(hover.OnPointerEnterAction, enter);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(hover.OnPointerExitAction, exit);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(hover.OnPointerHoveringAction, hovering);
        }

        /// <summary>
        /// The level settings, shown when the editor starts (hidden until then). Its Awake reads
        /// the colour of the money field's background image and of the error message's text; its
        /// input fields have background images, side by side above the editor's elements, and the
        /// level's fields report each change. Its screenshot lies below the editor's elements.
        /// </summary>
        private static SettingsPanel EditorSettingsPanel(Transform parent)
        {
            var settings = AddUi<SettingsPanel>("SettingsPanel", parent, false);
            settings.ImageView = AddUi<ImageView>("ImageView", settings.transform);
            ((RectTransform)settings.ImageView.transform).anchoredPosition = new Vector2(0f, -300f);
            Children(settings, "NameField", "WidthField", "HeightField", "StartingMoneyField", "PerfectTimeField");
            int place = 0;
            foreach (TMPro.TMP_InputField field in settings.GetComponentsInChildren<TMPro.TMP_InputField>(true))
            {
                field.image = Add<UnityEngine.UI.Image>(field.gameObject);
                Place(field, -60f + place++ * 30f, 270f);
            }
            foreach (TMPro.TMP_InputField field in new[] { settings.NameField, settings.StartingMoneyField, settings.PerfectTimeField })
            {
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(field.onValueChanged, settings.OnAnyFieldUpdate);
            }
            settings.ModeDropdown = AddUi<TMPro.TMP_Dropdown>("ModeDropdown", settings.transform);
            settings.ModeDropdown.AddOptions(new[] { ScoringModel.Score, ScoringModel.Economy, ScoringModel.RushHour }.Select(m => m.ToString()).ToList());
            settings.ErrorMessage = UiObject("ErrorMessage", settings.transform);
            AddUi<TMPro.TextMeshProUGUI>("Text", settings.ErrorMessage.transform);
            return settings;
        }

        /// <summary>
        /// A research item: its elements side by side on the item, which is as wide as they are.
        /// </summary>
        private static ResearchPanelItem ResearchItemPrefab(string name, Func<ResearchPanelItem, UnityEngine.UI.Selectable[]> elements)
        {
            GameObject prefab = WirePrefab(Prefab(name, typeof(RectTransform), typeof(ResearchPanelItem)));
            PassClicks(prefab);
            var item = prefab.GetComponent<ResearchPanelItem>();
            UnityEngine.UI.Selectable[] row = elements(item);
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(row.Length * 30f, 30f);
            for (int i = 0; i < row.Length; i++)
            {
                Place(row[i], (i - (row.Length - 1) / 2f) * 30f, 0f);
            }
            return item;
        }

        /// <summary>
        /// The research tree. It is awake from the start (hidden by its own canvas), because it
        /// fills itself when the level's research state is set. Its Awake opens the contracts tab
        /// through the content panel and its four tabs' panels (awake, so that the content finds
        /// them), which wake before it (the project's execution order). The research detail is
        /// awake too (its Start clears it); its locked text is localized by its own component.
        /// Each tab's button opens its tab; an item's button shows its detail, and in the editor its
        /// toggles set the level's initial research state. The content lies at the left, its tabs'
        /// buttons above it and the detail at the right; a tab lays its tree out as the game's
        /// holders do: an item above its children, who stand side by side (their lines and arrow
        /// take no room).
        /// </summary>
        private static Game.Hud.Menu.ResearchPanel ResearchTree(Transform parent)
        {
            var research = AddUi<Game.Hud.Menu.ResearchPanel>("ResearchPanel", parent);
            research.ControlVisibilityByCanvas = true;
            var content = research.ResearchContent = AddUi<Game.Hud.Panels.ContentPanel>("ResearchContent", research.transform);
            ((RectTransform)content.transform).anchoredPosition = new Vector2(-500f, 300f);
            research.ContractResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("ContractResearch", content.transform);
            research.AutomationResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("AutomationResearch", content.transform);
            research.ControlsResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("ControlsResearch", content.transform);
            research.InterfaceResearch = AddUi<Game.Hud.Panels.VisibilityPanel>("InterfaceResearch", content.transform);
            Children(research, "ContractResearchButton", "AutomationResearchButton", "ControlsResearchButton", "InterfaceResearchButton");
            var tabs = new[] { research.ContractResearch, research.AutomationResearch, research.ControlsResearch, research.InterfaceResearch };
            var tabButtons = new[] { research.ContractResearchButton, research.AutomationResearchButton, research.ControlsResearchButton, research.InterfaceResearchButton };
            UnityEngine.Events.UnityAction[] showTab = { research.ShowContractsCategory, research.ShowAutomationCategory, research.ShowControlCategory, research.ShowInterfaceCategory };
            for (int i = 0; i < tabs.Length; i++)
            {
                Add<UnityEngine.UI.HorizontalLayoutGroup>(tabs[i].gameObject);
                Place(tabButtons[i], -550f + i * 30f, 450f).onClick.AddListener(showTab[i]);
            }
            GameObject itemHolder = WirePrefab(Prefab("ItemHolder", typeof(RectTransform), typeof(ResearchItemHolder), typeof(UnityEngine.UI.VerticalLayoutGroup)));
            GameObject childrenHolder = WirePrefab(Prefab("ChildrenHolder", typeof(RectTransform), typeof(ResearchChildrenHolder), typeof(UnityEngine.UI.HorizontalLayoutGroup)));
            foreach (Transform part in itemHolder.transform.Cast<Transform>().Concat(childrenHolder.transform.Cast<Transform>()))
            {
                var room = Add<UnityEngine.UI.LayoutElement>(part.gameObject);
                room.preferredWidth = room.preferredHeight = 0f;
            }
            research.ItemHolder = itemHolder.GetComponent<ResearchItemHolder>();
            research.ChildrenHolder = childrenHolder.GetComponent<ResearchChildrenHolder>();
            ResearchDetail detail = research.ResearchDetail = AddUi<ResearchDetail>("ResearchDetail", research.transform);
            ((RectTransform)detail.transform).anchoredPosition = new Vector2(450f, 0f);
            detail.LockedDescription = AddUi<TMPro.TextMeshProUGUI>("LockedDescription", detail.transform);
            Add<UnityEngine.Localization.Components.LocalizeStringEvent>(detail.LockedDescription.gameObject);
            detail.DetailResearchButton = Place(AddUi<UIElements.MultiTargetButton>("DetailResearchButton", detail.transform), 0f, 90f);
            detail.DetailResearchButton.onClick.AddListener(detail.ResearchClicked);
            ResearchPanelItem item = research.ResearchPanelItemPrefab = ResearchItemPrefab("ResearchPanelItemPrefab", i => new UnityEngine.UI.Selectable[] { i.ResearchButton });
            UnityEditor.Events.UnityEventTools.AddPersistentListener(item.ResearchButton.onClick, item.ResearchButtonClicked);
            ResearchPanelItem editorItem = research.EditorResearchPanelItemPrefab = ResearchItemPrefab("EditorResearchPanelItemPrefab",
                i => new UnityEngine.UI.Selectable[] { i.ResearchButton, i.DefaultResearchedStateToggle, i.ResearchableStateToggle });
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
            button.Button = Pressable(Add<UIElements.MultiTargetButton>(button.gameObject));
            if (click != null)
            {
                button.Button.onClick.AddListener(click);
            }
            return button;
        }

        /// <summary>
        /// A button keeps its image (blank, as art is): what a pointer click hits.
        /// </summary>
        private static UIElements.MultiTargetButton Pressable(UIElements.MultiTargetButton button)
        {
            var image = button.GetComponent<UnityEngine.UI.Image>() ?? Add<UnityEngine.UI.Image>(button.gameObject);
            button.targetGraphic = image;
            button.m_TargetGraphics = new UnityEngine.UI.Graphic[] { image };
            return button;
        }

        /// <summary>
        /// Places buttons side by side in 120-unit slots from the screen's left edge, at a height
        /// from the screen's centre (their parents sit there), so that none covers another.
        /// </summary>
        private static void Row(float y, params GameObject[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                ((RectTransform)items[i].transform).anchoredPosition = new Vector2(-880 + 120 * i, y);
            }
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
            GameObject prefab = Prefab("BuildingButton", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UIElements.MultiTargetButton),
                typeof(GameButton), typeof(TextChangeButton), typeof(BuildingButton), typeof(Game.Hud.Elements.UnlockedByResearch));
            var button = prefab.GetComponent<BuildingButton>();
            button.InventoryAmountChangeButtons = PrefabChild(prefab, "InventoryAmountChangeButtons", typeof(RectTransform));
            button.InventoryDecreaseAmount = PrefabChild(button.InventoryAmountChangeButtons, "InventoryDecreaseAmount", typeof(RectTransform), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
            WirePrefab(prefab);
            prefab.transform.Find(nameof(button.IncreaseInventoryCountClicked)).SetParent(button.InventoryAmountChangeButtons.transform, false);
            Pressable(prefab.GetComponent<UIElements.MultiTargetButton>());
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(prefab.GetComponent<UIElements.MultiTargetButton>().onClick, button.OnClick);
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
