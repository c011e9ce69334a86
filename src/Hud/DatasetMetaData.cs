/*
 * Pairs a dataset's display name with its color; graph data is keyed by it and the legend shows
 * one entry per value.
 */
using Game.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Game.Hud
{
    public struct DatasetMetaData
    {
        public string Name;
        public Color Color;

        public DatasetMetaData(string datasetName, Color datasetColor)
        {
            Name = datasetName;
            Color = datasetColor;
        }
    }
}
