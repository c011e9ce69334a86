/*
 * Shows or hides one accordion section's content and sets a caret glyph to match. Opening a
 * section first asks its parent accordion to close the others. Items marked ForeverOpen start open
 * and are skipped when the parent closes all sections.
 */
using TMPro;
using UnityEngine;

namespace Game.Hud {
    public class AccordionItem : MonoBehaviour {
        private const string CaretDown = "\uF0D7";
        private const string CaretUp = "\uF0D8";

        public Accordion Parent;
        public GameObject Content;
        public bool ForeverOpen;
        public TextMeshProUGUI Icon;

        private void Awake() {
            // Every item starts closed so content and caret agree, and ForeverOpen items are then
            // reopened.
            Hide();

            if (ForeverOpen)
                Show();
        }

        public void Show() {
            // CloseAll also hides this item, which is shown again just below.
            if (Parent != null)
                Parent.CloseAll();

            if (Content != null)
                Content.SetActive(true);

            Icon.text = CaretUp;
        }

        public void Hide() {
            if (Content != null)
                Content.SetActive(false);

            Icon.text = CaretDown;
        }

        public bool IsOpen() {
            // Throws if Content is unset, unlike Show, Hide and Toggle.
            return Content.gameObject.activeSelf;
        }

        public void Toggle() {
            if (Content == null)
                return;

            if (Content.activeSelf) {
                Hide();
            } else {
                Show();
            }
        }

    }
}
