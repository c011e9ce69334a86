/*
 * Shows a saving notice, either centred with an overlay or in the lower-right corner without one,
 * and hides it by deactivating the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class SavingIndicator : MonoBehaviour
    {
        public RectTransform RectTransform;
        public VerticalLayoutGroup VerticalLayoutGroup;
        public Image Overlay;

        public void Show(bool fullscreen)
        {
            if (fullscreen)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                VerticalLayoutGroup.padding.right = 0;
                Overlay.enabled = true;
            }
            else
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerRight;
                // Right padding copies bottom padding, so the corner notice sits the same distance
                // from both edges.
                VerticalLayoutGroup.padding.right = VerticalLayoutGroup.padding.bottom;
                Overlay.enabled = false;
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
