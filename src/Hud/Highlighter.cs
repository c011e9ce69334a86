/*
 * Draws a pooled highlight frame around a target, using a SpriteRenderer in world space or an
 * Image over UI. Focus on an IFocusable keeps following that target, because Update reads its
 * bounds again each frame and moves the frame. Focus on fixed Bounds places the frame once. Focus
 * on a RectTransform sizes and positions the Image and remembers the enclosing view, so the frame
 * is visible only while that view is shown. Clear drops both references and returns the object to
 * its pool.
 */
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Controller;
using Pool;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class Highlighter : PooledObject
    {
        public SpriteRenderer SpriteRenderer;
        public Image Image;
        public Animator Animator;

        private Bounds bounds;

        /// <summary>
        /// Minimum frame size per axis; smaller bounds are grown to it, so a 40 by 200 target gets
        /// a 96 by 200 frame.
        /// </summary>
        private Vector2 minBoundsSize = new Vector2(96f, 96f);

        private IFocusable focusable;

        /// <summary>
        /// Null whenever the object is inactive in the hierarchy, for example after it has returned
        /// to the pool.
        /// </summary>
        public Bounds? Highlighted => gameObject.activeInHierarchy ? bounds : (Bounds?)null;

        private AbstractUiView parentUiView;

        private void Update()
        {
            if (parentUiView != null)
            {
                // Both renderers follow the view's shown state every frame, so the frame hides and
                // reappears along with its UI view.
                SpriteRenderer.enabled = parentUiView.IsShown();
                Image.enabled = parentUiView.IsShown();
            }

            if (focusable == null) return;

            UpdateBounds(focusable.GetBounds());

            Place();
        }

        public void Focus(IFocusable focusable)
        {
            this.focusable = focusable;

            UpdateBounds(focusable.GetBounds());

            // Activates the object and switches to the sprite renderer before placing it.
            Enable(false);
            Place();
        }

        public void Focus(Bounds bounds)
        {
            UpdateBounds(bounds);

            Enable(false);
            Place();
        }

        public void Focus(RectTransform uiTransform)
        {
            Enable(true);

            RectTransform rectTransform = Image.GetComponent<RectTransform>();

            rectTransform.sizeDelta = uiTransform.sizeDelta;

            Vector2 value = rectTransform.sizeDelta;

            value.x = value.x < minBoundsSize.x ? minBoundsSize.x : uiTransform.sizeDelta.x;
            value.y = value.y < minBoundsSize.y ? minBoundsSize.y : uiTransform.sizeDelta.y;

            rectTransform.sizeDelta = value;
            // The target rect's centre, in the target's own local space, becomes this object's
            // local position.
            transform.localPosition = uiTransform.rect.center;

            parentUiView = uiTransform.GetComponentInParent<AbstractUiView>();

            Animator.Play("FocusObjectHighlight");
        }

        private void Enable(bool ui)
        {
            gameObject.SetActive(true);
            // Exactly one of the two renderers is enabled: the Image for UI targets, the sprite
            // for everything else.
            SpriteRenderer.enabled = !ui;
            Image.enabled = ui;
        }

        private void UpdateBounds(Bounds bounds)
        {
            Vector2 value = bounds.size;

            value.x = value.x < minBoundsSize.x ? minBoundsSize.x : value.x;
            value.y = value.y < minBoundsSize.y ? minBoundsSize.y : value.y;

            // Only the size changes; the centre of the given bounds stays the same.
            bounds.size = value;

            this.bounds = bounds;
        }

        private void Place()
        {
            transform.position = bounds.center;

            SpriteRenderer.size = bounds.size;
            Animator.Play("FocusObjectHighlight");
        }

        public void Clear()
        {
            // Cleared before returning to the pool, so a reused instance does not keep following
            // the old target in Update.
            focusable = null;
            parentUiView = null;

            ReturnToPool();
        }
    }
}
