/*
 * Graph with durations on X and integers on Y; ShowGraph supplies the base overload with
 * converters between those types and floats and passes every other argument through.
 */
using System;
using System.Collections.Generic;
using Game.Hud.Detail.StationPanel;

namespace Game.Hud
{
    public class GraphTimeSpanInt : Graph<TimeSpan, int>
    {
        public void ShowGraph(
            Dictionary<DatasetMetaData, List<Tuple<TimeSpan, int>>> graphData,
            GraphVisualType graphVisual,
            TimeSpan defaultXMinimum, TimeSpan defaultXMaximum,
            int defaultYMinimum, int defaultYMaximum,
            Func<TimeSpan, string> getAxisLabelX = null, Func<int, string> getAxisLabelY = null,
            string xAxisDescription = null, string yAxisDescription = null,
            string graphTitle = null, int? maxVisibleValues = null,
            Action<int> dataPointClickedCallback = null)
        {
            // X is in seconds and Y is scaled by 100: two minutes plots at 120 and 75 at 0.75;
            // reading back rounds, so 0.7499 returns 75 rather than 74.
            ShowGraph(graphData, graphVisual,
                timeSpan => (float)timeSpan.TotalSeconds,
                intensity => intensity / 100f,
                (float totalSeconds) => TimeSpan.FromSeconds(totalSeconds),
                (float intensityPercents) => (int)Math.Round(intensityPercents * 100f),
                defaultXMinimum, defaultXMaximum,
                defaultYMinimum, defaultYMaximum,
                getAxisLabelX, getAxisLabelY,
                xAxisDescription, yAxisDescription,
                graphTitle, maxVisibleValues,
                dataPointClickedCallback);
        }
    }
}
