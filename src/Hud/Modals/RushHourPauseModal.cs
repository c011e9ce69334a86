/*
 * Shows a pause modal that graphs each wave's duration in the current game against a chosen
 * benchmark: global, friends or the player's own best game. The chosen domain is kept in the
 * interface controller's BestScoreDomain. Show reads it, and each of the three button methods
 * passes a fixed domain to SetBenchmarkReference. That method highlights the matching button,
 * stores the domain there and in player settings, and starts a coroutine that redraws the graph.
 * The coroutine reads the domain back through currentBenchmarkDomain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Context;
using Game.Level.Waves;
using Game.Score;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.Modals
{
    public class RushHourPauseModal : AbstractModal
    {
        public MultiTargetButton SwitchBenchmarkWorldButton;
        public MultiTargetButton SwitchBenchmarkFriendsButton;
        public MultiTargetButton SwitchBenchmarkPersonalButton;

        public GameObject BenchmarkSwitchButtons;
        public GraphIntTimeSpan WaveBenchmarksGraph;

        [Header("Localizations")]
        public CachedLocalizedString LsCurrentTime;
        public CachedLocalizedString LsBenchmarkGraphXDescription;
        public CachedLocalizedString LsBenchmarkGraphYDescription;

        /// <summary>
        /// This is read on every access, so it reflects the latest value stored by
        /// SetBenchmarkReference.
        /// </summary>
        private IWavesScore.BenchmarkDomain currentBenchmarkDomain => 
            Ctx.Deps.InterfaceController.BestScoreDomain;

        public void Show()
        {
            base.Show();
            
            SetBenchmarkReference(currentBenchmarkDomain);
        }

        public void Close()
        {
            Hide();
            // Closing this modal also closes the pause menu when that menu is shown.
            if (Ctx.Deps.GameControllers.PauseController.IsShown())
            {
                Ctx.Deps.GameControllers.PauseController.ClosePauseMenu(false);
            }
        }
        
        public void SetWorldBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.Global);
        }

        public void SetFriendsBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.Friends);
        }

        public void SetPersonalBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.OwnBestGame);
        }

        private void SetBenchmarkReference(IWavesScore.BenchmarkDomain benchmarkDomain)
        {
            // The current game compared with itself would give two identical lines, so CurrentGame
            // is mapped to OwnBestGame. A stored CurrentGame therefore highlights the personal
            // button.
            if (benchmarkDomain == IWavesScore.BenchmarkDomain.CurrentGame)
            {
                benchmarkDomain = IWavesScore.BenchmarkDomain.OwnBestGame;
            }

            // All highlights are cleared first so only the chosen button stays lit; a domain
            // outside the three cases leaves none highlighted.
            SwitchBenchmarkWorldButton.ClearHighlight();
            SwitchBenchmarkFriendsButton.ClearHighlight();
            SwitchBenchmarkPersonalButton.ClearHighlight();
            switch (benchmarkDomain)
            {
                case IWavesScore.BenchmarkDomain.Global:
                    SwitchBenchmarkWorldButton.Highlight();
                    break;
                
                case IWavesScore.BenchmarkDomain.Friends:
                    SwitchBenchmarkFriendsButton.Highlight();
                    break;
                
                case IWavesScore.BenchmarkDomain.OwnBestGame:
                    SwitchBenchmarkPersonalButton.Highlight();
                    break;
            }

            Ctx.Deps.InterfaceController.BestScoreDomain = benchmarkDomain;
            PlayerSettings.SetBenchmarkReference(benchmarkDomain);

            StartCoroutine(DrawGraphAsync());
        }

        private IEnumerator DrawGraphAsync()
        {
            yield return null;
            yield return null;
            
            var benchmarkLabel = Ctx.Deps.WavesScore.BenchmarkLabel(currentBenchmarkDomain);
            var dataCurrent = new List<Tuple<int, TimeSpan>>();
            var dataBenchmark = new List<Tuple<int, TimeSpan>>();
            // Waves 1 to 10 are sampled for both series, and a wave with no recorded duration is
            // plotted as zero.
            for (int i = 1; i <= 10; i++)
            {
                dataCurrent.Add(new Tuple<int, TimeSpan>((i), Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(IWavesScore.BenchmarkDomain.CurrentGame, i) ?? TimeSpan.Zero));
                dataBenchmark.Add(new Tuple<int, TimeSpan>((i), Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(currentBenchmarkDomain, i) ?? TimeSpan.Zero));
            }

            var dataset = new Dictionary<DatasetMetaData, List<Tuple<int, TimeSpan>>>();
            dataset.Add(new DatasetMetaData(LsCurrentTime.GetLocalizedString(), Ctx.Deps.Colors.UiSecondaryColor), dataCurrent);
            dataset.Add(new DatasetMetaData(benchmarkLabel, Ctx.Deps.Colors.UiOrange), dataBenchmark);
        
            // The x axis spans 0 to 10 and the y axis spans zero to one minute. Y labels use only
            // the Minutes and Seconds parts, e.g. 75 seconds gives 01:15, and any hours are
            // dropped from the label.
            WaveBenchmarksGraph.ShowGraph(
                dataset,
                GraphIntTimeSpan.GraphVisualType.horizontalLineGraph,
                0,
                10,
                TimeSpan.Zero,
                TimeSpan.FromMinutes(1.0),
                x => $"{x}",
                y => $"{y.Minutes:D2}:{y.Seconds:D2}",
                LsBenchmarkGraphXDescription.GetLocalizedString(),
                LsBenchmarkGraphYDescription.GetLocalizedString(),
                null,
                10
            );
        
            // Marks the wave that the running wave script is on.
            WaveBenchmarksGraph.HighlightDataPoint(WavesLevel.CurrentScript.WaveOrdinal);
        }
    }
}
