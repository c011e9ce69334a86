/*
 * Detail sub-panel for a switch node. Awake fetches the routing input controller, and Update
 * enables the force-clear button only while that controller reports the switch can be cleared.
 * ForceFree asks the controller to clear it. SetNode casts the node to Switch, and the copy/paste
 * visibility call throws because this node type doesn't support it.
 */
using System;
using Game.Context;
using Game.Hud.NodePanel;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Detail.NodePanel
{
    public class SwitchDetail : MonoBehaviour, INodeDetail
    {
        public Button ForceClearButton;

        public Switch Switch;

        private InputControl.IRoutingInputController routingInputController;

        private void Awake()
        {
            routingInputController = Ctx.Deps.GameControllers.RoutingInputController;
        }

        public void Update()
        {
            // There is no switch until SetNode has run.
            if (Switch == null)
            {
                return;
            }

            // Without a controller the button's interactable state is left as it is.
            if (routingInputController != null)
            {
                ForceClearButton.interactable =
                    routingInputController.CanClearNode(Switch);
            }
        }

        public void ForceFree()
        {
            // Clearing needs both the switch and the controller.
            if (Switch == null ||
                routingInputController == null)
            {
                return;
            }

            routingInputController.ClearNode(Switch);
        }

        public void SetNode(Node node)
        {
            Switch = (Switch)node;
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
