/*
 * Hides or shows the HUD from two input actions. One toggles this object's canvas together with
 * the listed extra canvases, and the other toggles the Bottom panel. The handlers subscribe in
 * OnEnable and unsubscribe in OnDisable. Both ignore input while a text box has focus, so typing
 * the bound key into a field does not trigger them.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Hud.Panels;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Hud
{
    public class UiHider : MonoBehaviour
    {
        private Canvas canvas;
        public VisibilityPanel Bottom;
        public List<Canvas> CanvassesToHide;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
        }

        private void OnEnable()
        {
            Ctx.Deps.InputActions.UiControls.HideUi.performed += ToggleUi;
            Ctx.Deps.InputActions.UiControls.HideBottomUi.performed += ToggleBottomUi;
        }

        private void OnDisable()
        {
            Ctx.Deps.InputActions.UiControls.HideUi.performed -= ToggleUi;
            Ctx.Deps.InputActions.UiControls.HideBottomUi.performed -= ToggleBottomUi;
        }

        private void ToggleUi(InputAction.CallbackContext obj)
        {
            if(InputControl.InputController.IsInputBoxFocused())
                return;

            // This canvas alone decides the direction, and the extra canvases are forced to match
            // it.
            if (canvas.enabled)
            {
                HideUI();
            }
            else
            {
                ShowUI();
            }
        }
        
        private void ToggleBottomUi(InputAction.CallbackContext obj)
        {
            if(InputControl.InputController.IsInputBoxFocused())
                return;

            if (Bottom.IsShown())
            {
                HideBottom();
            }
            else
            {
                ShowBottom();
            }
        }
        
        public void HideUI()
        {
            // Only the Canvas components are disabled, not their GameObjects, so scripts keep
            // running and these input handlers stay subscribed.
            canvas.enabled = false;
            CanvassesToHide.ForEach(canvasToHide =>
            {
                canvasToHide.enabled = false;
            });
        }
        
        public void ShowUI()
        {
            canvas.enabled = true;
            CanvassesToHide.ForEach(canvasToHide =>
            {
                canvasToHide.enabled = true;
            });
        }
        
        public void HideBottom()
        {
            Bottom.Hide();
        }
        
        public void ShowBottom()
        {
            Bottom.Show();
        }
    }
}
