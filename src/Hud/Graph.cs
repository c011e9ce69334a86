using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    /// <summary>
    /// Draws datasets of (x, y) values into GraphContainer, which must be laid out before ShowGraph
    /// runs. Derived graphs supply the conversions between their value types and plot units.
    /// </summary>
    public abstract class Graph<TX, TY> : MonoBehaviour
    {
        public enum GraphVisualType
        {
            /// <summary>
            /// Each value is a level line from the previous value's x (the x minimum for the first)
            /// to its own x, with its point at the line's end.
            /// </summary>
            horizontalLineGraph,
            /// <summary>
            /// Each x is a bar's width; the bars stand side by side from the x minimum, with the
            /// point on top of each bar.
            /// </summary>
            BarGraph
        }

        public RectTransform GraphContainer;
        public GraphDataPoint DataPointPrefab;
        public Image SegmentPrefab;
        public TextMeshProUGUI LabelXPrefab;
        public TextMeshProUGUI LabelYPrefab;
        public TextMeshProUGUI XAxisDescription;
        public TextMeshProUGUI YAxisDescription;
        public TextMeshProUGUI Title;
        public GraphLegend Legend;
        public int YLabelCount = 5;
        public float LineThickness = 4f;
        public float BarGap = 4f;

        private readonly List<GameObject> drawnObjects = new List<GameObject>();

        /// <summary>
        /// Per value index, the points of every dataset at that index.
        /// </summary>
        private readonly List<List<GraphDataPoint>> dataPoints = new List<List<GraphDataPoint>>();

        /// <summary>
        /// The axes span the defaults, widened to take in every value. With maxVisibleValues only
        /// that many leading values of each dataset are drawn. A click on a point reports its value
        /// index when the point prefab carries a Button.
        /// </summary>
        protected void ShowGraph(
            Dictionary<DatasetMetaData, List<Tuple<TX, TY>>> graphData,
            GraphVisualType graphVisual,
            Func<TX, float> xToFloat,
            Func<TY, float> yToFloat,
            Func<float, TX> floatToX,
            Func<float, TY> floatToY,
            TX defaultXMinimum,
            TX defaultXMaximum,
            TY defaultYMinimum,
            TY defaultYMaximum,
            Func<TX, string> getAxisLabelX,
            Func<TY, string> getAxisLabelY,
            string xAxisDescription,
            string yAxisDescription,
            string graphTitle,
            int? maxVisibleValues,
            Action<int> dataPointClickedCallback)
        {
            Clear();
            SetText(XAxisDescription, xAxisDescription);
            SetText(YAxisDescription, yAxisDescription);
            SetText(Title, graphTitle);
            if (Legend != null)
            {
                Legend.Refresh(graphData.Keys.ToList());
            }

            var xMin = xToFloat(defaultXMinimum);
            var xMax = xToFloat(defaultXMaximum);
            var yMin = yToFloat(defaultYMinimum);
            var yMax = yToFloat(defaultYMaximum);

            // Each value becomes a span (from, to, y) in plot units.
            var datasets = graphData.Select(dataset =>
            {
                var values = maxVisibleValues.HasValue ? dataset.Value.Take(maxVisibleValues.Value) : dataset.Value;
                var spans = new List<(float from, float to, float y)>();
                var previous = xMin;
                foreach (var value in values)
                {
                    var x = xToFloat(value.Item1);
                    var to = graphVisual == GraphVisualType.BarGraph ? previous + x : x;
                    spans.Add((previous, to, yToFloat(value.Item2)));
                    previous = to;
                }
                return (metaData: dataset.Key, spans);
            }).ToList();

            var allSpans = datasets.SelectMany(dataset => dataset.spans).ToList();
            if (allSpans.Count > 0)
            {
                xMin = Math.Min(xMin, allSpans.Min(span => Math.Min(span.from, span.to)));
                xMax = Math.Max(xMax, allSpans.Max(span => Math.Max(span.from, span.to)));
                yMin = Math.Min(yMin, allSpans.Min(span => span.y));
                yMax = Math.Max(yMax, allSpans.Max(span => span.y));
            }
            if (xMax <= xMin)
            {
                xMax = xMin + 1f;
            }
            if (yMax <= yMin)
            {
                yMax = yMin + 1f;
            }

            var size = GraphContainer.rect.size;
            Vector2 ToPosition(float x, float y) =>
                new Vector2((x - xMin) / (xMax - xMin) * size.x, (y - yMin) / (yMax - yMin) * size.y);

            for (var i = 0; i <= YLabelCount; i++)
            {
                var y = yMin + (yMax - yMin) * i / Math.Max(YLabelCount, 1);
                var value = floatToY(y);
                AddLabel(LabelYPrefab, new Vector2(0f, ToPosition(xMin, y).y),
                    getAxisLabelY != null ? getAxisLabelY(value) : value.ToString());
            }

            var boundaries = allSpans.SelectMany(span => new[] { span.from, span.to }).Distinct().OrderBy(x => x);
            foreach (var x in boundaries)
            {
                var value = floatToX(x);
                AddLabel(LabelXPrefab, new Vector2(ToPosition(x, yMin).x, 0f),
                    getAxisLabelX != null ? getAxisLabelX(value) : value.ToString());
            }

            foreach (var (metaData, spans) in datasets)
            {
                for (var index = 0; index < spans.Count; index++)
                {
                    var (from, to, y) = spans[index];
                    var start = ToPosition(from, y);
                    var end = ToPosition(to, y);
                    var segment = Instantiate(SegmentPrefab, GraphContainer);
                    segment.color = metaData.Color;
                    drawnObjects.Add(segment.gameObject);

                    Vector2 pointPosition;
                    if (graphVisual == GraphVisualType.BarGraph)
                    {
                        var width = Math.Max(end.x - start.x - BarGap, 1f);
                        Place(segment.rectTransform, new Vector2(start.x + BarGap / 2f, 0f), new Vector2(width, end.y), Vector2.zero);
                        pointPosition = new Vector2((start.x + end.x) / 2f, end.y);
                    }
                    else
                    {
                        Place(segment.rectTransform, new Vector2(Math.Min(start.x, end.x), start.y),
                            new Vector2(Math.Abs(end.x - start.x), LineThickness), new Vector2(0f, 0.5f));
                        pointPosition = end;
                    }

                    var point = Instantiate(DataPointPrefab, GraphContainer);
                    Place((RectTransform)point.transform, pointPosition, ((RectTransform)point.transform).sizeDelta, new Vector2(0.5f, 0.5f));
                    point.SetDefaultColor(metaData.Color);
                    drawnObjects.Add(point.gameObject);

                    var button = point.GetComponent<Button>();
                    if (button != null && dataPointClickedCallback != null)
                    {
                        var clickedIndex = index;
                        button.onClick.AddListener(() => dataPointClickedCallback(clickedIndex));
                    }

                    while (dataPoints.Count <= index)
                    {
                        dataPoints.Add(new List<GraphDataPoint>());
                    }
                    dataPoints[index].Add(point);
                }
            }
        }

        /// <summary>
        /// Highlights the points of every dataset at this value index and clears all others; an
        /// index outside the drawn values clears them all.
        /// </summary>
        public void HighlightDataPoint(int index)
        {
            for (var i = 0; i < dataPoints.Count; i++)
            {
                foreach (var point in dataPoints[i])
                {
                    if (i == index)
                    {
                        point.Highlight();
                    }
                    else
                    {
                        point.ClearHighlight();
                    }
                }
            }
        }

        private void Clear()
        {
            foreach (var drawnObject in drawnObjects)
            {
                Destroy(drawnObject);
            }
            drawnObjects.Clear();
            dataPoints.Clear();
        }

        private void AddLabel(TextMeshProUGUI prefab, Vector2 position, string text)
        {
            var label = Instantiate(prefab, GraphContainer);
            label.text = text;
            Place(label.rectTransform, position, label.rectTransform.sizeDelta, label.rectTransform.pivot);
            drawnObjects.Add(label.gameObject);
        }

        /// <summary>
        /// Positions are measured from the container's bottom-left corner.
        /// </summary>
        private static void Place(RectTransform rectTransform, Vector2 position, Vector2 size, Vector2 pivot)
        {
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.zero;
            rectTransform.pivot = pivot;
            rectTransform.sizeDelta = size;
            rectTransform.anchoredPosition = position;
        }

        private static void SetText(TextMeshProUGUI target, string text)
        {
            if (target == null)
            {
                return;
            }
            target.gameObject.SetActive(!string.IsNullOrEmpty(text));
            target.text = text ?? string.Empty;
        }
    }
}
