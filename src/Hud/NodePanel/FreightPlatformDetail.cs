using Game.Automation;
using Game.Hud.Detail.NodePanel;
using Game.Railroad;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Hud.NodePanel
{
    /// <summary>
    /// Controller for the freight train detail which is shown on the left side of the hud.
    /// </summary>
    public class FreightPlatformDetail : MonoBehaviour, INodeDetail
    {
        /// <summary>
        /// The content of the scroll area of the trains
        /// </summary>
        public GameObject TrainsContent;

        /// <summary>
        /// Text to show when there are no trains in the freight station
        /// </summary>
        public TextMeshProUGUI NoTrainsText;

        /// <summary>
        /// The area which holds the scroll of the freight trains
        /// </summary>
        public GameObject TrainsHolder;

        /// <summary>
        /// Prefab for the displaying a train
        /// </summary>
        public FreightPlatformTrainItem TrainItemPrefab;

        /// <summary>
        /// The number of trains that are stored right now
        /// </summary>
        private int trainsCount;

        /// <summary>
        /// The freight platform
        /// </summary>
        private FreightPlatform freightPlatform;

        /// <summary>
        /// Starts in the empty state, since no platform has been set yet.
        /// </summary>
        private void Awake()
        {
            NoTrainsText.gameObject.SetActive(true);
            TrainsHolder.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the train list only when the stored-train count changes. If one train is
        /// swapped for another and the count stays the same, the list is not refreshed.
        /// </summary>
        private void Update()
        {
            if (freightPlatform == null)
            {
                return;
            }

            if (freightPlatform.StoredTrains.Count == trainsCount)
            {
                return;
            }

            NoTrainsText.gameObject.SetActive(freightPlatform.StoredTrains.Count == 0);
            TrainsHolder.SetActive(freightPlatform.StoredTrains.Count > 0);
            foreach (Transform child in TrainsContent.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (Train.Train train in freightPlatform.StoredTrains)
            {
                Instantiate(TrainItemPrefab, TrainsContent.transform).Init(this, train);
            }

            trainsCount = freightPlatform.StoredTrains.Count;
        }

        /// <summary>
        /// Override the freight platform for this detail.
        /// </summary>
        /// <param name="node">The freigth platform node</param>
        public void SetNode(Node node)
        {
            // The cast throws for any node that is not a FreightPlatform.
            freightPlatform = (FreightPlatform)node;
            trainsCount = -1;
        }

        /// <summary>
        /// Show this detail.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hide this detail.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <inheritdoc />
        public void UpdateCopyPasteButtonsVisibility()
        {
            throw new System.NotImplementedException("Copy&Paste not supported by handled Node type");
        }
    }
}
