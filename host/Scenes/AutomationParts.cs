using System.Linq;
using System.Reflection;
using Game.Automation;
using Game.Hud.Detail;
using Game.Hud.Elements;
using Game.Hud.NodePanel;
using Game.Hud.Notification;
using TMPro;
using UIElements;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// The research detail's custom elements, loaded by their addresses: the tutorial button
        /// (its click opens the tutorial dialog) and a video, blank.
        /// </summary>
        private static void RegisterCustomElements()
        {
            GameObject play = Prefab("PlayTutorialButton", typeof(RectTransform), typeof(Button), typeof(PlayTutorialButton));
            UnityEventTools.AddPersistentListener(Place(play.GetComponent<Button>(), 0f, 0f).onClick, play.GetComponent<PlayTutorialButton>().OnButtonClick);
            Addressables.StandInRegister("CustomElements/PlayTutorialButton", WirePrefab(play));
            Addressables.StandInRegister("CustomElements/Video", WirePrefab(Prefab("Video", typeof(RectTransform), typeof(Video))));
        }

        /// <summary>
        /// The two notification panels, each with its item prefab. The side panel lies along the
        /// screen's left edge below the points, its items one under another; the central panel's
        /// single item at the top centre, below the clock's line. An item (400 by 80 units, a chosen
        /// size) is a button over its whole rectangle, whose click calls its click handler, with its
        /// main text above its status text, both letting the click through; its dismiss button, at
        /// its top right corner, dismisses it. A panel's alert sound takes no place in its list. A
        /// notification's focus is drawn by the highlight controller's prefab.
        /// </summary>
        private static readonly Vector2 NotificationSize = new Vector2(400f, 80f);

        private static void NotificationPanels(Transform canvas)
        {
            canvas.parent.GetComponentInChildren<Game.HighlightController>().HighlighterPrefab =
                WirePrefab(Prefab("Highlighter", typeof(Game.Hud.Highlighter))).GetComponent<Game.Hud.Highlighter>();
            GameObject prefab = Prefab("NotificationItem", typeof(RectTransform), typeof(NotificationItem));
            ((RectTransform)prefab.transform).sizeDelta = NotificationSize;
            var item = prefab.GetComponent<NotificationItem>();
            item.ClickButton = Add<Button>(PrefabChild(prefab, "ClickButton", typeof(RectTransform)));
            item.ClickButton.targetGraphic = Add<Image>(item.ClickButton.gameObject);
            item.ClickButton.image.rectTransform.sizeDelta = NotificationSize;
            UnityEventTools.AddPersistentListener(item.ClickButton.onClick, item.ItemClicked);
            item.MainText = NotificationText(prefab, "MainText", 15f);
            item.StatusText = NotificationText(prefab, "StatusText", -25f);
            item.DismissButton = Place(Add<Button>(PrefabChild(prefab, "DismissButton", typeof(RectTransform))), 180f, 25f).gameObject;
            UnityEventTools.AddPersistentListener(item.DismissButton.GetComponent<Button>().onClick, item.Dismiss);
            PassClicks(WirePrefab(prefab));
            NotificationPanel(AddUi<NotificationSidePanel>("NotificationSidePanel", canvas), item, new Vector2(-740f, -130f), 550f);
            NotificationPanel(AddUi<NotificationCentralPanel>("NotificationCentralPanel", canvas), item, new Vector2(0f, 380f), NotificationSize.y);
        }

        private static TextMeshProUGUI NotificationText(GameObject prefab, string name, float y)
        {
            var text = PrefabChild(prefab, name, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            text.rectTransform.anchoredPosition = new Vector2(-15f, y);
            text.rectTransform.sizeDelta = new Vector2(340f, 30f);
            return text;
        }

        private static void NotificationPanel(NotificationPanel panel, NotificationItem item, Vector2 place, float height)
        {
            panel.NotificationItemPrefab = item;
            panel.AlertAudio = Add<AudioSource>("AlertAudio", panel.transform);
            var rect = (RectTransform)panel.transform;
            rect.anchoredPosition = place;
            rect.sizeDelta = new Vector2(NotificationSize.x, height);
            Add<VerticalLayoutGroup>(panel.gameObject).spacing = 10f;
        }

        /// <summary>
        /// The sensor settings: a signal picker and a station picker, the advanced arrival
        /// settings' platform list (its rows' priorities), and the routing table
        /// (its rows, each with a station and a route picker; the rows for a new route, for
        /// the others route and for trains that finished their schedule). The route pickers of
        /// the last two are the panel's own. The node detail's copy, paste and paste-all buttons
        /// are the ones that the sensor settings and the coach yard's panel show.
        /// </summary>
        private static void SensorPanel(Transform canvas)
        {
            DetailPanel detail = canvas.GetComponentInChildren<DetailPanel>(true);
            var panel = AddUi<AutoSignalSensorDetailPanel>("AutoSignalSensorDetailPanel", detail.transform, false);
            Transform t = panel.transform;
            Game.Hud.Detail.NodePanel.NodeDetailPanel node = detail.NodeDetailPanel;
            node.CopyButton = panel.CopyButton = node.CoachYardDetailPanel.CopyButton = AddUi<MultiTargetButton>("CopyButton", node.transform);
            node.PasteButton = panel.PasteButton = node.CoachYardDetailPanel.PasteButton = AddUi<MultiTargetButton>("PasteButton", node.transform);
            node.PasteAllButton = panel.PasteAllButton = node.CoachYardDetailPanel.PasteAllButton = AddUi<MultiTargetButton>("PasteAllButton", node.transform);
            panel.SelectSemaphore = Picker("SelectSemaphore", t, SelectObject.SelectType.Semaphore, false, panel.SemaphoreSelected);
            panel.SelectStation = Picker("SelectStation", t, SelectObject.SelectType.Station, false, panel.StationSelected);
            panel.AdvancedArrivalSensorConfigPanel = UiObject("AdvancedArrivalSensorConfigPanel", t, false);
            panel.sensorPlatformConfigurationItemList = AddUi<SensorPlatformConfigurationItemList>("SensorPlatformConfigurationItemList", panel.AdvancedArrivalSensorConfigPanel.transform);
            panel.RoutingSensorDetail = UiObject("RoutingSensorDetail", t, false);
            Transform routing = panel.RoutingSensorDetail.transform;
            panel.AddRoutingItemButton = AddUi<MultiTargetButton>("AddRoutingItemButton", routing);
            UnityEventTools.AddPersistentListener(panel.AddRoutingItemButton.onClick, panel.AddRoutingItem);
            var list = AddUi<SensorRouteItemList>("RoutingSensorConfigList", routing);
            panel.RoutingSensorConfigList = list;
            list.ItemList = UiObject("ItemList", list.transform).transform;
            list.SensorRouteItemPrefab = RouteRow(Prefab("SensorRouteItem", typeof(RectTransform)), true);
            WirePrefab(list.SensorRouteItemPrefab.gameObject);
            list.NewSensorRouteItem = RouteRow(UiObject("NewSensorRouteItem", list.transform, false), false);
            list.NewSensorRouteItem.RouteItemManagingType = SensorRouteItem.RouteItemType.NewRoute;
            GameObject others = UiObject("OthersRouteItem", list.transform, false);
            panel.OtherRoute = Picker("OtherRoute", others.transform, SelectObject.SelectType.Custom, false, null,
                panel.OnOtherRouteSelect, panel.OnOtherRouteDeselect, panel.OnOtherRouteReset);
            list.OthersRouteItem = RouteRow(others, false, panel.OtherRoute);
            list.OthersRouteItem.RouteItemManagingType = SensorRouteItem.RouteItemType.OthersToRoute;
            GameObject finished = UiObject("FinishedScheduleRouteItem", list.transform, false);
            panel.FinishedScheduleRoute = Picker("FinishedScheduleRoute", finished.transform, SelectObject.SelectType.Custom, false, null,
                panel.OnFinishedScheduleRouteSelect, panel.OnFinishedScheduleRouteDeselect, panel.OnFinishedScheduleRouteReset);
            list.FinishedScheduleRouteItem = RouteRow(finished, false, panel.FinishedScheduleRoute);
            list.FinishedScheduleRouteItem.RouteItemManagingType = SensorRouteItem.RouteItemType.FinishedScheduleToRoute;
        }

        private static SensorRouteItem RouteRow(GameObject row, bool prefab, SelectObject route = null)
        {
            var item = Add<SensorRouteItem>(row);
            item.Managed = prefab;
            item.SelectStation = Picker("SelectStation", row.transform, SelectObject.SelectType.Station, prefab, item.StationSelected);
            item.SelectConnection = route ?? Picker("SelectConnection", row.transform, SelectObject.SelectType.Custom, prefab, null,
                item.OnSelectTargetConnection, item.OnDeselectTargetConnection, item.OnConnectionReset);
            item.DeleteRouteButton = Add<MultiTargetButton>(Part("DeleteRouteButton", row.transform, prefab));
            UnityEventTools.AddPersistentListener(item.DeleteRouteButton.onClick, item.RemoveRouteItem);
            item.UndoRouteOverrideButton = Add<MultiTargetButton>(Part("UndoRouteOverrideButton", row.transform, prefab));
            UnityEventTools.AddPersistentListener(item.UndoRouteOverrideButton.onClick, item.UndoOverride);
            item.UndoRouteDeletionOverrideButton = Add<MultiTargetButton>(Part("UndoRouteDeletionOverrideButton", row.transform, prefab));
            UnityEventTools.AddPersistentListener(item.UndoRouteDeletionOverrideButton.onClick, item.UndoOverride);
            return item;
        }

        /// <summary>
        /// A signal on the board carries its bulldozer, which a builder of the other signal type
        /// asks for the refund when it changes the signal's type, and the automatic signal's
        /// builder, with which its detail upgrades a manual signal in place. An arrival sensor,
        /// drawn below its track, is found on its track's cell.
        /// </summary>
        private static void BoardPrefabParts(GameObject controllers)
        {
            var board = controllers.GetComponentInChildren<Game.Board.GameBoard>();
            Add<Game.Building.Signal.SignalBulldozer>(board.SemaphorePrefab.gameObject);
            Add<Game.Building.Signal.AutoSignalBuilder>(board.SemaphorePrefab.gameObject);
            WirePrefab(board.SemaphorePrefab.gameObject);
            var arrival = (Component)typeof(Game.Board.GameBoard).GetField("ArrivalSensorPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board);
            var click = arrival.transform.Find("Click").GetComponent<BoxCollider2D>();
            click.offset = new Vector2(0f, 26f);
            click.size = new Vector2(48f, 100f);
        }

        /// <summary>
        /// The HUD's pickers report their picks to their panels (a station's picker picks a
        /// station, the visit editor's picks a platform itself); the station's colour list
        /// reports its choice, and the tunnel's length field shows what is typed in it. The station
        /// detail's timeline legend is a prefab with its four colour swatches, which the legend's
        /// tooltip, an icon of its own over the timetable button, shows on hover. A node's
        /// detail shows one of its node kinds' panels at a time; its title, a line at the top above
        /// the elements, highlights its node while the pointer is over it, as a route's row its
        /// route; its state lets a click through, and its name box shows what is typed in it. The
        /// train detail's stops stand in a column left of its elements, each stop's button on its
        /// line (its texts and lines let a click through). A left panel's close button sits at its
        /// top right, above its elements and rows.
        /// </summary>
        private static void HudParts(GameObject root)
        {
            foreach (Game.Hud.Menu.NewContractUI contract in root.GetComponentsInChildren<Game.Hud.Menu.NewContractUI>(true))
            {
                contract.SelectOrigin.Type = contract.SelectDestination.Type = SelectObject.SelectType.Station;
                UnityEventTools.AddPersistentListener(contract.SelectOrigin.OnSelection, contract.OnOriginSelected);
            }
            foreach (Game.Hud.LeftPanel.AutoContractsManagerPanel manager in root.GetComponentsInChildren<Game.Hud.LeftPanel.AutoContractsManagerPanel>(true))
            {
                manager.stationSelectorRegional.Type = SelectObject.SelectType.Station;
                UnityEventTools.AddPersistentListener(manager.stationSelectorRegional.OnSelection, manager.OnStationSelected);
            }
            foreach (Game.Hud.Detail.TrainPanel.VisitEditorPanel visit in root.GetComponentsInChildren<Game.Hud.Detail.TrainPanel.VisitEditorPanel>(true))
            {
                visit.PlatformSelector.Type = SelectObject.SelectType.Custom;
                UnityEventTools.AddPersistentListener(visit.PlatformSelector.OnCustomSelect, visit.OnPlatformSelect);
                UnityEventTools.AddPersistentListener(visit.PlatformSelector.OnCustomDeselect, visit.OnPlatformDeselect);
            }
            foreach (Game.Hud.Detail.StationPanel.StationDetail station in root.GetComponentsInChildren<Game.Hud.Detail.StationPanel.StationDetail>(true))
            {
                UnityEngine.Object.DestroyImmediate(station.TimelineLegendPrefab);
                station.TimelineLegendPrefab = WirePrefab(Prefab("TimelineLegendPrefab", typeof(RectTransform), typeof(Game.Hud.TimelineLegend)));
                var legendIcon = Add<Image>(Part("TimelineLegendTooltip", station.TimelineLegendButton.transform, false));
                legendIcon.rectTransform.sizeDelta = ((RectTransform)station.TimelineLegendButton.transform).sizeDelta;
                station.TimelineLegendTooltip = Add<Game.Hud.Tooltip>(legendIcon.gameObject);
                UnityEventTools.AddVoidPersistentListener(station.StationColorDropdown.GetComponentInChildren<TMP_Dropdown>(true).onValueChanged, station.StationColorSelected);
            }
            foreach (TunnelDetail tunnel in root.GetComponentsInChildren<TunnelDetail>(true))
            {
                tunnel.LengthField.textComponent = Add<TextMeshProUGUI>(Part("Text", tunnel.LengthField.transform, false));
            }
            foreach (Game.Hud.Detail.NodePanel.NodeDetailPanel node in root.GetComponentsInChildren<Game.Hud.Detail.NodePanel.NodeDetailPanel>(true))
            {
                node.EditBox.textComponent = Add<TextMeshProUGUI>(Part("Text", node.EditBox.transform, false));
                node.EditBox.textComponent.raycastTarget = false;
                node.Panels = new Component[] { node.AutoSemaphorePanel, node.TunnelPanel, node.TrackPanel, node.SwitchPanel, node.ManualSemaphorePanel,
                    node.AutoSignalSensorDetailPanel, node.FreightPlatformDetailPanel, node.CoachYardDetailPanel }.Select(p => p.gameObject).ToArray();
                node.State.raycastTarget = false;
                node.Title.rectTransform.anchoredPosition = new Vector2(0f, 270f);
                node.Title.rectTransform.sizeDelta = new Vector2(200f, 30f);
                Hover(node.Title.gameObject, node.TitleHoverEnter, node.TitleHoverExit);
            }
            foreach (Game.Hud.Menu.LeftPanel left in root.GetComponentsInChildren<Game.Hud.Menu.LeftPanel>(true))
            {
                ((RectTransform)left.transform.Find(nameof(left.Close))).anchoredPosition = new Vector2(330f, 270f);
            }
            foreach (Game.Hud.Detail.TrainPanel.TrainDetail train in root.GetComponentsInChildren<Game.Hud.Detail.TrainPanel.TrainDetail>(true))
            {
                ((RectTransform)train.Destinations.transform).anchoredPosition = new Vector2(-375f, 100f);
                Add<VerticalLayoutGroup>(train.Destinations.DestinationHolder.gameObject);
                Game.Hud.Destination line = train.Destinations.DestinationLinePrefab;
                ((RectTransform)line.transform).sizeDelta = new Vector2(100f, 30f);
                ((RectTransform)line.ClickButton.transform).anchoredPosition = Vector2.zero;
                line.LeftLine.raycastTarget = line.RightLine.raycastTarget = false;
                PassClicks(line.gameObject);
            }
            foreach (AutoSemaphoreDetail semaphore in root.GetComponentsInChildren<AutoSemaphoreDetail>(true))
            {
                foreach (RouteItem route in new[] { semaphore.CurrentRoute, semaphore.RouteItemPrefab })
                {
                    Hover(route.gameObject, route.FocusTrack, route.ClearFocus);
                }
            }
        }

        /// <summary>
        /// An element's trigger calls enter when the pointer enters it, exit when it leaves.
        /// </summary>
        private static void Hover(GameObject element, UnityAction enter, UnityAction exit)
        {
            UnityEventTools.AddVoidPersistentListener(PointerEvent(element, UnityEngine.EventSystems.EventTriggerType.PointerEnter), enter);
            UnityEventTools.AddVoidPersistentListener(PointerEvent(element, UnityEngine.EventSystems.EventTriggerType.PointerExit), exit);
        }

        /// <summary>
        /// A picker: it blinks while picking, its toggle shows the state, its label the pick.
        /// </summary>
        private static SelectObject Picker(string name, Transform parent, SelectObject.SelectType type, bool prefab, UnityAction selection,
            UnityAction select = null, UnityAction deselect = null, UnityAction reset = null)
        {
            GameObject go = Part(name, parent, prefab);
            var picker = Add<SelectObject>(go);
            picker.Type = type;
            picker.Blinker = Add<Blinker>(go);
            picker.ComponentButton = Add<Button>(go);
            picker.Button = Add<MultiTargetToggle>(Part("Toggle", go.transform, prefab));
            picker.Name = Add<TextMeshProUGUI>(Part("Name", go.transform, prefab));
            picker.OnSelection = Event(selection);
            picker.OnCustomSelect = Event(select);
            picker.OnCustomDeselect = Event(deselect);
            picker.OnCustomReset = Event(reset);
            return picker;
        }

        private static UnityEvent Event(UnityAction call)
        {
            var unityEvent = new UnityEvent();
            if (call != null)
            {
                UnityEventTools.AddPersistentListener(unityEvent, call);
            }
            return unityEvent;
        }

        private static GameObject Part(string name, Transform parent, bool prefab) => Child(name, parent, true, true, prefab);
    }
}
