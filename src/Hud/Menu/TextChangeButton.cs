/*
 * While the pointer hovers over a button that is not interactable, replaces its label with
 * ChangeText and keeps the old label. Leaving the button or disabling the component restores that
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
    public class TextChangeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [TextArea] public string ChangeText = "Change it";
        public TextMeshProUGUI Text;
        public Button Button;

        private string previousText;

        public string SetLocalizedText { get => ChangeText; set => ChangeText = value; }

        private void OnDisable()
        {
            ChangeBack();
        }

        private void ChangeBack()
        {
            // previousText is null when no swap happened, so repeated exit or disable calls
            // restore at most once.
            if (Button == null || previousText == null) return;
            Text.SetText(previousText);
            previousText = null;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // An interactable button keeps its label.
            if (Button == null || Button.interactable) return;
            previousText = Text.text;
            Text.SetText(ChangeText);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ChangeBack();
        }
    }
}
