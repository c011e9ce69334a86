using Game;
using Game.Hud;
using Game.Hud.Detail.NodePanel;
using Game.Hud.Score;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// The HUD's score block at the top left of the screen, shown from the start (no code shows
        /// it): its content lays its holders side by side, each holding its text (the timetable or
        /// waves score; the endless score, with its unseen report badge and its cycle change, which
        /// holds the percentage and the up and down indications; the money), and only the endless
        /// score, which carries the tooltip that shows the cycle report, takes the pointer. The cycle
        /// report is a prefab with its seven lines, whose texts let the pointer through. Below the
        /// block, the score message panel, whose message takes a click (its call is in the calls
        /// table).
        /// </summary>
        private static ScoreInfo ScoreHud(Transform canvas)
        {
            var info = AddUi<ScoreInfo>("ScoreInfo", canvas);
            ((RectTransform)info.transform).anchoredPosition = new Vector2(-800f, 480f);
            info.Content = UiObject("Content", info.transform);
            Add<HorizontalLayoutGroup>(info.Content);
            info.TimetableScoreHolder = UiObject("TimetableScoreHolder", info.Content.transform);
            info.TimetableScoreText = AddUi<TextMeshProUGUI>("TimetableScoreText", info.TimetableScoreHolder.transform);
            info.EndlessScoreHolder = UiObject("EndlessScoreHolder", info.Content.transform);
            info.EndlessScoreText = AddUi<TextMeshProUGUI>("EndlessScoreText", info.EndlessScoreHolder.transform);
            info.EndlessTooltip = Add<Tooltip>(info.EndlessScoreText.gameObject);
            info.UnseenCycleReportBadge = UiObject("UnseenCycleReportBadge", info.EndlessScoreHolder.transform, false);
            info.CycleChangeHolder = UiObject("CycleChangeHolder", info.EndlessScoreHolder.transform, false);
            info.PercentualChange = AddUi<TextMeshProUGUI>("PercentualChange", info.CycleChangeHolder.transform);
            info.ChangeUpIndication = UiObject("ChangeUpIndication", info.CycleChangeHolder.transform, false);
            info.ChangeDownIndication = UiObject("ChangeDownIndication", info.CycleChangeHolder.transform, false);
            info.MoneyHolder = UiObject("MoneyHolder", info.Content.transform);
            info.MoneyText = AddUi<TextMeshProUGUI>("MoneyText", info.MoneyHolder.transform);
            PassClicks(info.Content);
            info.ScoreMessagePanel = AddUi<ScoreMessagePanel>("ScoreMessagePanel", info.transform);
            ((RectTransform)info.ScoreMessagePanel.transform).anchoredPosition = new Vector2(0f, -100f);
            info.ScoreMessagePanel.ScoreMessage = AddUi<TextMeshProUGUI>("ScoreMessage", info.ScoreMessagePanel.transform);
            GameObject report = Prefab("CycleReport", typeof(RectTransform), typeof(CycleReport));
            var cycleReport = report.GetComponent<CycleReport>();
            foreach (string line in new[] { "OperationalTurnover", "Rewards", "Penalties", "ConstructionTurnover", "Building", "Bulldozing", "Total" })
            {
                typeof(CycleReport).GetField(line).SetValue(cycleReport, PrefabChild(report, line, typeof(RectTransform), typeof(CycleReportLine)).GetComponent<CycleReportLine>());
            }
            PassClicks(WirePrefab(report));
            info.CycleReportPrefab = cycleReport;
            return info;
        }

        /// <summary>
        /// The HUD's points below the score block, shown from the start (no code shows them), their
        /// texts letting the pointer through: its content holds the research points (each number in
        /// its holder, and the slash and spacer between them) and the trains to dispatch; the wave
        /// counter's content holds the wave counter.
        /// </summary>
        private static PointsInfo PointsHud(Transform canvas)
        {
            var points = AddUi<PointsInfo>("PointsInfo", canvas);
            ((RectTransform)points.transform).anchoredPosition = new Vector2(-800f, 280f);
            points.Content = UiObject("Content", points.transform);
            points.ResearchCost = AddUi<ResearchCost>("ResearchCost", points.Content.transform);
            points.ResearchCost.Primary = Counter("Primary", points.ResearchCost.transform);
            points.ResearchCost.Slash = UiObject("Slash", points.ResearchCost.transform);
            points.ResearchCost.AlternativeSpacer = UiObject("AlternativeSpacer", points.ResearchCost.transform);
            points.ResearchCost.Secondary = Counter("Secondary", points.ResearchCost.transform);
            points.TrainsToDispatch = Counter("TrainsToDispatch", points.Content.transform);
            points.WavesCounterContent = UiObject("WavesCounterContent", points.transform);
            points.WavesCounter = Counter("WavesCounter", points.WavesCounterContent.transform);
            PassClicks(points.gameObject);
            return points;
        }

        /// <summary>
        /// A number beside its train: its holder holds the number.
        /// </summary>
        private static TrainWithNumber Counter(string name, Transform parent)
        {
            var counter = AddUi<TrainWithNumber>(name, parent);
            counter.Holder = UiObject("Holder", counter.transform);
            counter.Number = AddUi<TextMeshProUGUI>("Number", counter.Holder.transform);
            return counter;
        }
    }
}
