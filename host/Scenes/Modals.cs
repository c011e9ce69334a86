using System;
using System.Collections.Generic;
using System.Linq;
using Game.Hints;
using Game.Hud;
using Game.Hud.Modals;
using Game.Hud.Score;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// A row of the hints dialog's menu: a chosen size.
        /// </summary>
        private static readonly Vector2 HintRowSize = new Vector2(300f, 40f);

        /// <summary>
        /// A modal dialog's prefab. The views in it that its code reads but never shows start
        /// awake: the leaderboard's panel, and the options view, with a colour preview and a label
        /// for each station colour; the options' widgets call UpdateSettings when they change, the
        /// volume sliders run in decibels down to silence (-80), the interface scale in percent,
        /// and the window-mode dropdown holds its two modes; a click on a colour's swatch picks the
        /// colour; the widgets and swatches stand in a row above the centre, and the key bindings'
        /// headers let a click through. An offered contract's Accept
        /// and Decline sit in its normal buttons, its Ok in its info buttons. The station
        /// timetable's timeline has its time axis. The options, the leaderboard, the upgrade's
        /// information and the refused rejection close with Esc, as with their close buttons. A
        /// dialog's texts let a click through to its buttons. A leaderboard's sort headers (the
        /// leaderboard dialog's and the wave screen's) hold their sorting icons, which they pass; a row's elements (its player name, which opens the
        /// player's profile, among them) stand on the row's band, right of the dialog's own.
        /// The wave benchmarks' graph (the Rush Hour pause's and the wave screen's) lies below the
        /// dialog's buttons, so that its labels and points leave them free; the wave screen's
        /// button that resets its benchmark override lies above its texts. The hints dialog's menu
        /// lies left of its content, its rows one under another, each a button over its whole
        /// rectangle whose icon and text let the click through; its do-not-show toggle hands its
        /// change to the hints controller.
        /// </summary>
        internal static AbstractModal ModalPrefab(Type type)
        {
            GameObject prefab = Prefab(type.Name, typeof(RectTransform), type);
            var modal = (AbstractModal)prefab.GetComponent(type);
            modal.ClosableWithEscape |= modal is ModalOptions || modal is LeaderboardModal || modal is UpgradeInstallationModal || modal is StopContractRejectionModal;
            if (modal is LeaderboardModal leaderboard)
            {
                leaderboard.LeaderboardPanel = PrefabChild(prefab, "LeaderboardPanel", typeof(RectTransform), typeof(LeaderboardPanel)).GetComponent<LeaderboardPanel>();
            }
            Options options = null;
            if (modal is ModalOptions modalOptions)
            {
                options = modalOptions.OptionsPanel = PrefabChild(prefab, "Options", typeof(RectTransform), typeof(Options)).GetComponent<Options>();
                options.ColorsStationSigns = StationColors.Select(_ => PrefabChild(options.gameObject, "ColorStationSign", typeof(RectTransform), typeof(ColorPickerPreview)).GetComponent<ColorPickerPreview>()).ToArray();
                options.ColorsStationSignsLabels = StationColors.Select(_ => PrefabChild(options.gameObject, "ColorStationSignLabel", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()).ToArray();
            }
            if (modal is HintsModal hints)
            {
                hints.CategoryMenu = PrefabChild(prefab, "CategoryMenu", typeof(RectTransform), typeof(VerticalLayoutGroup));
                var menu = (RectTransform)hints.CategoryMenu.transform;
                menu.anchoredPosition = new Vector2(-560f, 0f);
                menu.sizeDelta = new Vector2(HintRowSize.x, 400f);
                hints.CategoryMenu.GetComponent<VerticalLayoutGroup>().spacing = 10f;
            }
            WirePrefab(prefab);
            if (modal is HintsModal hintsModal)
            {
                HintMenuItem row = hintsModal.HintMenuItem;
                ((RectTransform)row.transform).sizeDelta = HintRowSize;
                var band = (RectTransform)row.Button.transform;
                band.anchorMin = Vector2.zero;
                band.anchorMax = Vector2.one;
                band.sizeDelta = Vector2.zero;
                row.Button.targetGraphic = Add<Image>(row.Button.gameObject);
                PassClicks(row.gameObject);
            }
            if (modal is OfferedContractModal offered)
            {
                foreach ((string handler, GameObject buttons) in new[] { (nameof(offered.AcceptClicked), offered.NormalButtons), (nameof(offered.DeclineClicked), offered.NormalButtons), (nameof(offered.OkClicked), offered.InfoButtons) })
                {
                    Join(offered, handler).transform.SetParent(buttons.transform, false);
                }
            }
            foreach (LeaderboardPanel panel in prefab.GetComponentsInChildren<LeaderboardPanel>(true))
            {
                foreach ((string handler, GameObject header) in new[]
                {
                    (nameof(panel.SortByPosition), panel.SortPosition), (nameof(panel.SortByPlayer), panel.SortPlayer), (nameof(panel.SortByWaveTime), panel.SortWaveTime),
                    (nameof(panel.SortByTotalTime), panel.SortTotalTime), (nameof(panel.SortByScore), panel.SortScore), (nameof(panel.SortBySeed), panel.SortSeed)
                })
                {
                    var icon = PrefabChild(header, "SortingIcon", typeof(RectTransform), typeof(SortingIcon)).GetComponent<SortingIcon>();
                    icon.Icon = PrefabChild(icon.gameObject, "Icon", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                    Join(panel, handler, header.name, icon);
                }
                LeaderboardPanelItem row = panel.LeaderboardItemPrefab;
                row.PlayerName.GetComponent<Button>().targetGraphic = row.PlayerName;
                row.PlayerName.rectTransform.sizeDelta = new Vector2(26f, 26f);
                Row(row, 375f);
            }
            foreach (GraphIntTimeSpan graph in new[] { (modal as RushHourPauseModal)?.WaveBenchmarksGraph, (modal as Game.Score.WavesScreen)?.WaveBenchmarksGraph })
            {
                if (graph != null)
                {
                    ((RectTransform)graph.transform).anchoredPosition = new Vector2(0f, -300f);
                }
            }
            if (modal is Game.Score.WavesScreen waves)
            {
                waves.ResetBenchmarkOverrideButton.transform.SetAsLastSibling();
            }
            if (modal is Game.Hud.Detail.StationPanel.StationTimetable timetable)
            {
                TimeAxis(timetable.Timeline, true);
            }
            if (options != null)
            {
                options.Fullscreen.AddOptions(new List<string> { nameof(FullScreenMode.FullScreenWindow), nameof(FullScreenMode.Windowed) });
                foreach (ColorPickerPreview swatch in options.GetComponentsInChildren<ColorPickerPreview>(true))
                {
                    Join(swatch, nameof(swatch.PickColor), nameof(swatch.colorPreview));
                }
                int place = 0;
                foreach (Selectable widget in options.GetComponentsInChildren<Selectable>(true))
                {
                    if (widget is Slider range)
                    {
                        range.minValue = range == options.UIScaleSlider ? 0 : -80;
                        range.maxValue = range == options.UIScaleSlider ? 100 : 0;
                    }
                    UnityEventBase changed = widget is Slider slider ? slider.onValueChanged : widget is Toggle toggle ? toggle.onValueChanged : (widget as TMP_Dropdown)?.onValueChanged;
                    if (changed != null && widget != options.Resolutions)
                    {
                        UnityEventTools.AddVoidPersistentListener(changed, options.UpdateSettings);
                    }
                    if (changed != null || widget.transform.parent.GetComponent<ColorPickerPreview>() != null)
                    {
                        Place(widget, -255f + place++ * 30f, 270f);
                    }
                }
                PassClicks(options.OptionsHeaderPrefab.gameObject);
            }
            PassClicks(prefab);
            return modal;
        }
    }
}
