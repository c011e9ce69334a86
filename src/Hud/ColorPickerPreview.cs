/*
 * Shows a picked colour in a preview image and opens a colour picker modal on request. When the
 * modal returns a different colour, the preview updates, the options are saved through
 * UpdateSettings and, outside the menu, a colour-preference event is raised. Init must run before
 * a pick completes, since options is used then.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Hud.Modals;
using Game.Context;

namespace Game.Hud
{
    public class ColorPickerPreview : MonoBehaviour
    {
        public Image colorPreview;
        public Color pickedColor;

        private Modals.Options options;

        public void Init(Modals.Options options, Color initialColor)
        {
            this.options = options;
            UpdateColor(initialColor);
        }

        public void PickColor()
        {
            var modal = ModalDialogUiController.CreateCustom<ColorPickerModal>();
            modal?.Show(pickedColor, FinishColorPicking);
        }

        public void UpdateColor(Color newColor)
        {
            pickedColor = newColor;
            colorPreview.color = newColor;
        }

        private void FinishColorPicking(Color finalColor)
        {
            // An unchanged colour skips the settings update and the event.
            if (finalColor == pickedColor) return;

            UpdateColor(finalColor);
            options.UpdateSettings();
            if (Ctx.Deps.CurrentMode != GameMode.Menu)
            {
                Ctx.Deps.EventManager.TriggerColorPreferenceChanged();
            }
        }
    }
}
