/*
 * Shows one input action's current key in a button label and lets the player rebind it.
 * StartRebind runs an interactive rebind, and on completion RebindComplete rewrites the label,
 * which is also refreshed each time the object is enabled.
 */
using TMPro;
using UnityEngine.InputSystem;

namespace Game.Hud.Options
{
    public class KeyBindControl : UnityEngine.MonoBehaviour
    {
        public TextMeshProUGUI ButtonText;
        public InputActionReference InputAction;

        void OnEnable() => RebindComplete();

        public void StartRebind()
        {
            InputAction.action.PerformInteractiveRebinding()
                .OnMatchWaitForAnother(.1f)
                .OnComplete(operation =>
                {
                    RebindComplete();
                })
                .Start();
        }

        private void RebindComplete()
        {
            // The label comes from the binding behind the action's first control and uses
            // effectivePath, so a rebind override is shown; the device name is left out.
            var bindingIndex = InputAction.action.GetBindingIndexForControl(InputAction.action.controls[0]);
            ButtonText.text = InputControlPath.ToHumanReadableString(InputAction.action.bindings[bindingIndex].effectivePath,
                InputControlPath.HumanReadableStringOptions.OmitDevice);
        }
    }
}
