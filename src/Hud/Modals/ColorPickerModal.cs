using System;
using UnityEngine;

namespace Game.Hud.Modals
{
    /// <summary>
    /// Returns a colour through a callback; cancelling never calls it.
    /// </summary>
    public class ColorPickerModal : AbstractModal
    {
        public CUIColorPicker colorPicker;

        private Action<Color> _onFinish;
        
        /// <summary>
        /// Finish callback is called with the picked color when it is accepted
        /// </summary>
        public void Show(Color startingColor, Action<Color> onFinish)
        {
            colorPicker.Init(startingColor);
            _onFinish = onFinish;
            Show();
        }

        public void AcceptClicked()
        {
            // onFinish is called without a null check, so Show must be given a callback.
            _onFinish(colorPicker.Color);
            Hide();
        }

        public void CancelClicked()
        {
            Hide();
        }
    }
}
