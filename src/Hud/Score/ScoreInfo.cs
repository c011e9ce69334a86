/*
 * Drives the HUD's score and money readout. On each UI update it toggles the timetable score,
 * endless score and money holders from the scoring flags of IncreasingScore and WavesScore and
 * from the wallet's economy and cheat flags, writes their texts, and hides the whole content when
 * none apply. On Economy-scored levels, level start and each cycle report refresh the endless
 * score from the wallet's latest cycle balance and compare it with the cycle before. On those
 * levels a tooltip also creates a single cycle report instance on demand. Score messages are kept
 * in a list exposed as Resume and can also be queued on ScoreMessagePanel.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.Score;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Hud.Score
{
    public class ScoreInfo : AbstractUiView
    {
        public GameObject Content;

        public IncreasingScore IncreasingScore;
        public CryptoCurrencyWallet CryptoCurrencyWallet;

        [Header("Timetable Score")]
        public GameObject TimetableScoreHolder;

        public TextMeshProUGUI TimetableScoreText;

        public ScoreMessagePanel ScoreMessagePanel;

        [Header("Endless Score")]
        public GameObject EndlessScoreHolder;

        public TextMeshProUGUI EndlessScoreText;
        public GameObject CycleChangeHolder;
        public TextMeshProUGUI PercentualChange;

        public GameObject UnseenCycleReportBadge;

        public GameObject ChangeUpIndication;
        public GameObject ChangeDownIndication;

        public Tooltip EndlessTooltip;
        public CycleReport CycleReportPrefab;

        [Header("Money")]
        public GameObject MoneyHolder;

        public TextMeshProUGUI MoneyText;

        /// <summary>
        /// Holds every message passed to AddMessage or DisplayAndAddMessage until ClearMessages;
        /// Resume joins them with newlines.
        /// </summary>
        private readonly List<string> messages = new();

        private bool somethingShown;
        /// <summary>
        /// Set at level start and true only for Economy levels; RefreshCycleScore returns at once
        /// when it is false.
        /// </summary>
        private bool computeCycleScore;
        private CycleReport instantiatedCycleReport;

        public string Resume => string.Join("\n", messages.ToArray());


        protected override void OnUiUpdate()
        {
            somethingShown = false;
            // A wallet flagged as cheated hides both score holders but leaves the money holder
            // visible.
            var walletEnabled = !CryptoCurrencyWallet.HasCheated;
            TimetableScoreHolder.gameObject.SetActive((IncreasingScore.ScoringEnabled || Deps.WavesScore.ScoringEnabled) && walletEnabled);
            EndlessScoreHolder.gameObject.SetActive(CryptoCurrencyWallet.EconomyEnabled && walletEnabled);
            MoneyHolder.gameObject.SetActive(CryptoCurrencyWallet.EconomyEnabled);

            if (IncreasingScore.ScoringEnabled)
            {
                TimetableScoreText.text = StringUtils.Score(IncreasingScore.Score);

                somethingShown = true;
            }

            if (Deps.WavesScore.ScoringEnabled)
            {
                somethingShown = true;
                // While WavesScore animates, its animated value is shown instead of the final
                // score.
                var scoreText = StringUtils.Score(Deps.WavesScore.AnimationInProgress
                    ? Deps.WavesScore.AnimatedScore
                    : Deps.WavesScore.Score);
                // An unchanged score is left as it is, so the punch does not replay every frame.
                if (TimetableScoreText.text != scoreText)
                {
                    TimetableScoreText.text = scoreText;
                    // DOComplete ends any running punch first so scales do not stack; the new
                    // punch is 10% of the current scale over 0.1 s.
                    TimetableScoreHolder.transform.DOComplete();
                    TimetableScoreHolder.transform.DOPunchScale(TimetableScoreHolder.transform.localScale * 0.1f, 0.1f, 2, 0).Play();
                }
            }

            if (CryptoCurrencyWallet.EconomyEnabled)
            {
                somethingShown = true;

                MoneyText.text = StringUtils.Money(CryptoCurrencyWallet.MoneyAmount);
            }

            // somethingShown is reset at the start of each update, so the content hides as soon as
            // no source is enabled.
            Content.gameObject.SetActive(somethingShown);
        }

        private void OnEnable()
        {
            // These subscriptions exist only while the component is enabled.
            Ctx.Deps.EventManager.CycleReportReady += CycleReportReady;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.CycleReportReady -= CycleReportReady;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
        }

        private void LevelStarted(object[] args)
        {
            // args[0] is expected to be the started Level.
            var level = (Level.Level)args[0];
            computeCycleScore = level.LevelDefinition.ScoringModel == ScoringModel.Economy;

            if (computeCycleScore)
            {
                // The tooltip asks ShowCycleReport for its content when it opens.
                EndlessTooltip.ContentProvider = ShowCycleReport;
                RefreshCycleScore();
                UnseenCycleReportBadge.SetActive(false);
            }
            else
            {
                EndlessTooltip.ContentProvider = null;
            }
        }

        private void CycleReportReady()
        {
            RefreshCycleScore();
        }

        private void RefreshCycleScore()
        {
            if (!computeCycleScore)
            {
                return;
            }

            // The badge marks that a cycle report exists; ShowCycleReport clears it once the
            // report is viewed.
            UnseenCycleReportBadge.SetActive(CryptoCurrencyWallet.CycleBalancesHistory.Count > 0);

            var currentBalance = CryptoCurrencyWallet.CycleBalancesHistory.LastOrDefault();
            // With no cycle history the endless score reads 0 and the change row is hidden.
            if (currentBalance == null)
            {
                EndlessScoreText.text = "0";
                CycleChangeHolder.SetActive(false);
                return;
            }

            var endlessScore = currentBalance.OperationalTurnover;

            // On Economy levels the timetable score text is set to the current money.
            TimetableScoreText.text = StringUtils.Money(CryptoCurrencyWallet.MoneyAmount);
            EndlessScoreText.text = StringUtils.Money(endlessScore);
            Ctx.Deps.AchievementController.UpdateStat<IntStatVal>(AchievementController.StatIdentifier.StatReachEndlessScore, IntStatVal.Of(endlessScore));

            // A change needs at least two cycles and is shown only while the economy is enabled.
            if (CryptoCurrencyWallet.EconomyEnabled && CryptoCurrencyWallet.CycleBalancesHistory.Count >= 2)
            {
                CycleChangeHolder.SetActive(true);
            }
            else
            {
                CycleChangeHolder.SetActive(false);
                return;
            }

            PercentualChange.text = StringUtils.PercentualDelta(
                CryptoCurrencyWallet.CycleBalancesHistory[CryptoCurrencyWallet.CycleBalancesHistory.Count - 2].OperationalTurnover,
                CryptoCurrencyWallet.CycleBalancesHistory.Last().OperationalTurnover);
            // change is previous minus latest, so a negative value means turnover rose: previous
            // 800 and latest 1000 give -200 and the up arrow.
            var change = CryptoCurrencyWallet.CycleBalancesHistory[CryptoCurrencyWallet.CycleBalancesHistory.Count - 2].OperationalTurnover
                       - CryptoCurrencyWallet.CycleBalancesHistory.Last().OperationalTurnover;
            if (change < 0)
            {
                ChangeUpIndication.SetActive(true);
                ChangeDownIndication.SetActive(false);
            }
            else if (change > 0)
            {
                ChangeUpIndication.SetActive(false);
                ChangeDownIndication.SetActive(true);
            }
            else
            {
                ChangeUpIndication.SetActive(false);
                ChangeDownIndication.SetActive(false);
            }
        }

        private GameObject ShowCycleReport()
        {
            // With no cycles yet this returns null, leaving the tooltip nothing to show.
            if (CryptoCurrencyWallet.CycleBalancesHistory.Count == 0) return null;

            UnseenCycleReportBadge.SetActive(false);

            if (instantiatedCycleReport == null)
            {
                // Created once with no parent, then reused for later tooltips.
                instantiatedCycleReport = Instantiate(CycleReportPrefab, null);
            }

            return instantiatedCycleReport.gameObject;
        }

        public void ClearMessages()
        {
            messages.Clear();
            ScoreMessagePanel.ClearMessages();
        }

        public void DisplayAndAddMessage(Train.Train train, string message)
        {
            messages.Add(message);
            ScoreMessagePanel.EnqueueMessage(train, message);
        }

        public void AddMessage(Train.Train train, string message)
        {
            // Records the message for Resume without queuing it on screen.
            messages.Add(message);
        }

        public void DisplayMessage(Train.Train train, string message)
        {
            // Queues the message on screen without adding it to Resume.
            ScoreMessagePanel.EnqueueMessage(train, message);
        }
    }
}
