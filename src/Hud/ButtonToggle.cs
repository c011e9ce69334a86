/*
 * Each frame colours the toggle's image: the highlight colour when it is on, otherwise the normal
 * or disabled colour depending on whether it is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class ButtonToggle : MonoBehaviour
    {
        public Toggle Toggle;

        void Update() {
            Toggle.image.color = Toggle.isOn ? MainControllerHolder.Current.GetColors().HighlightedColor : Toggle.interactable ? Toggle.colors.normalColor : Toggle.colors.disabledColor;
        }
    }
}
