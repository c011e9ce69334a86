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
using Game.Hud.Detail.NodePanel;
using Game.Hud.Detail.Overview;
using Game.Hud.Detail.StationPanel;
using Game.Hud.Detail.TrainPanel;
using Game.Hud.LeftPanel;
using Game.Hud.MainMenu.Saves;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.Hud.Score;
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
using Game.Tasks.Visuals;
using Game.Time;
using InputControl;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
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
            typeof(CameraController), typeof(SocialLinks), typeof(Colors)
        };

        private static readonly Color[] StationColors =
        {
            Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.gray
        };

        private static BoardTrain TrainPrefab()
        {
            GameObject train = Prefab("Train", typeof(BoardTrain));
            PrefabChild(train, "Sounds", typeof(BoardTrainSounds));
            GameObject car = Prefab("BoardVehiclePrefab", typeof(BoardVehicle), typeof(Rigidbody2D), typeof(BoxCollider2D));
            car.layer = LayerMask.NameToLayer("ActiveBoardElement");
            car.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            car.GetComponent<Rigidbody2D>().useFullKinematicContacts = true;
            car.GetComponent<BoxCollider2D>().size = new Vector2(38f, 16f);
            train.GetComponent<BoardTrain>().BoardVehiclePrefab = WirePrefab(car).GetComponent<BoardVehicle>();
            return WirePrefab(train).GetComponent<BoardTrain>();
        }

        /// <summary>
        /// The length of the scroll text's slower upward scroll: its clip's real length is not
        /// known.
        /// </summary>
        private const float ScrollTextUpSlowerLength = 2f;

        /// <summary>
        /// A text shown over the board: its animated child carries the text, its animator and
        /// the animation that clears it; the animator's state "ScrollTextUpSlower" plays a clip
        /// whose end event calls <see cref="ScrollTextAnimation.Clear"/>, which returns the text
        /// to its pool.
        /// </summary>
        internal static ScrollText ScrollTextPrefab()
        {
            GameObject prefab = Prefab("ScrollTextPrefab", typeof(ScrollText));
            GameObject animated = PrefabChild(prefab, "Animation", typeof(RectTransform), typeof(TMPro.TextMeshPro), typeof(Animator), typeof(ScrollTextAnimation));
            var scrollText = prefab.GetComponent<ScrollText>();
            scrollText.Text = animated.GetComponent<TMPro.TextMeshPro>();
            scrollText.Animator = animated.GetComponent<Animator>();
            var clip = new AnimationClip { name = "ScrollTextUpSlower", length = ScrollTextUpSlowerLength };
            clip.AddEvent(new AnimationEvent { time = clip.length, functionName = nameof(ScrollTextAnimation.Clear) });
            scrollText.Animator.runtimeAnimatorController = new RuntimeAnimatorController();
            scrollText.Animator.runtimeAnimatorController.StandInAddState(clip.name, clip);
            return WirePrefab(prefab).GetComponent<ScrollText>();
        }

        /// <summary>
        /// A coach yard's panel: a row of stabled trains and a row of dispatch settings per train
        /// kind, each in its view's holder. A row shows up to three waiting trains, each a button
        /// with its label and tooltip; the balance icons carry their tooltips.
        /// </summary>
        private static CoachYardDetail CoachYardPanel(Transform parent)
        {
            var panel = AddUi<CoachYardDetail>("CoachYardDetailPanel", parent, false);
            panel.StabledTrainsHolder = UiObject("StabledTrainsHolder", panel.transform);
            panel.AutomationHolder = UiObject("AutomationHolder", panel.transform);
            panel.CommuterTrains = AddUi<CoachYardItem>("CommuterTrains", panel.StabledTrainsHolder.transform);
            panel.UrbanTrains = AddUi<CoachYardItem>("UrbanTrains", panel.StabledTrainsHolder.transform);
            panel.ICTrains = AddUi<CoachYardItem>("ICTrains", panel.StabledTrainsHolder.transform);
            panel.CommuterAutomation = AddUi<CoachYardAutomationItem>("CommuterAutomation", panel.AutomationHolder.transform);
            panel.UrbanAutomation = AddUi<CoachYardAutomationItem>("UrbanAutomation", panel.AutomationHolder.transform);
            panel.ICTrainsAutomation = AddUi<CoachYardAutomationItem>("ICTrainsAutomation", panel.AutomationHolder.transform);
            foreach (var row in new[] { panel.CommuterTrains, panel.UrbanTrains, panel.ICTrains })
            {
                row.ShowTrainDetailButtons = new UIElements.MultiTargetButton[3];
                row.ShowTrainDetailButtonLabels = new TMPro.TextMeshProUGUI[3];
                row.ShowTrainDetailButtonTooltips = new Tooltip[3];
                for (int i = 0; i < 3; i++)
                {
                    int index = i;
                    row.ShowTrainDetailButtons[i] = AddUi<UIElements.MultiTargetButton>("ShowTrainDetailButton", row.transform);
                    row.ShowTrainDetailButtons[i].onClick.AddListener(() => row.ShowTrainDetail(index));
                    row.ShowTrainDetailButtonLabels[i] = AddUi<TMPro.TextMeshProUGUI>("Label", row.ShowTrainDetailButtons[i].transform);
                    row.ShowTrainDetailButtonTooltips[i] = Add<Tooltip>(row.ShowTrainDetailButtons[i].gameObject);
                }
                row.InGtOutIcon = AddUi<TMPro.TextMeshProUGUI>("InGtOutIcon", row.transform);
                row.InLtOutIcon = AddUi<TMPro.TextMeshProUGUI>("InLtOutIcon", row.transform);
                Add<Tooltip>(row.InGtOutIcon.gameObject);
                Add<Tooltip>(row.InLtOutIcon.gameObject);
            }
            foreach (var row in new[] { panel.CommuterAutomation, panel.UrbanAutomation, panel.ICTrainsAutomation })
            {
                row.ToggleButton = AddUi<UIElements.MultiTargetToggle>("ToggleButton", row.transform);
                row.ToggleButton.onValueChanged.AddListener(_ => row.OnToggleToggled());
                row.MinusOneMinuteButton = AddUi<MultiTargetButton>("MinusOneMinuteButton", row.transform);
                row.MinusFiveMinutesButton = AddUi<MultiTargetButton>("MinusFiveMinutesButton", row.transform);
                Join(row, nameof(row.IncreaseAdvance), nameof(row.MinusOneMinuteButton), -1);
                Join(row, nameof(row.IncreaseAdvance), nameof(row.MinusFiveMinutesButton), -5);
                Join(row, nameof(row.IncreaseAdvance), null, 1);
                Join(row, nameof(row.IncreaseAdvance), null, 5);
            }
            return panel;
        }

        /// <summary>
        /// A station sign, with its train buttons' canvas in the world above it: the accept
        /// buttons, awake, each a button whose click accepts its waiting train and whose pointer
        /// enter and exit show and hide the train's schedule popup; the overflow button; the
        /// schedule popup with its destinations, which takes no clicks.
        /// </summary>
        private static StationSign StationSignPrefab()
        {
            GameObject prefab = Prefab("StationSignPrefab", typeof(StationSign));
            var sign = prefab.GetComponent<StationSign>();
            GameObject canvas = PrefabChild(prefab, "TrainButtonsCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            sign.TrainButtonsCanvas = (RectTransform)canvas.transform;
            sign.TrainButtonsCanvas.anchoredPosition = new Vector2(0f, 48f);
            sign.TrainButtonsCanvas.sizeDelta = new Vector2(60f, 40f);
            var accept = sign.AcceptButtons = PrefabChild(canvas, "AcceptButtons", typeof(RectTransform), typeof(WaitingTrainDetail)).GetComponent<WaitingTrainDetail>();
            accept.AcceptTrainButtons = new System.Collections.Generic.List<WaitingTrainButton>();
            for (int i = 0; i < 3; i++)
            {
                WaitingTrainButton button = WaitingButton(accept, "AcceptTrainButton", i);
                UnityEditor.Events.UnityEventTools.AddIntPersistentListener(button.GetComponent<Button>().onClick, accept.AcceptTrainButtonClicked, i);
                UnityEditor.Events.UnityEventTools.AddIntPersistentListener(PointerEvent(button.gameObject, EventTriggerType.PointerEnter), accept.HoverOverButton, i);
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(PointerEvent(button.gameObject, EventTriggerType.PointerExit), accept.StopHoverOverButton);
                accept.AcceptTrainButtons.Add(button);
            }
            accept.MoreTrainsButton = WaitingButton(accept, "MoreTrainsButton", 3);
            accept.TrainSchedulePopup = PrefabChild(accept.gameObject, "TrainSchedulePopup", typeof(RectTransform), typeof(CanvasGroup));
            accept.TrainSchedulePopup.GetComponent<CanvasGroup>().blocksRaycasts = false;
            accept.TrainSchedulePopup.SetActive(false);
            accept.SimpleDestinations = PrefabChild(accept.TrainSchedulePopup, "SimpleDestinations", typeof(RectTransform), typeof(SimpleDestinations)).GetComponent<SimpleDestinations>();
            return WirePrefab(prefab).GetComponent<StationSign>();
        }

        /// <summary>
        /// A waiting train's button, side by side with the others: its background image takes the
        /// pointer, its timeout images lie over it.
        /// </summary>
        private static WaitingTrainButton WaitingButton(WaitingTrainDetail accept, string name, int index)
        {
            GameObject go = PrefabChild(accept.gameObject, name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(WaitingTrainButton));
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(40f, 40f);
            rect.anchoredPosition = new Vector2((index - 1.5f) * 48f, 0f);
            var button = go.GetComponent<WaitingTrainButton>();
            button.IconBackground = go.GetComponent<Image>();
            button.TimeoutImage = PrefabChild(go, "TimeoutImage", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            button.TimeoutCircle = PrefabChild(go, "TimeoutCircle", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            foreach (Image image in new[] { button.TimeoutImage, button.TimeoutCircle })
            {
                image.rectTransform.sizeDelta = rect.sizeDelta;
                image.raycastTarget = false;
            }
            return button;
        }

        /// <summary>
        /// The train detail, awake so that its first show shows it, with its own enter panel: its
        /// track selector's eleven platform buttons, each with its tooltip, choose their platform.
        /// A click on one of its stops edits it while the visit editor is open. Its run navigator, shown (no code shows it), holds the previous and
        /// next run buttons, each with its two tooltips. Its visit editor has a text for each
        /// section that research unlocks, naming the research; its time sections, hidden until the
        /// editor shows the one it edits with, hold the stop's four time shift buttons and the
        /// whole schedule's two.
        /// </summary>
        private static TrainDetail TrainDetailPanel(Transform parent)
        {
            var detail = AddUi<TrainDetail>("TrainDetail", parent);
            var enter = detail.TrainEnterPanel = AddUi<TrainEnterPanel>("TrainEnterPanel", detail.transform, false);
            enter.ArrivalGroup = UiObject("ArrivalGroup", enter.transform);
            var selector = enter.TrackSelector = AddUi<TrackSelector>("TrackSelector", enter.ArrivalGroup.transform);
            for (int i = 0; i < 11; i++)
            {
                var button = AddUi<MultiTargetButton>("TrackButton", selector.transform);
                var rect = (RectTransform)button.transform;
                rect.sizeDelta = new Vector2(40f, 40f);
                rect.anchoredPosition = new Vector2((i - 5) * 48f, 0f);
                button.targetGraphic = Add<Image>(button.gameObject);
                Add<Tooltip>(button.gameObject);
                UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(button.onClick, selector.ChooseTrack, button);
            }
            detail.Destinations = AddUi<Destinations>("Destinations", detail.transform);
            detail.Destinations.DestinationHolder = (RectTransform)UiObject("DestinationHolder", detail.Destinations.transform).transform;
            var navigator = detail.TrainInstancesNavigator = AddUi<TrainInstancesNavigator>("TrainInstancesNavigator", detail.transform);
            navigator.PreviousInstance = AddUi<MultiTargetButton>("PreviousInstance", navigator.transform);
            navigator.HasPreviousInstance = Tip(navigator.PreviousInstance.gameObject, nameof(navigator.HasPreviousInstance));
            navigator.HasNotPreviousInstance = Tip(navigator.PreviousInstance.gameObject, nameof(navigator.HasNotPreviousInstance));
            navigator.NextInstance = AddUi<MultiTargetButton>("NextInstance", navigator.transform);
            navigator.HasNextInstance = Tip(navigator.NextInstance.gameObject, nameof(navigator.HasNextInstance));
            navigator.HasNotNextInstance = Tip(navigator.NextInstance.gameObject, nameof(navigator.HasNotNextInstance));
            var visit = detail.VisitEditorPanel = AddUi<VisitEditorPanel>("VisitEditorPanel", detail.transform, false);
            visit.PlatformsNotUnlockedText = UnlockedText("PlatformsNotUnlockedText", visit.transform, ResearchController.Research.PlatformMgmt);
            visit.TimeNotUnlockedText = UnlockedText("TimeNotUnlockedText", visit.transform, ResearchController.Research.BasicContractMgmt);
            visit.TimeSection = UiObject("TimeSection", visit.transform, false);
            visit.TimeSectionAllStations = UiObject("TimeSectionAllStations", visit.transform, false);
            foreach (Type kind in new[] { typeof(ArriveEarlierButton), typeof(ArriveLaterButton), typeof(DepartEarlierButton), typeof(DepartLaterButton) })
            {
                ShiftButton(kind, visit.TimeSection.transform);
            }
            ShiftButton(typeof(ShiftAllEarlierButton), visit.TimeSectionAllStations.transform);
            ShiftButton(typeof(ShiftAllLaterButton), visit.TimeSectionAllStations.transform);
            return detail;
        }

        /// <summary>
        /// A text naming the research that unlocks a section, which lets a click through.
        /// </summary>
        private static UnlockedByText UnlockedText(string name, Transform parent, ResearchController.Research research)
        {
            var text = AddUi<TMPro.TextMeshProUGUI>(name, parent);
            text.raycastTarget = false;
            var unlocked = Add<UnlockedByText>(text.gameObject);
            unlocked.Research = research;
            return unlocked;
        }

        /// <summary>
        /// A time shift button, shown (no code shows it): its button carries its three tooltips
        /// (the shift allowed, refused as it reaches into the past, refused as it runs into
        /// another visit), of which the code enables one.
        /// </summary>
        private static void ShiftButton(Type kind, Transform section)
        {
            var shift = (ShiftScheduleButton)AddUi(kind, section);
            shift.Button = AddUi<MultiTargetButton>("Button", shift.transform);
            shift.InteractableTooltip = Tip(shift.Button.gameObject, nameof(shift.InteractableTooltip));
            shift.PastProtectionActiveTooltip = Tip(shift.Button.gameObject, nameof(shift.PastProtectionActiveTooltip));
            shift.OtherVisitConflictTooltip = Tip(shift.Button.gameObject, nameof(shift.OtherVisitConflictTooltip));
        }

        /// <summary>
        /// A tooltip whose text its prefab gives it: the entry keyed by the field that holds it
        /// (its dynamic text, which the code doesn't set, stays empty).
        /// </summary>
        private static Tooltip Tip(GameObject go, string key)
        {
            var tip = Add<Tooltip>(go);
            tip.LocalizedText = new UnityEngine.Localization.LocalizedString(UiTable, key);
            tip.DynamicLocalizedText = new Utils.CachedLocalizedString();
            return tip;
        }

        /// <summary>
        /// The overview, hidden until shown, with its train list, shown (no code shows it), whose
        /// rows are copies of a row prefab (its texts let a click through).
        /// </summary>
        private static OverviewPanel Overview(Transform parent)
        {
            var overview = AddUi<OverviewPanel>("OverviewPanel", parent, false);
            var list = overview.OverviewTrainList = AddUi<OverviewTrainList>("OverviewTrainList", overview.transform);
            list.TrainItem = WirePrefab(Prefab("TrainItem", typeof(RectTransform), typeof(OverviewTrainItem))).GetComponent<OverviewTrainItem>();
            PassClicks(list.TrainItem.gameObject);
            return overview;
        }

        /// <summary>
        /// The overview's upcoming trains, beside its list (left of the list's rows): their three
        /// slots are copies of the list's row prefab, one below another. The overview lies over the
        /// detail panel's own buttons.
        /// </summary>
        private static void UpcomingTrains(OverviewPanel overview)
        {
            var upcoming = AddUi<OverviewUpcomingTrain>("OverviewUpcomingTrain", overview.transform);
            ((RectTransform)upcoming.transform).anchoredPosition = new Vector2(-180f, 0f);
            var slots = new OverviewTrainItem[3];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = UnityEngine.Object.Instantiate(overview.OverviewTrainList.TrainItem, upcoming.transform);
                slots[i].name = "NextTrain" + (i == 0 ? "" : (i + 1).ToString());
                ((RectTransform)slots[i].transform).anchoredPosition = new Vector2(0f, -100f * i);
            }
            upcoming.NextTrain = slots[0];
            upcoming.NextTrain2 = slots[1];
            upcoming.NextTrain3 = slots[2];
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
            boardCamera.MoveSpeedMinZoom = 6000f;
            boardCamera.MoveSpeedMaxZoom = 60000f;
            Add<Physics2DRaycaster>(camera.gameObject);
            var grid = Add<GameGrid>("GameGrid", controllers.transform);
            grid.gameObject.layer = LayerMask.NameToLayer("BuildGrid");
            grid.transform.localPosition = new Vector3(0f, 0f, 1f);
            Add<GameBoard>("GameBoard", controllers.transform).StationSignPrefab = StationSignPrefab();
            PostProcessing(controllers.transform);

            Canvas canvas = UiCanvas("Canvas", controllers.transform);
            var detailPanel = AddUi<DetailPanel>("DetailPanel", canvas.transform);
            detailPanel.TrainDetail = TrainDetailPanel(detailPanel.transform);
            detailPanel.OverviewPanel = Overview(detailPanel.transform);
            ((RectTransform)detailPanel.transform).anchoredPosition = new Vector2(560f, 0f);
            detailPanel.NodeDetailPanel = AddUi<NodeDetailPanel>("NodeDetailPanel", detailPanel.transform, false);
            detailPanel.NodeDetailPanel.CoachYardDetailPanel = CoachYardPanel(detailPanel.NodeDetailPanel.transform);
            Add<LeftPanel>(AddUi<NewContractsPanel>("NewContractsPanel", canvas.transform, false).gameObject);
            var gameButtons = AddUi<GameButtons>("GameButtons", canvas.transform);
            gameButtons.Enabled = true;
            gameButtons.BuildButton = (gameButtons.BuildButtonHolder = EditorGameButton("BuildButtonHolder", gameButtons.transform, gameButtons.BuildClicked)).Button;
            gameButtons.BuyButton = (gameButtons.BuyButtonHolder = EditorGameButton("BuyButtonHolder", gameButtons.transform, gameButtons.BuyClicked)).Button;
            gameButtons.ContractsButton = (gameButtons.ContractsButtonHolder = EditorGameButton("ContractsButtonHolder", gameButtons.transform, gameButtons.ContractsClicked)).Button;
            gameButtons.ResearchButton = (gameButtons.ResearchButtonHolder = EditorGameButton("ResearchButtonHolder", gameButtons.transform, gameButtons.ResearchClicked)).Button;
            Children(gameButtons, "BuyButtonsPanel", "SecondaryButtonsPanel");
            gameButtons.DebugPanel = AddUi<DebugPanel>("DebugPanel", canvas.transform);
            gameButtons.DebugPanel.ControlVisibilityByCanvas = true;
            Add<LeftPanel>(gameButtons.DebugPanel.gameObject).ControlVisibilityByCanvas = true;
            gameButtons.ActiveContractsPanel = AddUi<LeftPanel>("ActiveContractsPanel", canvas.transform, false);
            var activeContracts = Add<ActiveContractsPanel>(gameButtons.ActiveContractsPanel.gameObject);
            activeContracts.ReportingNumberFilterField = AddUi<TMPro.TMP_InputField>("ReportingNumberFilterField", activeContracts.transform);
            activeContracts.ReportingNumberFilterField.onValueChanged.AddListener(_ => activeContracts.FilterByNumber(activeContracts.ReportingNumberFilterField));
            foreach (string header in new[] { "HeaderNumberClicked", "HeaderTrainTypeClicked", "HeaderFromClicked", "HeaderMandatoryClicked", "HeaderToClicked", "HeaderRewardClicked", "HeaderNextClicked" })
            {
                var icon = AddUi<SortingIcon>("SortingIcon", activeContracts.transform);
                icon.transform.SetParent(Join(activeContracts, header, null, icon).transform, false);
            }
            gameButtons.BuildButtons = BuildBar(gameButtons.transform);
            gameButtons.ResearchPanel = ResearchTree(gameButtons.transform);
            Add<UiHider>(canvas.gameObject);
            detailPanel.PanelTime = TimeHud(detailPanel.transform);
            var configuration = AddUi<UIConfigurationPanel>("UIConfigurationPanel", detailPanel.transform);
            detailPanel.UIConfigurationPanelGo = configuration.gameObject;
            var subtitles = AddUi<Subtitles>("Subtitles", canvas.transform);
            subtitles.Canvas = Add<Canvas>(subtitles.gameObject);
            var hints = controllers.GetComponentInChildren<HintsController>();
            hints.HintsMainButton = Place(AddUi<Button>("HintsMainButton", canvas.transform), 880f, -480f).gameObject;
            hints.HintsMainButton.GetComponent<Button>().onClick.AddListener(hints.ToggleHints);
            var pause = PauseMenu<PauseController>(controllers.transform);
            pause.SaveList = MenuUi.SaveListView(pause.transform, controllers.GetComponentInChildren<StorageController>());
            NotificationPanels(canvas.transform);
            SensorPanel(canvas.transform);
            ScoreHud(canvas.transform);
            PointsHud(canvas.transform);
            controllers.GetComponentInChildren<GameController>().HoverPanel = MenuUi.HoverPanelView(canvas.transform);
            Add<EventSystem>("EventSystem", controllers.transform);
            var colors = controllers.GetComponentInChildren<Colors>();
            colors.StationColorPool = StationColors;
            colors.StationColorRequireContrastMaterial = new bool[StationColors.Length];
            BoardTrain train = TrainPrefab();
            controllers.GetComponentInChildren<TrainSpawnController>().TrainPrefab = train;
            controllers.GetComponentInChildren<TrainRepository>().TrainPrefab = train;
            Illustrations(controllers.GetComponentInChildren<IllustrationController>());
            // The options dialog is not in the scene: the pause menu opens it from the modals' prefab.
            WireWithout(controllers, typeof(Game.Hud.Modals.ModalOptions));
            pause.SaveList.transform.SetAsLastSibling();
            BoardPrefabParts(controllers);
            HudParts(controllers);
            UpcomingTrains(detailPanel.OverviewPanel);
            detailPanel.OverviewPanel.transform.SetAsLastSibling();
            Row(-480, gameButtons.BuildButtonHolder.gameObject, gameButtons.BuyButtonHolder.gameObject, gameButtons.ContractsButtonHolder.gameObject, gameButtons.ResearchButtonHolder.gameObject,
                gameButtons.transform.Find(nameof(GameButtons.ShowContracts)).gameObject, gameButtons.transform.Find(nameof(GameButtons.ShowBuild)).gameObject);
            foreach (GameButton holder in new[] { gameButtons.BuildButtonHolder, gameButtons.BuyButtonHolder, gameButtons.ContractsButtonHolder, gameButtons.ResearchButtonHolder })
            {
                PassClicks(holder.gameObject);
            }
            PassClicks(gameButtons.ResearchPanel.gameObject);
            PassClicks(subtitles.gameObject);
            PassClicks(activeContracts.ActiveContractItem.gameObject);
            foreach (TrainDetail detail in controllers.GetComponentsInChildren<TrainDetail>(true))
            {
                detail.ControlVisibilityByCanvas = true;
            }
            ModalCanvas(controllers.GetComponentInChildren<ModalDialogUiController>(true), controllers.transform);
            foreach ((MultiTargetToggle toggle, UnityAction call) in new (MultiTargetToggle, UnityAction)[]
            {
                (configuration.StationSignColorsToggle, configuration.ToggleStationColors), (configuration.BrakingTrainAlertsToggle, configuration.ToggleBrakingTrainAlerts),
                (configuration.StoppedTrainAlertsToggle, configuration.ToggleStoppedTrainAlerts), (configuration.ArrivedTrainAlertsToggle, configuration.ToggleArrivedTrainAlerts),
                (configuration.ManualSignalRoutePreviewToggle, configuration.ToggleManualSignalRoutePreview), (configuration.ManualSignalSecurityToggle, configuration.ToggleManualSignalSecurity)
            })
            {
                toggle.onValueChanged.AddListener(_ => call());
            }
            Timeline timeline = controllers.GetComponentInChildren<Timeline>(true);
            PlatformsPage page = timeline.PlatformsPagePrefab;
            var pageToggle = Add<MultiTargetToggle>(page.gameObject);
            pageToggle.targetGraphic = Add<Image>(page.gameObject);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(pageToggle.onValueChanged, page.ShowPageClicked);
            TimeAxis(timeline, false);
            RegisterBuilders();
            RegisterCustomElements();
            TaskList(canvas.transform);
        }

        /// <summary>
        /// The tutorial's task list at the top left of the HUD, awake (no code shows it), on a canvas
        /// of its own above the HUD, whose sorting order the list raises while the pointer is over it:
        /// a row per displayed task with its description, its fulfilled icon, its sub-task panel and
        /// its skip button, and beside it, in their holder, the yes and no buttons that confirm
        /// skipping a Rush Hour level's task. A sub-task's row, a button (its background), holds its
        /// description, its state icons, its explanation in its holder and the task icon that it puts
        /// on a tagged UI element (its parts on its own canvas, hidden with the element's view); the
        /// board's task icon is registered under the address that its placeable loads.
        /// </summary>
        private static void TaskList(Transform parent)
        {
            var taskCanvas = AddUi<Canvas>("TaskPanelCanvas", parent);
            taskCanvas.overrideSorting = true;
            taskCanvas.sortingOrder = 1;
            Add<GraphicRaycaster>(taskCanvas.gameObject);
            var panel = AddUi<TaskPanel>("TaskPanel", taskCanvas.transform);
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(-760f, 400f);
            panel.TaskPanelCanvas = taskCanvas;

            GameObject uiIcon = Prefab("TaskUiIcon", typeof(RectTransform), typeof(TaskBoardIcon), typeof(TaskUiIcon));
            var ui = uiIcon.GetComponent<TaskUiIcon>();
            ui.Holder = Add<Canvas>(Part("Holder", uiIcon.transform, true));
            TaskIconParts(uiIcon.GetComponent<TaskBoardIcon>(), ui.Holder.transform);

            GameObject subRow = Prefab("SubTaskPanelItem", typeof(RectTransform), typeof(Button), typeof(SubTaskPanelItem));
            var sub = subRow.GetComponent<SubTaskPanelItem>();
            sub.NotFulfilledIconProxy = sub.NotFulfilledIcon = Part("NotFulfilledIcon", subRow.transform, true);
            sub.ExplanationHolder = Part("ExplanationHolder", subRow.transform, true);
            sub.Explanation = Add<TMPro.TextMeshProUGUI>(Part("Explanation", sub.ExplanationHolder.transform, true));
            sub.UiIconPrefab = WirePrefab(uiIcon).GetComponent<TaskUiIcon>();

            GameObject row = Prefab("TaskPanelItem", typeof(RectTransform), typeof(TaskPanelItem));
            ((RectTransform)row.transform).sizeDelta = new Vector2(300f, 90f);
            var item = row.GetComponent<TaskPanelItem>();
            item.Panel = Add<SubTaskPanel>(Child("Panel", row.transform, true, false, true));
            item.Panel.SubTaskPanelItem = WirePrefab(subRow).GetComponent<SubTaskPanelItem>();
            item.SkipTaskButton = Place(Add<Button>(Part("SkipTaskButton", row.transform, true)), 120f, 0f).gameObject;
            item.yesNoButtons = Part("yesNoButtons", row.transform, true);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(Place(Add<Button>(Part("YesClicked", item.yesNoButtons.transform, true)), 150f, 0f).onClick, item.YesClicked);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(Place(Add<Button>(Part("NoClicked", item.yesNoButtons.transform, true)), 180f, 0f).onClick, item.NoClicked);
            panel.TaskPanelItem = WirePrefab(row).GetComponent<TaskPanelItem>();
            Wire(taskCanvas.gameObject);
            PassClicks(row);
            PassClicks(subRow);

            GameObject boardIcon = Prefab("Task Icon", typeof(TaskBoardIcon));
            TaskIconParts(boardIcon.GetComponent<TaskBoardIcon>(), boardIcon.transform);
            UnityEngine.AddressableAssets.Addressables.StandInRegister("Placeables/Task Icon.prefab", WirePrefab(boardIcon));
        }

        /// <summary>
        /// A task icon's state icons (the not-fulfilled one stands for the icon that a sub-task
        /// needing action shows) and its mask holding the panel with its text, which lets a click
        /// through.
        /// </summary>
        private static void TaskIconParts(TaskBoardIcon icon, Transform parts)
        {
            icon.Fulfilled = Part("Fulfilled", parts, true);
            icon.NotFulfilledProxy = icon.NotFulfilled = Part("NotFulfilled", parts, true);
            icon.Loading = Part("Loading", parts, true);
            icon.Suspended = Part("Suspended", parts, true);
            icon.MaskTransform = (RectTransform)Part("MaskTransform", parts, true).transform;
            icon.PanelTransform = (RectTransform)Part("PanelTransform", icon.MaskTransform, true).transform;
            icon.Text = Add<TMPro.TextMeshProUGUI>(Part("Text", icon.PanelTransform, true));
            icon.Text.raycastTarget = false;
        }

        /// <summary>
        /// The post-processing: a volume whose profile holds a chromatic aberration and a
        /// vignette, and the control that switches them as the options say.
        /// </summary>
        private static void PostProcessing(Transform hub)
        {
            var control = Add<PostProcessingControl>("PostProcessing", hub);
            control.Volume = Add<UnityEngine.Rendering.Volume>(control.gameObject);
            control.Volume.sharedProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            control.Volume.sharedProfile.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ChromaticAberration>());
            control.Volume.sharedProfile.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.Vignette>());
        }

        /// <summary>
        /// A pause menu, hidden until it is shown, over the screen on a canvas of its own above the
        /// HUD and below the dialogs, where its buttons take pointer clicks.
        /// </summary>
        private static T PauseMenu<T>(Transform parent) where T : Component
        {
            Canvas canvas = UiCanvas("PauseCanvas", parent);
            canvas.sortingOrder = 5;
            var menu = AddUi<T>(typeof(T).Name, canvas.transform, false);
            var rect = (RectTransform)menu.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return menu;
        }

        /// <summary>
        /// A timeline's time axis (the station detail's and the station timetable's): six time
        /// labels, which let the pointer through, and their six lines, one for each ten minutes of
        /// an hour.
        /// </summary>
        internal static void TimeAxis(Timeline timeline, bool inPrefab)
        {
            for (int i = 0; i < 6; i++)
            {
                timeline.TimeLabels.Add(Child("TimeLabel", timeline.transform, true, true, inPrefab).AddComponent<TMPro.TextMeshProUGUI>());
                timeline.TimeLabels[i].raycastTarget = false;
                timeline.TimeLabelLines.Add((RectTransform)Child("TimeLabelLine", timeline.transform, true, true, inPrefab).transform);
            }
        }

        /// <summary>
        /// The clock at the top of the screen and its speed buttons in a row right of it, each with
        /// the call its click makes (its border lets the pointer through), and the benchmark panel,
        /// awake so that it hears the level start, with its domain's switch (one shown at a time)
        /// left of the clock.
        /// </summary>
        private static TimeInfo TimeHud(Transform parent)
        {
            var info = AddUi<TimeInfo>("PanelTime", parent);
            ((RectTransform)info.transform).anchoredPosition = new Vector2(0f, 480f);
            info.BenchmarkTimePanel = AddUi<BenchmarkTimePanel>("BenchmarkTimePanel", info.transform);
            Children(info.BenchmarkTimePanel, "SwitchBenchmarkGlobal", "SwitchBenchmarkFriends", "SwitchBenchmarkPersonal");
            foreach (Tooltip domain in new[] { info.BenchmarkTimePanel.SwitchBenchmarkGlobal, info.BenchmarkTimePanel.SwitchBenchmarkFriends, info.BenchmarkTimePanel.SwitchBenchmarkPersonal })
            {
                Place(Add<Button>(domain.gameObject), -80f, 0f);
            }
            info.PauseButton = SpeedButton("PauseButton", info.transform, 0, info.TimePauseSet);
            info.NormalButton = SpeedButton("NormalButton", info.transform, 1, info.TimeNormalSet);
            info.Fast5Button = SpeedButton("Fast5Button", info.transform, 5, info.Time5Set);
            info.Fast15Button = SpeedButton("Fast15Button", info.transform, 15, info.Time15Set);
            info.Fast25Button = SpeedButton("Fast25Button", info.transform, 25, info.Time25Set);
            return info;
        }

        private static TimeButton SpeedButton(string name, Transform parent, int multiplier, UnityAction onClick)
        {
            var button = AddUi<TimeButton>(name, parent);
            button.TimeMultiplier = multiplier;
            button.Button = Place(Add<MultiTargetButton>(button.gameObject), 80f + parent.childCount * 30f, 0f);
            button.Border = AddUi<Image>("Border", button.transform);
            button.Border.raycastTarget = false;
            button.Button.onClick.AddListener(onClick);
            Children(button, "PrimaryTooltip", "DisabledBySpeedConstraintTooltip");
            return button;
        }
    }
}
