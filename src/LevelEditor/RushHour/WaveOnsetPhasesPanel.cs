/*
 * Shows the wave onset phases as a bar graph alongside the phase list and the train list for the
 * selected phase. ShownPhase holds the selection. Setting it updates the train list and the graph
 * highlight, and raises WaveOnsetPhaseSelected, which returns through OnWaveOnsetPhaseSelected and
 * stops at the setter's equality check. OnShow subscribes, aligns train presence lists, shows both
 * lists, draws the graph at the end of the frame and selects phase 0. Configuration changes redraw
 * the graph and reset a selection that has fallen out of range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Hud;
using static Game.LevelStorage.LevelContent;
using UnityEngine;

namespace Game.LevelEditor.RushHour
{
    public class WaveOnsetPhasesPanel : Controller.AbstractUiView
    {
        public GraphTimeSpanInt Graph;
        public WaveOnsetPhaseTrainsList WaveOnsetPhaseTrainList;
        public WaveOnsetPhasesList WaveOnsetPhasesList;

        public Utils.CachedLocalizedString WaveOnsetPhasesGraphXDescription;
        public Utils.CachedLocalizedString WaveOnsetPhasesGraphYDescription;
        public Utils.CachedLocalizedString WaveOnsetPhases;

        /// <summary>
        /// Starts at -1 so the first show's assignment of 0 passes the setter's check. On a later
        /// show, with the selection still at 0, that assignment is skipped.
        /// </summary>
        private int shownPhase = -1;

        public int ShownPhase
        {
            get => shownPhase;
            set
            {
                // Negative values and repeats are ignored. The repeat check ends the round trip
                // through the controller's selected event back into this setter.
                if (value < 0 || value == shownPhase) return;
                shownPhase = value;
                WaveOnsetPhaseTrainList.ShownPhase = shownPhase;
                Graph.HighlightDataPoint(ShownPhase);

                Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(ShownPhase);
            }
        }

        private List<WaveOnsetPhase> waveOnsetPhases =>
            Deps.LevelController.CurrentLevel?.RushHourConfiguration.waveOnsetPhases;

        protected override void OnShow()
        {
            base.OnShow();

            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged +=
                OnPhaseConfigurationChanged;
            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseSelected += OnWaveOnsetPhaseSelected;
            // Presence lists are aligned before the lists are shown, so rows index within each
            // train's list.
            Deps.EditorController.WaveOnsetConfigController.ApplyWaveOnsetPhasesToTrains();

            WaveOnsetPhasesList.Show();
            WaveOnsetPhaseTrainList.Show();

            // The graph is drawn at the end of the frame rather than immediately.
            StartCoroutine(ShowWaveOnsetPhasesGraphLate());

            ShownPhase = 0;
        }

        protected override void OnHide()
        {
            base.OnHide();

            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged -=
                OnPhaseConfigurationChanged;
            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseSelected -= OnWaveOnsetPhaseSelected;
            WaveOnsetPhasesList.Hide();
        }

        private void OnPhaseConfigurationChanged()
        {
            // For example, removing a phase while showing index 2 of 3 gives 2 > 1, so the
            // selection falls back to 0.
            if (ShownPhase > waveOnsetPhases.Count - 1) ShownPhase = 0;

            ShowWaveOnsetPhasesGraph();
        }

        private IEnumerator ShowWaveOnsetPhasesGraphLate()
        {
            yield return new WaitForEndOfFrame();
            ShowWaveOnsetPhasesGraph();
        }

        private void ShowWaveOnsetPhasesGraph()
        {
            if (Deps.LevelController.CurrentLevel == null) return;
            // One bar per phase: its duration on x and its intensity on y.
            List<Tuple<TimeSpan, int>> dataList = new();
            foreach (var waveOnsetPhase in Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases)
                dataList.Add(new Tuple<TimeSpan, int>(waveOnsetPhase.Duration, waveOnsetPhase.intensity));

            Dictionary<DatasetMetaData, List<Tuple<TimeSpan, int>>> dataset = new()
            {
                { new DatasetMetaData(WaveOnsetPhases.GetLocalizedString(), Deps.Colors.UiSecondaryColor), dataList }
            };

            // The x axis starts at zero in one-minute steps and y runs from 0 to 100. Labels read
            // hours:minutes (1 h 30 min shows "01:30") and percent. Clicking a bar raises the
            // selected event with that bar's index.
            Graph.ShowGraph(
                dataset,
                GraphTimeSpanInt.GraphVisualType.BarGraph,
                TimeSpan.Zero,
                TimeSpan.FromMinutes(1),
                0,
                100,
                x => $"{x.Hours:D2}:{x.Minutes:D2}",
                y => $"{y}%",
                WaveOnsetPhasesGraphXDescription.GetLocalizedString(),
                WaveOnsetPhasesGraphYDescription.GetLocalizedString(),
                null, null,
                phase => { Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(phase); });
            // The highlight is applied again because the graph has just been redrawn.
            Graph.HighlightDataPoint(ShownPhase);
        }

        private void OnWaveOnsetPhaseSelected(int selectedPhase)
        {
            ShownPhase = selectedPhase;
        }

        public void ShowNextPhase()
        {
            // Wraps from the last phase to 0; for example, with 3 phases, index 2 goes to 0. The
            // setter already raised the event, and this panel's own handler ignores the repeat
            // because the value is unchanged.
            if (waveOnsetPhases.Count <= 1) return;

            if (ShownPhase == waveOnsetPhases.Count - 1)
                ShownPhase = 0;
            else
                ShownPhase++;

            Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(ShownPhase);
        }

        public void ShowPreviousPhase()
        {
            // Wraps from 0 to the last phase; reading the backing field gives the same value as
            // ShownPhase.
            if (waveOnsetPhases.Count <= 1) return;

            if (shownPhase == 0)
                ShownPhase = waveOnsetPhases.Count - 1;
            else
                ShownPhase--;

            Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(ShownPhase);
        }
    }
}
