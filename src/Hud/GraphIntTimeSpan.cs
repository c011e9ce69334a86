/*
 * Graph with integers on X and durations on Y; ShowGraph supplies the base overload with
 * converters between those types and floats and passes every other argument through.
 */
using System;
using System.Collections.Generic;

namespace Game.Hud
{
    public class GraphIntTimeSpan : Graph<int, TimeSpan>
    {
        public void ShowGraph(
            Dictionary<DatasetMetaData, List<Tuple<int, TimeSpan>>> graphData, 
            GraphVisualType graphVisual,
            int defaultXMinimum,
            int defaultXMaximum,
            TimeSpan defaultYMinimum,
            TimeSpan defaultYMaximum,
            Func<int, string> getAxisLabelX = null, 
            Func<TimeSpan, string> getAxisLabelY = null,
            string xAxisDescription = null,
            string yAxisDescription = null,
            string graphTitle = null,
            int? maxVisibleValues = null,
            Action<int> dataPointClickedCallback = null)
        {
            // X is scaled by 100 and Y is in seconds: 250 plots as 2.5 and 90 seconds as 90;
            // reading back, 2.4999 rounds to 250 rather than truncating to 249.
            ShowGraph(graphData, graphVisual,
                integer => integer / 100f, 
                timeSpan => (float) timeSpan.TotalSeconds,
                (float integer) => (int)Math.Round(integer * 100f),
                (float timeSpan) => TimeSpan.FromSeconds(timeSpan),
                defaultXMinimum, defaultXMaximum,
                defaultYMinimum, defaultYMaximum,
                getAxisLabelX, getAxisLabelY,
                xAxisDescription, yAxisDescription,
                graphTitle, maxVisibleValues,
                dataPointClickedCallback);
        }
    }
}
