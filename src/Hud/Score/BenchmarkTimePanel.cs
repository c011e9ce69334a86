/*
 * During Rush Hour levels, shows a benchmark time for the current wave and the player's running
 * difference from it. Durations for three domains (global, friends, own best game) are cached in
 * nullable fields, and FetchBenchmarkTime fills the empty ones from WavesScore and copies the one
 * matching InterfaceController.BestScoreDomain into benchmarkTimeShown. OnLevelStarted chooses the
 * domain from player settings and falls back to the first domain with data, while wave-start and
 * override events force a reload. OnUiUpdate draws the delta on each UI update and keeps retrying
 * the fetch while nothing is shown. NextBenchmarkReference cycles the domain and saves it.
 */
using System;
using static Game.Context.Ctx;
using Game.Achievements;
using Game.Context;
using Game.Controller;
using Game.Level.Waves;
using Game.Score;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Score
{
    public class BenchmarkTimePanel : AbstractUiView
    {
        [Header("Benchmark time")]
        public TextMeshProUGUI BenchmarkTimeText;

        public TextMeshProUGUI BenchmarkTimeDeltaText;

        public Color FasterThenBenchmarkColor;

        public Color SlowerThenBenchmarkColor;

        public Tooltip SwitchBenchmarkGlobal;
        public Tooltip SwitchBenchmarkFriends;
        public Tooltip SwitchBenchmarkPersonal;

        /// <summary>
        /// A null entry means not loaded yet or no data, and every FetchBenchmarkTime call tries
        /// such an entry again.
        /// </summary>
        private TimeSpan? benchmarkTimeGlobal;
        private TimeSpan? benchmarkTimeFriends;
        private TimeSpan? benchmarkTimePersonal;
        /// <summary>
        /// Copy of the cached value for the current BestScoreDomain; the delta text and colour are
        /// derived from it.
        /// </summary>
        private TimeSpan? benchmarkTimeShown;

        protected override void Awake()
        {
            base.Awake();
            SetupTooltips();
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.OnWaveStarted += RefreshBenchmarks;
            Deps.EventManager.WaveBenchmarkOverrideSet += RefreshBenchmarks;
        }

        private void SetupTooltips()
        {
            string globalTooltipLabel = Deps.WavesScore.BenchmarkLabel(IWavesScore.BenchmarkDomain.Global);
            string friendsTooltipLabel = Deps.WavesScore.BenchmarkLabel(IWavesScore.BenchmarkDomain.Friends);
            string personalTooltipLabel = Deps.WavesScore.BenchmarkLabel(IWavesScore.BenchmarkDomain.OwnBestGame);
            // Each switch tooltip gets its own domain label, then the label of the domain
            // NextBenchmarkReference moves to: global to personal, friends to global, personal to
            // friends.
            SwitchBenchmarkGlobal.LocalizationParameters = new object[] { globalTooltipLabel, personalTooltipLabel };
            SwitchBenchmarkFriends.LocalizationParameters = new object[] { friendsTooltipLabel, globalTooltipLabel };
            SwitchBenchmarkPersonal.LocalizationParameters = new object[] { personalTooltipLabel, friendsTooltipLabel };
        }

        private void OnDestroy()
        {
            // Mirrors the three subscriptions made in Awake.
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.OnWaveStarted -= RefreshBenchmarks;
            Deps.EventManager.WaveBenchmarkOverrideSet -= RefreshBenchmarks;
        }

        private void OnLevelStarted(object[] args)
        {
            // The panel appears only in Rush Hour levels not started with the RushHourTrial
            // continuation flag; every other level hides it.
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Level.ScoringModel.RushHour && Ctx.Deps.LevelController.StartSettings.ContinuationFlag != "RushHourTrial")
            {
                Show();
                Ctx.Deps.InterfaceController.BestScoreDomain = PlayerSettings.GetBenchmarkReference();
                FetchBenchmarkTime();
                // The saved domain is tried first. If it has no time for this wave, the first
                // domain with data in the order global, friends, personal replaces it, and if none
                // has data the saved domain stays.
                if (benchmarkTimeShown is null)
                {
                    if (benchmarkTimeGlobal is not null)
                    {
                        Ctx.Deps.InterfaceController.BestScoreDomain = IWavesScore.BenchmarkDomain.Global;
                    }
                    else if (benchmarkTimeFriends is not null)
                    {
                        Ctx.Deps.InterfaceController.BestScoreDomain = IWavesScore.BenchmarkDomain.Friends;
                    }
                    else if (benchmarkTimePersonal is not null)
                    {
                        Ctx.Deps.InterfaceController.BestScoreDomain = IWavesScore.BenchmarkDomain.OwnBestGame;
                    }
                }
                // Activates the matching switch and fetches again, so benchmarkTimeShown follows a
                // domain changed by the fallback.
                SetBenchmarkReference();
            }
            else
            {
                Hide();
            }
        }

        private void RefreshBenchmarks()
        {
            SetupTooltips();
            // forceReload replaces even non-null cached values, so all three are read again for
            // the current wave ordinal.
            FetchBenchmarkTime(true);
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // While WavesScore is animating, the delta text is left as it is.
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Level.ScoringModel.RushHour
             && !Deps.WavesScore.AnimationInProgress)
            {
                if (benchmarkTimeShown is not null)
                {
                    // A positive diff means behind the benchmark. With 2:30 played against 2:00,
                    // diff is 0:30, which is shown with a plus sign in the slower colour; a zero
                    // diff takes the minus branch and the faster colour.
                    TimeSpan diff = Deps.GameControllers.TimeController.RealPlayTime.Subtract(benchmarkTimeShown.Value);
                    BenchmarkTimeDeltaText.text = diff > TimeSpan.Zero ? "+" + StringUtils.TimeMMSS(diff) : "-" + StringUtils.TimeMMSS(diff.Negate());
                    BenchmarkTimeDeltaText.color = diff > TimeSpan.Zero ? SlowerThenBenchmarkColor : FasterThenBenchmarkColor;
                }
                else
                {
                    // With no benchmark yet, each update retries the fetch and shows placeholders
                    // until a value arrives.
                    FetchBenchmarkTime();
                    BenchmarkTimeDeltaText.text = "--:--";
                    BenchmarkTimeDeltaText.color = FasterThenBenchmarkColor;
                }
            }
        }

        /// <summary>
        /// Refills the null domain caches, or all of them with forceReload, for the current wave,
        /// then picks the shown value by BestScoreDomain. A domain outside the three cases leaves
        /// nothing shown and the placeholder text.
        /// </summary>
        private async void FetchBenchmarkTime(bool forceReload = false)
        {
            if (forceReload || benchmarkTimeGlobal is null)
                benchmarkTimeGlobal = Deps.WavesScore.GetBenchmarkWaveDuration(IWavesScore.BenchmarkDomain.Global, WavesLevel.CurrentScript.WaveOrdinal);

            if (forceReload || benchmarkTimeFriends is null)
                benchmarkTimeFriends = Deps.WavesScore.GetBenchmarkWaveDuration(IWavesScore.BenchmarkDomain.Friends, WavesLevel.CurrentScript.WaveOrdinal);

            if (forceReload || benchmarkTimePersonal is null)
                benchmarkTimePersonal = Deps.WavesScore.GetBenchmarkWaveDuration(
                    IWavesScore.BenchmarkDomain.OwnBestGame,
                    WavesLevel.CurrentScript.WaveOrdinal);

            switch (Ctx.Deps.InterfaceController.BestScoreDomain)
            {
                case IWavesScore.BenchmarkDomain.OwnBestGame:
                    benchmarkTimeShown = benchmarkTimePersonal;

                    break;
                case IWavesScore.BenchmarkDomain.Friends:
                    benchmarkTimeShown = benchmarkTimeFriends;

                    break;
                case IWavesScore.BenchmarkDomain.Global:
                    benchmarkTimeShown = benchmarkTimeGlobal;

                    break;
                default:
                    benchmarkTimeShown = null;
                    break;
            }

            BenchmarkTimeText.text = benchmarkTimeShown is not null ? StringUtils.TimeHHMMSS(benchmarkTimeShown.Value) : "--:--:--";
        }

        private async void SetBenchmarkReference()
        {
            // Only the switch for the current domain stays active, so clicking it moves on from
            // that domain.
            SwitchBenchmarkGlobal.gameObject.SetActive(Ctx.Deps.InterfaceController.BestScoreDomain == IWavesScore.BenchmarkDomain.Global);
            SwitchBenchmarkFriends.gameObject.SetActive(Ctx.Deps.InterfaceController.BestScoreDomain == IWavesScore.BenchmarkDomain.Friends);
            SwitchBenchmarkPersonal.gameObject.SetActive(Ctx.Deps.InterfaceController.BestScoreDomain == IWavesScore.BenchmarkDomain.OwnBestGame);
            FetchBenchmarkTime();
        }

        public void NextBenchmarkReference()
        {
            // Cycles own best to friends to global and back to own best. The result is stored on
            // InterfaceController and in PlayerSettings, which OnLevelStarted reads back.
            IWavesScore.BenchmarkDomain domain = Ctx.Deps.InterfaceController.BestScoreDomain switch
            {
                IWavesScore.BenchmarkDomain.OwnBestGame => IWavesScore.BenchmarkDomain.Friends,
                IWavesScore.BenchmarkDomain.Friends => IWavesScore.BenchmarkDomain.Global,
                IWavesScore.BenchmarkDomain.Global => IWavesScore.BenchmarkDomain.OwnBestGame
            };

            Ctx.Deps.InterfaceController.BestScoreDomain = domain;
            PlayerSettings.SetBenchmarkReference(domain);
            SetBenchmarkReference();
        }
    }
}
