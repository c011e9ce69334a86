/*
 * One legend entry: shows a dataset's name and tints its indicator image with the dataset's color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class GraphLegendDatasetIdentifier : MonoBehaviour
    {
        public Image colorIndicator;
        public TextMeshProUGUI datasetNameText;

        public void SetIdentifier(string datasetName, Color graphColor)
        {
            datasetNameText.text = datasetName;
            colorIndicator.color = graphColor;
        }
    }
}
