/*
 * Detail sub-panel for a track node, set through SetNode's cast to Track. Update writes the length
 * rounded to whole metres and the speed limit from Connection.Speeds at MaxSpeedIdx. It also
 * enables force-clear according to the routing input controller. The copy/paste visibility call
 * throws because this node type doesn't support it.
 */
using System;
using Game.Context;
using Game.Hud.NodePanel;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Detail.NodePanel
{
    public class TrackDetail : MonoBehaviour, INodeDetail
    {
        public TMPro.TextMeshProUGUI Length;

        public TMPro.TextMeshProUGUI MaxSpeed;

        public Button ForceClearButton;

        public Track Track;

        private InputControl.IRoutingInputController routingInputController;

        private void Awake()
        {
            routingInputController = Ctx.Deps.GameControllers.RoutingInputController;
        }

        public void Update()
        {
            if (Track == null)
            {
                return;
            }

            // Rounded to whole metres; for example, 123.6 is shown as "124 m".
            Length.text = $"{Math.Round(Track.Length)} m";
            // MaxSpeedIdx indexes the shared Connection.Speeds table, and the value is shown in
            // km/h.
            MaxSpeed.text = $"{Connection.Speeds[Track.MaxSpeedIdx]} kmph";

            if (routingInputController != null)
            {
                ForceClearButton.interactable =
                    routingInputController.CanClearNode(Track);
            }
        }

        public void ForceFree()
        {
            if (Track == null ||
                routingInputController == null)
            {
                return;
            }

            // Force-free is sent to the active input controller as a right click on the board
            // track rather than as a direct ClearNode call. The routing controller is only checked
            // to be present.
            Ctx.Deps.InputController.GetActiveController().TrackRightClicked(Track.BoardTrack);
        }

        public void SetNode(Node node)
        {
            Track = (Track)node;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void UpdateCopyPasteButtonsVisibility()
        {
            throw new NotImplementedException("Copy&Paste not supported by handled Node type");
        }
    }
}
