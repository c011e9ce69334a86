/*
 * Shows an on-screen virtual mouse while the PlayerInput control scheme is Gamepad, and the
 * hardware cursor otherwise, carrying the pointer position across each switch. The scheme is
 * checked on every triggered action, and Awake starts in hardware-cursor mode.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Users;
using Game.Context;

namespace InputControl
{
    [RequireComponent(typeof(PlayerInput))]
    public class PlayerInputController : MonoBehaviour
    {
        public VirtualMouseInput VirtualCursor;
        
        private PlayerInput playerInput;
        private bool wasGamepadActive;
        private bool isGamepadActive;

        private void Awake()
        {
            playerInput = GetComponent<PlayerInput>();
            playerInput.onActionTriggered += OnActionTriggered;
            playerInput.camera = Ctx.Deps.MainCamera;
            Canvas canvas = GetComponentInChildren<Canvas>();
            canvas.worldCamera = Ctx.Deps.MainCamera;
            canvas.sortingLayerName = "Over";
            // The canvas holding the virtual cursor renders through the main camera on the "Over"
            // sorting layer.
            SetCursorVisibility(false);
        }

        private void OnDestroy()
        {
            // Awake may have stopped before caching PlayerInput, so there is nothing to
            // unsubscribe.
            if (playerInput == null)
            {
                return;
            }
            playerInput.onActionTriggered -= OnActionTriggered;
        }

        private void OnActionTriggered(InputAction.CallbackContext obj)
        {
            isGamepadActive = playerInput.currentControlScheme == "Gamepad";
            // The cursor is switched only when the scheme changes, not on every action.
            if (wasGamepadActive != isGamepadActive)
            {
                SetCursorVisibility(isGamepadActive);
            }
            wasGamepadActive = isGamepadActive;
        }

        private void SetCursorVisibility(bool isGamepadActive)
        {
            if (isGamepadActive)
            {
                if (Mouse.current != null)
                {
                    ((RectTransform)VirtualCursor.transform).anchoredPosition = Mouse.current.position.ReadValue();
                }
                VirtualCursor.gameObject.SetActive(true);
                // Pairing adds the virtual mouse device to this player's input user so its clicks
                // reach the same actions.
                InputUser.PerformPairingWithDevice(VirtualCursor.virtualMouse, playerInput.user);
            }
            else
            {
                Vector2? currentPosition = null;
                if (VirtualCursor.virtualMouse != null)
                {
                    currentPosition = VirtualCursor.virtualMouse.position.ReadValue();
                }
                VirtualCursor.gameObject.SetActive(false);
                if (currentPosition.HasValue && Mouse.current != null)
                {
                    // The hardware cursor is warped to where the virtual one was, so the pointer
                    // does not jump.
                    Mouse.current.WarpCursorPosition(currentPosition.Value);
                }
            }
            Cursor.visible = !isGamepadActive;
        }
    }
}
