/*
 * Composes the main menu scene in code. A Controllers root carries the menu's services, and a
 * screen-space canvas under it holds the background, the MainMenu view with its panels and level
 * lists, the modal dialog, the version label, the overlays and the tooltip hover panel. Menu
 * creates the services first and passes storage, social links and the overlay down to the view
 * builders, which fill each component's fields as they create its children. Node decides whether a
 * new object belongs to the scene or to an asset. Handlers are attached as persistent calls, and
 * small helpers place each RectTransform by anchor fractions or fixed sizes.
 */
using Game;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Hud.Elements;
using Game.Hud.MainMenu;
using Game.Hud.MainMenu.Saves;
using Game.Hud.Modals;
using Game.Level;
using Game.LevelStorage;
using Game.Steam;
using InputControl;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// Entry point for the Menu scene; all of the work is in MenuUi.Menu.
        /// </summary>
        private static void BuildMenu() => MenuUi.Menu();

        /// <summary>
        /// The Menu and Loader scenes and their small builders. A node made under an asset (a
        /// prefab) is an asset too; otherwise it belongs to the scene being composed.
        /// </summary>
        internal static partial class MenuUi
        {
            /// <summary>
            /// The main menu: one Controllers root holding the menu's services and, under them,
            /// the UI canvas (every AbstractController finds its Deps by searching its parents for
            /// Controllers). The Steam workshop storage and the EventSystem are roots of their own.
            /// </summary>
            public static void Menu()
            {
                GameObject controllers = Object("Controllers");
                // Controllers is added before any child exists, so each service's Awake, which
                // runs as it is added to this active object, already finds a Controllers among its
                // parents.
                Add<Controllers>(controllers);
                Transform root = controllers.transform;

                // MenuController wakes first: its Awake makes this Controllers the current
                // Ctx.Deps, which the services and views below read in their own Awake.
                var menu = Add<MenuController>("MenuController", root);
                var camera = Add<Camera>("Main Camera", root);
                // Camera.main looks objects up by the MainCamera tag, so code that reaches the
                // camera that way finds this one.
                camera.gameObject.tag = "MainCamera";
                var colors = Add<Colors>("Colors", root);
                colors.StationColorPool = StationColors;
                // One flag per pool colour, all false by default: a pool of 8 colours gives eight
                // false entries, so the two arrays have the same length.
                colors.StationColorRequireContrastMaterial = new bool[StationColors.Length];
                Add<AnalyticsController>("AnalyticsController", root);
                var storage = Add<StorageController>("StorageController", root);
                Add<EventManager>("EventManager", root);
                Add<StationRepository>("StationRepository", root);
                var localization = Add<LocalizationController>("LocalizationController", root);
                // The UI table comes from the shared UiTable value, while the tutorial table is
                // always named "Tutorial".
                localization.UiTable = UiTable;
                localization.TutorialTable = "Tutorial";
                Add<SteamController>("SteamController", root);
                var social = Add<SocialLinks>("SocialLinks", root);
                // One object carries both EmptyInputController and InputController, side by side
                // under the root.
                GameObject input = Object("InputController", root);
                Add<EmptyInputController>(input);
                Add<InputController>(input);
                Add<CameraController>("CameraController", root);
                Add<Game.Score.WavesScore>("WavesScore", root);
                // Kept for Overlays, which fills this controller's overlay fields once the canvas
                // exists.
                var overlay = Add<OverlayController>("OverlayController", root);

                // MenuCanvas hands its CanvasScaler back through the out parameter, so
                // MenuController holds it without searching for it.
                GameObject canvas = MenuCanvas(root, out CanvasScaler scaler);
                menu.UICanvasScaler = scaler;
                // Background is the canvas's first child. Later siblings draw over earlier ones,
                // so it stays behind the menu, dialog and overlays added after it.
                Stretch(Add<Image>(Node("Background", canvas.transform)).gameObject);
                MainMenuView(canvas.transform, storage, social);
                var modals = Comp<ModalDialogUiController>("ModalDialog", canvas.transform);
                modals.ModalPrefabs = Modals();
                // The version label sits directly on the canvas, and MenuController keeps it as
                // PreviewText.
                menu.PreviewText = Label("Version", canvas.transform);
                // Overlays returns the fade image, which MenuController keeps as Overlay.
                menu.Overlay = Overlays(canvas.transform, overlay);
                // The hover panel is created last on the canvas, so among the canvas's ordinary
                // children the tooltips draw over everything else.
                HoverPanelView(canvas.transform);

                Add<SteamUGCStorageController>("SteamUGCStorageController");
                // GraphicRaycasters only receive pointer input through an EventSystem in the
                // scene; without this root, no button or input field would respond.
                Add<EventSystem>("EventSystem");
            }

            private static void MainMenuView(Transform canvas, StorageController storage, SocialLinks social)
            {
                var mainMenu = Comp<MainMenu>("MainMenu", canvas);
                // MainMenu fills the whole canvas, and every node below is its child, placed by
                // fractions of that area.
                Stretch(mainMenu.gameObject);
                Transform view = mainMenu.transform;
                mainMenu.StorageController = storage;

                // Right: the panel the buttons open; the save list (opened from a level row) on top.
                SaveList saves = SaveListView(view, storage);
                // One row asset serves all four lists and the contest tile.
                LevelListItem rowPrefab = LevelListItemPrefab();
                mainMenu.PlayNowPanel = RightPanel("PlayNowPanel", view);
                // The four lists and the contest tile all go into the scroll content, where its
                // VerticalLayoutGroup stacks them in creation order.
                Transform playNow = ScrollView(mainMenu.PlayNowPanel);
                // Bands 0 to 3 of 5. Band 0, the play-now list, is the only list built without a
                // header.
                mainMenu.PlayNowLevelsPanel = LevelListView("PlayNowLevels", playNow, 0, storage, saves, rowPrefab);
                mainMenu.WavesLevelsPanel = LevelListView("WavesLevels", playNow, 1, storage, saves, rowPrefab);
                mainMenu.EndlessLevelsPanel = LevelListView("EndlessLevels", playNow, 2, storage, saves, rowPrefab);
                mainMenu.TimetableLevelsPanel = LevelListView("TimetableLevels", playNow, 3, storage, saves, rowPrefab);
                // The contest tile takes band 4, below the four lists.
                ContestView(playNow, rowPrefab);

                // Like PlayNowPanel, these panels start inactive and take the same right-hand 70%
                // of the view, so they overlap exactly.
                mainMenu.AddLevelPanel = RightPanel("AddLevelPanel", view);
                AddLevelView(mainMenu.AddLevelPanel.transform, storage, social);
                mainMenu.CreditsPanel = RightPanel("CreditsPanel", view);
                // The save list was created before the three panels, so it would draw under them.
                // Moving it last puts it above them, and the nodes made after this line still draw
                // above it.
                saves.transform.SetAsLastSibling();

                // Left, drawn over the panels: the menu buttons (or, for a first-time player, the
                // intro choice).
                GameObject buttons = Node("MenuButtons", view);
                // The left 30% of the view, at full height.
                Area(buttons, 0, 0, 0.3f, 1);
                // Column slots 0 to 5 put the buttons at y 200, 100, 0, -100, -200 and -300 from
                // the strip's centre. Only the first four buttons are kept on MainMenu.
                mainMenu.PlayNowButton = Btn("PlayNowButton", buttons.transform, 0, mainMenu.PlayNowClicked);
                mainMenu.OptionsButton = Btn("OptionsButton", buttons.transform, 1, mainMenu.OptionsClicked);
                mainMenu.AddLevelButton = Btn("AddLevelButton", buttons.transform, 2, mainMenu.AddLevelClicked);
                mainMenu.CreditsButton = Btn("CreditsButton", buttons.transform, 3, mainMenu.CreditsClicked);
                Btn("EditorButton", buttons.transform, 4, mainMenu.EditorClicked);
                Btn("ExitButton", buttons.transform, 5, mainMenu.ExitClicked);

                GameObject firstPlay = Node("FirstPlay", view);
                // FirstPlay takes the same strip as MenuButtons, so the two groups overlap
                // exactly; MainMenu reaches them through the two arrays below.
                Area(firstPlay, 0, 0, 0.3f, 1);
                Btn("TutorialButton", firstPlay.transform, 0, mainMenu.StartTutorial);
                mainMenu.SkipIntroButton = Btn("SkipIntroButton", firstPlay.transform, 1, mainMenu.SkipToMenu);
                mainMenu.FirstPlayerObjectsDisable = new[] { buttons };
                mainMenu.FirstPlayerObjectsEnable = new[] { firstPlay };

                // Below and above the menu buttons: the news (with its item) and the discount banner.
                var news = Comp<NewsList>("NewsList", view);
                // The bottom 15% of the left strip; the discount banner below takes the top 15%,
                // from 0.85 to 1.
                Area(news.gameObject, 0, 0, 0.3f, 0.15f);
                Wire(news.gameObject);
                var discount = Comp<DiscountInfo>("DiscountInfo", view);
                Area(discount.gameObject, 0, 0.85f, 0.3f, 1);
                Wire(discount.gameObject);

                // Above the menu buttons: the social links, side by side; at the top, the story
                // banner, which links to the story's store page.
                GameObject links = Node("SocialLinks", view);
                // A thin strip across the left 30%, from 75% to 80% of the height.
                Area(links, 0, 0.75f, 0.3f, 0.8f);
                // Four equal slots, each a quarter of the strip's width.
                Slots(Btn("OpenDiscord", links.transform, -1, social.OpenDiscord), Btn("OpenTwitter", links.transform, -1, social.OpenTwitter),
                    Btn("OpenTranslations", links.transform, -1, social.OpenTranslations), Btn("OpenRailRoute", links.transform, -1, social.OpenRailRoute));

                // The banner is stretched over its node, and Area then places that node from 30%
                // to 60% across, in the top 15% of the view.
                mainMenu.StoryBanner = Btn("StoryBanner", view, -1, social.OpenRailRouteJozic).gameObject;
                Area(mainMenu.StoryBanner, 0.3f, 0.85f, 0.6f, 1);
                // These three are bare nodes with only a name and a parent; no layout is applied
                // to them here.
                mainMenu.RailRouteBanner = Node("RailRouteBanner", view);
                mainMenu.StoryWakefieldLevelItem = Node("StoryWakefieldLevelItem", view);
                mainMenu.StoryRushHourLevelItem = Node("StoryRushHourLevelItem", view);
            }

            /// <summary>
            /// A scroll view over the panel, which is its viewport: its content, as wide as the
            /// panel and as tall as what its layout group stacks, scrolls by wheel and drag.
            /// </summary>
            private static Transform ScrollView(GameObject panel)
            {
                // RectMask2D clips the content to the panel's rectangle, so rows scrolled outside
                // it are not drawn.
                Add<RectMask2D>(panel);
                var scroll = Add<ScrollRect>(panel);
                // Vertical scrolling only, because the content is always exactly as wide as the
                // panel.
                scroll.horizontal = false;
                GameObject content = Node("Content", panel.transform);
                var rect = (RectTransform)content.transform;
                // Anchored along the panel's top edge and stretched across it, with a top pivot,
                // so the content grows downwards as its height increases.
                rect.anchorMin = new Vector2(0, 1);
                rect.anchorMax = Vector2.one;
                rect.pivot = new Vector2(0.5f, 1);
                // A zero size delta makes the width exactly the panel's and the height zero until
                // the fitter sets it.
                rect.sizeDelta = Vector2.zero;
                rect.anchoredPosition = Vector2.zero;
                Add<VerticalLayoutGroup>(content);
                // The fitter sets the height to what the VerticalLayoutGroup prefers for its
                // stacked children, which gives ScrollRect something taller than the viewport to
                // scroll.
                Add<ContentSizeFitter>(content).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                scroll.content = rect;
                return content.transform;
            }

            private static GameObject RightPanel(string name, Transform view)
            {
                // Created inactive, then placed over the view's right 70% (x from 0.3 to 1) at
                // full height.
                GameObject panel = Node(name, view, false);
                Area(panel, 0.3f, 0, 1, 1);
                return panel;
            }

            /// <summary>
            /// One of the play panel's lists, which the panel's layout group stacks as tall as its rows
            /// (in band index of five until then; the fifth is the contest tile).
            /// </summary>
            private static LevelList LevelListView(string name, Transform parent, int band,
                StorageController storage, SaveList saves, LevelListItem rowPrefab)
            {
                var list = Comp<LevelList>(name, parent);
                // Band 1 of 5, for example, spans y from 1 - 2/5 = 0.6 to 1 - 1/5 = 0.8 of the
                // parent.
                Band(list.gameObject, band, 5);
                list.StorageController = storage;
                list.SaveList = saves;
                list.LevelListItemPrefab = rowPrefab;
                // Rows go into ItemList, stretched over the list; ListLayout receives both the
                // list and this container.
                list.ItemList = Node("ItemList", list.transform).transform;
                Stretch(list.ItemList.gameObject);
                ListLayout(list, list.ItemList);
                // The list's own VerticalLayoutGroup stacks its children: the header when there is
                // one, ItemList, ZeroContent and LoadingContent.
                Add<VerticalLayoutGroup>(list.gameObject);
                list.ZeroContent = Node("ZeroContent", list.transform).transform;
                list.LoadingContent = Node("LoadingContent", list.transform).transform;
                // Only bands 1 to 3 get the sortable header.
                if (band > 0)
                {
                    ListHeader(list);
                }
                return list;
            }

            /// <summary>
            /// A sorted list's header above its rows: a button per column, which passes the column's
            /// sorting icon, then the buttons that reset the order and close the list, and the name
            /// filter, which passes itself as its text changes.
            /// </summary>
            private static void ListHeader(LevelList list)
            {
                GameObject header = Node("Header", list.transform);
                // Made the first sibling, so the list's VerticalLayoutGroup puts the header above
                // the rows.
                header.transform.SetAsFirstSibling();
                Size(header, 0, 40);
                // Seven callback names. A column's index decides both its slice of the header and
                // whether it gets a sorting icon.
                string[] columns =
                {
                    nameof(LevelList.HeaderNameClicked), nameof(LevelList.HeaderDifficultyClicked), nameof(LevelList.HeaderDurationClicked),
                    nameof(LevelList.HeaderTrainsClicked), nameof(LevelList.HeaderStationsClicked), nameof(LevelList.HeaderRightClicked), nameof(LevelList.CancelClicked)
                };
                for (int i = 0; i < columns.Length; i++)
                {
                    SortingIcon icon = null;
                    // Only the first five, the sortable columns, get a SortingIcon.
                    // HeaderRightClicked and CancelClicked get none, so icon stays null for them.
                    if (i < 5)
                    {
                        // The icon is made under the header first because Join takes it as an
                        // argument before the column exists; it is moved into the column
                        // afterwards.
                        icon = Comp<SortingIcon>("SortingIcon", header.transform);
                        icon.Icon = Label("Icon", icon.transform);
                        // The icon's label takes no raycasts, so it does not catch the pointer
                        // over its column.
                        icon.Icon.raycastTarget = false;
                    }
                    GameObject column = Join(list, columns[i], null, icon).gameObject;
                    column.transform.SetParent(header.transform, false);
                    // The header is cut into columns.Length + 1 = 8 equal slices. Column 0 takes 0
                    // to 0.125, and CancelClicked (i = 6) takes 0.75 to 0.875.
                    Area(column, (float)i / (columns.Length + 1), 0, (i + 1f) / (columns.Length + 1), 1);
                    // SetParent with false keeps the icon's local layout values; the null check
                    // skips the two columns without an icon.
                    icon?.transform.SetParent(column.transform, false);
                }
                var filter = (TMP_InputField)Join(list, nameof(LevelList.FilterByName));
                filter.transform.SetParent(header.transform, false);
                // The name filter takes the eighth slice, from 7/8 to 1.
                Area(filter.gameObject, (float)columns.Length / (columns.Length + 1), 0, 1, 1);
            }

            /// <summary>
            /// The row the level lists instantiate (an asset); its buttons carry persistent calls,
            /// which Instantiate copies onto the row's copy.
            /// </summary>
            private static LevelListItem LevelListItemPrefab()
            {
                // Made as an asset, so every Node created under it takes Node's asset path and
                // becomes part of the same prefab.
                GameObject row = Prefab("LevelListItem", typeof(RectTransform));
                Size(row, 0, 160);
                var item = Add<LevelListItem>(row);
                Transform t = row.transform;
                // The main button is stretched over the whole row; the labels and actions created
                // after it draw above it.
                item.MainButton = Btn("MainButton", t, -1, item.Clicked);
                item.ItemTooltip = Tip(item.MainButton.gameObject);
                item.ImageView = View("Screenshot", item.MainButton.transform);

                item.NameRect = (RectTransform)Node("NameRect", t).transform;
                item.Name = Label("Name", item.NameRect);
                item.NameTooltip = Tip(item.Name.gameObject);
                item.CategoryText = Label("Category", t);
                item.DifficultyText = Label("Difficulty", t);
                item.Time = Node("Time", t);
                item.TimeText = Label("TimeText", item.Time.transform);
                item.Trains = Node("Trains", t);
                item.TrainsText = Label("TrainsText", item.Trains.transform);
                item.Stations = Node("Stations", t);
                item.StationsText = Label("StationsText", item.Stations.transform);

                item.ScoreHolder = Node("ScoreHolder", t);
                Transform score = item.ScoreHolder.transform;
                item.Score = Label("Score", score);
                item.LeaderboardIcon = Node("LeaderboardIcon", score);
                item.Rank = Label("Rank", score);
                item.RankTooltip = Tip(item.Rank.gameObject);
                item.Percentile = Label("Percentile", score);
                item.PercentileTooltip = Tip(item.Percentile.gameObject);
                // Join's result is moved into the score holder and shifted 80 units left of the
                // holder's centre.
                GameObject deleteScore = Join(item, nameof(item.OnScoreDeleteClicked)).gameObject;
                deleteScore.transform.SetParent(score, false);
                ((RectTransform)deleteScore.transform).anchoredPosition = new Vector2(-80, 0);

                item.AdditionalActionsRect = (RectTransform)Node("AdditionalActions", t).transform;
                // A 500 by 160 area whose position is 400 units to the right of the row's centre.
                Size(item.AdditionalActionsRect.gameObject, 500, 160);
                item.AdditionalActionsRect.anchoredPosition = new Vector2(400, 0);
                Transform actions = item.AdditionalActionsRect;
                item.PlayButton = Btn("PlayButton", actions, -1, item.StartNewClicked);
                item.ShowSavesButton = Btn("ShowSavesButton", actions, -1, item.ShowSavesClicked);
                item.LeaderboardButton = Btn("LeaderboardButton", actions, -1, item.LeaderboardClicked);
                item.EditButton = Btn("EditButton", actions, -1, item.EditClicked);
                item.DeleteButton = Btn("DeleteButton", actions, -1, item.DeleteClicked);
                // Five equal slots across the 500-unit area, 100 units each.
                Slots(item.PlayButton, item.ShowSavesButton, item.LeaderboardButton, item.EditButton, item.DeleteButton);
                // Starts inactive and covers the same area as the action buttons. Its Yes and No
                // buttons each take half of it.
                item.DeleteConfirmationContent = Node("DeleteConfirmation", actions, false);
                Stretch(item.DeleteConfirmationContent);
                Slots(Btn("DeleteYesButton", item.DeleteConfirmationContent.transform, -1, item.DeleteYesClicked),
                    Btn("DeleteNoButton", item.DeleteConfirmationContent.transform, -1, item.DeleteNoClicked));

                item.MapStartSettings = Comp<MapStartSettingsPanel>("MapStartSettings", t, false);
                // Screen.width is read when the scene is built, so the distance passed to PullOut
                // is fixed into the asset. On a 1920-pixel screen, the first term is 672.
                PullOut(item.MapStartSettings, Screen.width * 0.35f + StartSettingsOutOfView, 80f);
                item.MapStartSettings.RandomGeneratorSeed = TextInput("RandomGeneratorSeed", item.MapStartSettings.transform);
                // AddVoidPersistentListener stores a call with no argument: the handler learns
                // that the seed text changed, but the text is not passed.
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(item.MapStartSettings.RandomGeneratorSeed.onValueChanged, item.MapStartSettings.OnRandomGeneratorSeedChanged);
                // Pointer enter and exit on the play button are wired the same way, as
                // argument-less persistent calls on the events that PointerEvent returns.
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(PointerEvent(item.PlayButton.gameObject, EventTriggerType.PointerEnter), item.OnPointerEnterPlay);
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(PointerEvent(item.PlayButton.gameObject, EventTriggerType.PointerExit), item.OnPointerExitPlay);
                // Runs last, so it sees every label of the row, including inactive ones.
                PlainLabels(row);
                return item;
            }

            /// <summary>
            /// The featured contest tile: a LevelListItem copy inside; it hides itself when the live
            /// contest config cannot be downloaded.
            /// </summary>
            private static void ContestView(Transform parent, LevelListItem rowPrefab)
            {
                var contest = Comp<ContestLevelItem>("ContestLevelItem", parent);
                // Band 4 of 5, the bottom fifth (y 0 to 0.2), until the parent's layout group
                // sizes it.
                Band(contest.gameObject, 4, 5);
                Transform t = contest.transform;
                contest.TileButton = Btn("TileButton", t, -1, contest.ContestClicked);
                // The tile gets its own instance of the row asset, parented to the tile.
                contest.LevelListItem = UnityEngine.Object.Instantiate(rowPrefab, t);
                contest.ContestTitleHolder = Node("ContestTitleHolder", t);
                contest.ContestTitle = Label("ContestTitle", contest.ContestTitleHolder.transform);
                contest.ImageView = View("ContestImage", t);
                // A button with no click handler, stretched over the tile; it carries the
                // LocalizeStringEvent added next.
                contest.RandomisedIcon = Btn("RandomisedIcon", t);
                contest.RandomisedIconTooltip = Add<LocalizeStringEvent>(contest.RandomisedIcon.gameObject);
                contest.NotRandomisedIcon = Node("NotRandomisedIcon", t);
                contest.ContestTooltip = Tip(contest.TileButton.gameObject);
                contest.EndsIn = Label("EndsIn", t);
                // The ShowSavesClicked control takes the tile's right tenth.
                Area(Join(contest, nameof(contest.ShowSavesClicked)).gameObject, 0.9f, 0, 1, 1);
            }

            internal static SaveList SaveListView(Transform parent, StorageController storage)
            {
                // Inactive, and over the same right 70% as the menu panels, which is why
                // MainMenuView moves it to the end.
                var saves = Comp<SaveList>("SaveList", parent, false);
                Area(saves.gameObject, 0.3f, 0, 1, 1);
                Transform t = saves.transform;
                saves.StorageController = storage;
                saves.Title = Label("Title", t);
                saves.ItemList = Node("ItemList", t).transform;
                // The rows lie below the list's buttons.
                Area(saves.ItemList.gameObject, 0, 0, 1, 0.55f);
                ListLayout(saves, saves.ItemList);
                saves.ZeroContent = Node("ZeroContent", t).transform;
                saves.LoadingContent = Node("LoadingContent", t).transform;
                saves.NewSaveGameObject = Node("NewSave", t);
                Join(saves, nameof(SaveList.NewSave), nameof(SaveList.NewSaveGameObject), "");
                // 480 by 80, raised 300 units above the list's centre.
                Size(saves.NewSaveGameObject, 480, 80);
                ((RectTransform)saves.NewSaveGameObject.transform).anchoredPosition = new Vector2(0, 300);
                saves.DiscriminatorAppliedInfo = Node("DiscriminatorAppliedInfo", t);
                // Column slot 1 inside the discriminator info puts the clear button at y 100; the
                // cancel button in slot 0 sits at y 200 on the list itself.
                Btn("ClearDiscriminatorButton", saves.DiscriminatorAppliedInfo.transform, 1, saves.ClearDiscriminatorClicked);
                Btn("CancelButton", t, 0, saves.CancelClicked);

                // The save row asset, 120 units tall, is built like the level row and kept on the
                // list as SaveListItemPrefab.
                GameObject row = Prefab("SaveListItem", typeof(RectTransform));
                Size(row, 0, 120);
                var item = Add<SaveListItem>(row);
                // This button is not stored on the item; only its persistent click call connects
                // it.
                Btn("MainButton", row.transform, -1, item.Clicked);
                item.ImageView = View("Screenshot", row.transform);
                item.Name = Label("Name", row.transform);
                item.NameEdit = TextInput("NameEdit", row.transform);
                // Uses onEndEdit rather than onValueChanged, so NameChanged runs once, when
                // editing ends, again without the text as argument.
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(item.NameEdit.onEndEdit, item.NameChanged);
                GameObject rowActions = Node("Actions", row.transform);
                // A 240 by 120 area, 400 units right of centre, holding Rename and Delete in two
                // 120-unit slots.
                Size(rowActions, 240, 120);
                ((RectTransform)rowActions.transform).anchoredPosition = new Vector2(400, 0);
                Slots(Btn("RenameButton", rowActions.transform, -1, item.RenameClicked), Btn("DeleteButton", rowActions.transform, -1, item.DeleteClicked));
                item.InGameTime = Label("InGameTime", row.transform);
                item.LastWriteTime = Label("LastWriteTime", row.transform);
                PlainLabels(row);
                saves.SaveListItemPrefab = item;
                return saves;
            }

            private static void AddLevelView(Transform parent, StorageController storage, SocialLinks social)
            {
                var panel = Comp<AddCommunityLevelPanel>("AddCommunityLevelPanel", parent);
                Transform t = panel.transform;
                panel.StorageController = storage;
                panel.LevelText = TextInput("LevelText", t);
                // The lambda drops the new text and calls LevelTextChanged with no argument.
                panel.LevelText.onValueChanged.AddListener(_ => panel.LevelTextChanged());
                panel.InvalidFormatMessage = Node("InvalidFormatMessage", t);
                panel.WriteFailedMessage = Node("WriteFailedMessage", t);
                panel.DuplicitySection = Node("DuplicitySection", t);
                // Slot indices run on across the three sections: Add as new is at y 200, Overwrite
                // at 100, Cancel at 0, the workshop button at -100 and the share button at -200,
                // each measured in its own section.
                Btn("AddAsNewButton", panel.DuplicitySection.transform, 0, panel.AddAsNewClicked);
                Btn("OverwriteButton", panel.DuplicitySection.transform, 1, panel.OverwriteExistingClicked);
                Btn("CancelButton", panel.DuplicitySection.transform, 2, panel.CancelClicked);
                panel.SteamSection = Node("SteamSection", t);
                Btn("OpenSteamWorkshop", panel.SteamSection.transform, 3, social.OpenSteamWorkshop);
                panel.DiscordSection = Node("DiscordSection", t);
                Btn("OpenDiscordMapsShare", panel.DiscordSection.transform, 4, social.OpenDiscordMapsShare);
                panel.DisabledSection = Node("DisabledSection", t);
            }

            /// <summary>
            /// The fade overlay (dims and blocks input while a modal is open) and the transition
            /// overlay (clear until FadeIn), both off the raycast until shown.
            /// </summary>
            private static Image Overlays(Transform canvas, OverlayController overlay)
            {
                GameObject fade = Node("FadeOverlay", canvas);
                Stretch(fade);
                // A nested Canvas with overrideSorting sorts separately from the menu canvas, so
                // the fade can be layered apart from sibling order.
                var fadeCanvas = Add<Canvas>(fade);
                fadeCanvas.overrideSorting = true;
                overlay.FadeOverlay = Add<Image>(fade);
                // Graphics under a nested Canvas are hit-tested by that Canvas's own
                // GraphicRaycaster, so the fade image needs this one to catch clicks.
                overlay.FadeOverlayRaycaster = Add<GraphicRaycaster>(fade);

                GameObject transition = Node("TransitionOverlay", canvas);
                Stretch(transition);
                overlay.TransitionOverlay = Add<Image>(transition);
                // Fully transparent and off the raycast, so until it is shown it neither hides nor
                // blocks anything.
                overlay.TransitionOverlay.color = Color.clear;
                overlay.TransitionOverlay.raycastTarget = false;
                overlay.TransitionOverlayText = Label("TransitionText", transition.transform);
                return overlay.FadeOverlay;
            }

            /// <summary>
            /// The tooltips' hover panel: its panel holds its text, which lets the pointer through,
            /// and the holder of a tooltip's own content.
            /// </summary>
            internal static HoverPanel HoverPanelView(Transform canvas)
            {
                var hover = Comp<HoverPanel>("HoverPanel", canvas);
                hover.Panel = Node("Panel", hover.transform);
                hover.Text = Label("Text", hover.Panel.transform);
                hover.Text.raycastTarget = false;
                hover.CustomContentHolder = Node("CustomContent", hover.Panel.transform);
                return hover;
            }

            private static GameObject Node(string name, Transform parent, bool active = true)
            {
                // A null parent, or a parent in a valid scene, gives a scene object through
                // UiObject. Any other parent belongs to an asset, so the child is made with Prefab
                // and attached to it.
                if (parent == null || parent.gameObject.scene.IsValid())
                {
                    return UiObject(name, parent, active);
                }
                GameObject go = Prefab(name, typeof(RectTransform));
                // The active state is set before parenting. SetParent with false keeps the new
                // RectTransform's local values instead of its world position.
                go.SetActive(active);
                go.transform.SetParent(parent, false);
                return go;
            }

            private static T Comp<T>(string name, Transform parent, bool active = true) where T : Component =>
                Add<T>(Node(name, parent, active));

            /// <summary>
            /// A tooltip whose text the code sets: its optional localized sources stay empty, as
            /// they would override that text.
            /// </summary>
            private static Tooltip Tip(GameObject go)
            {
                var tip = Add<Tooltip>(go);
                tip.LocalizedText = null;
                tip.DynamicLocalizedText = null;
                return tip;
            }

            private static TextMeshProUGUI Label(string name, Transform parent) => Comp<TextMeshProUGUI>(name, parent);

            /// <summary>
            /// A row's texts without a tooltip let a click through to the row's buttons under them.
            /// </summary>
            private static void PlainLabels(GameObject row)
            {
                foreach (TextMeshProUGUI label in row.GetComponentsInChildren<TextMeshProUGUI>(true))
                {
                    // Name, Rank and Percentile carry a Tooltip, so they keep raycasts for
                    // hovering. Category, Difficulty and the other labels turn raycasts off.
                    label.raycastTarget = label.GetComponent<Tooltip>() != null;
                }
            }

            /// <summary>
            /// A button with its image as target graphic; index places it in a column (480 x 80
            /// slots from the parent's centre downwards), -1 stretches it over the parent.
            /// </summary>
            private static MultiTargetButton Btn(string name, Transform parent, int index = -1,
                UnityEngine.Events.UnityAction onClick = null)
            {
                GameObject go = Node(name, parent);
                var image = Add<Image>(go);
                var button = Add<MultiTargetButton>(go);
                // The image is set both as the Selectable's single target graphic and as the only
                // entry of m_TargetGraphics.
                button.targetGraphic = image;
                button.m_TargetGraphics = new Graphic[] { image };
                if (index < 0)
                {
                    Stretch(go);
                }
                else
                {
                    Size(go, 480, 80);
                    ((RectTransform)go.transform).anchoredPosition = new Vector2(0, 200 - index * 100);
                }
                // With no handler, as for RandomisedIcon, the button gets no persistent call.
                if (onClick != null)
                {
                    // Stored as a persistent call on onClick, so it is serialized with the object
                    // and copied by Instantiate. UnityEditor.Events makes this builder
                    // editor-only.
                    UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, onClick);
                }
                return button;
            }

            /// <summary>
            /// Places buttons side by side in equal slots across their parent.
            /// </summary>
            private static void Slots(params MultiTargetButton[] buttons)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    // With three buttons, slot 0 spans 0 to 0.333 and slot 2 spans 0.667 to 1, all
                    // at full height. An empty call places nothing.
                    Area(buttons[i].gameObject, (float)i / buttons.Length, 0, (i + 1f) / buttons.Length, 1);
                }
            }

            private static TMP_InputField TextInput(string name, Transform parent)
            {
                GameObject go = Node(name, parent);
                var field = Add<TMP_InputField>(go);
                // The field's own image becomes its target graphic, and a child label becomes its
                // text component.
                field.targetGraphic = Add<Image>(go);
                field.textComponent = Label("Text", go.transform);
                return field;
            }

            private static ImageView View(string name, Transform parent)
            {
                var view = Comp<ImageView>(name, parent);
                GameObject image = Node("Image", view.transform);
                // The picture is a RawImage on a child object, off the raycast, with an
                // AspectRatioFitter beside it that the ImageView also keeps.
                view.Image = Add<RawImage>(image);
                view.Image.raycastTarget = false;
                view.AspectRatioFitter = Add<AspectRatioFitter>(image);
                return view;
            }

            private static GameObject MenuCanvas(Transform parent, out CanvasScaler scaler)
            {
                GameObject go = Node("Canvas", parent);
                // Overlay mode draws the canvas in screen space over the scene, without a camera.
                Add<Canvas>(go).renderMode = RenderMode.ScreenSpaceOverlay;
                scaler = Add<CanvasScaler>(go);
                Add<GraphicRaycaster>(go);
                var rect = (RectTransform)go.transform;
                // Sized and centred to the screen as it is when the scene is built.
                rect.sizeDelta = new Vector2(Screen.width, Screen.height);
                rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                return go;
            }

            private static void Stretch(GameObject go) => Area(go, 0, 0, 1, 1);

            /// <summary>
            /// Fills the given fraction of the parent (panels that sit side by side in the game are
            /// placed by their anchors).
            /// </summary>
            private static void Area(GameObject go, float xMin, float yMin, float xMax, float yMax)
            {
                // A zero size delta and position put the edges exactly on the anchors, so Area(go,
                // 0.3, 0, 1, 1) fills the right 70% at full height.
                var rect = (RectTransform)go.transform;
                rect.anchorMin = new Vector2(xMin, yMin);
                rect.anchorMax = new Vector2(xMax, yMax);
                rect.sizeDelta = Vector2.zero;
                rect.anchoredPosition = Vector2.zero;
            }

            /// <summary>
            /// Band index of count horizontal bands, from the top.
            /// </summary>
            private static void Band(GameObject go, int index, int count) =>
                Area(go, 0, 1 - (index + 1f) / count, 1, 1 - (float)index / count);

            /// <summary>
            /// Only the size delta is set; anchors and position stay as they are, so width and
            /// height are absolute only where the anchors meet in a single point.
            /// </summary>
            private static void Size(GameObject go, float width, float height) =>
                ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        }
    }
}
