/*
 * Draws a world-space label whose background sprite and collider widen to fit its text, and which
 * can switch to a separate hover label while the pointer is over it. SetText stores both labels,
 * and the pointer handlers pass one or the other to UpdateText. Each text change starts a
 * coroutine that resizes the background once the frame has rendered.
 */
using System.Collections;
using Game.Board;
using Game.Context;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    public class TitlePanel : MonoBehaviour, Tag, IFocusable
    {
        public TextMeshPro InfoPanelText;
        public SpriteRenderer SpriteRenderer;
        public BoxCollider2D BoxCollider;

        string onHoverLabel;
        string standardLabel;

        public void Show()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The hover label is optional; when it is null, pointer enter keeps the standard text.
        /// </summary>
        public void SetText(string standardLabel, string onHoverLabel = null)
        {
            this.standardLabel = standardLabel;
            this.onHoverLabel = onHoverLabel;
            UpdateText(standardLabel);
        }

        void UpdateText(string text)
        {
            InfoPanelText.text = text;
            StartCoroutine(UpdateBackgroundSize());
        }

        IEnumerator UpdateBackgroundSize()
        {
            // Waiting for the end of the frame lets TextMeshPro lay out the new text before its
            // rendered width is measured.
            yield return new WaitForEndOfFrame();
            // Adds 60 units of padding to the rendered text width; the sprite and the collider
            // both get this width and keep their heights.
            float x = InfoPanelText.GetRenderedValues(false).x + 60;
            SpriteRenderer.size = new Vector2(x, SpriteRenderer.size.y);
            BoxCollider.size = new Vector2(x, BoxCollider.size.y);
            yield return null;
        }

        public void OnPointerEnter()
        {
            if (onHoverLabel is null)
                return;

            // Coroutines cannot be started on an inactive object, so hover changes are skipped
            // while the panel is hidden.
            if (!gameObject.activeInHierarchy)
                return;

            UpdateText(onHoverLabel);
        }

        public void OnPointerExit()
        {
            if (!gameObject.activeInHierarchy)
                return;

            UpdateText(standardLabel);
        }

        public Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }
    }
}
