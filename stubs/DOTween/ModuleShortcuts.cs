// Stand-in for DOTween: DO* shortcuts of the UI, Sprite and TextMeshPro modules (RectTransform, CanvasGroup, Graphic, SpriteRenderer, TMP_Text).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class DOTweenModuleUI
    {
        private static TweenerCore<Vector2, Vector2, VectorOptions> AnchorTween(RectTransform target, DOSetter<Vector2> setter, Vector2 endValue, float duration, AxisConstraint axis)
        {
            var tween = DOTween.To(() => target.anchoredPosition, setter, endValue, duration);
            tween.plugOptions.axisConstraint = axis;
            tween.target = target;
            return tween;
        }

        /// <summary>
        /// The snapping argument is never read by these RectTransform shortcuts in this stub,
        /// unlike DOTween, which rounds the tweened anchored position or size to whole numbers when
        /// it is true.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return AnchorTween(target, x => target.anchoredPosition = x, endValue, duration, AxisConstraint.None);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return AnchorTween(target, x => target.anchoredPosition = new Vector2(x.x, target.anchoredPosition.y), new Vector2(endValue, target.anchoredPosition.y), duration, AxisConstraint.X);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return AnchorTween(target, x => target.anchoredPosition = new Vector2(target.anchoredPosition.x, x.y), new Vector2(target.anchoredPosition.x, endValue), duration, AxisConstraint.Y);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var tween = DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var tween = DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            var tween = DOTween.To(() => target.color, x => target.color = x, endValue, duration);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            var tween = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
            tween.target = target;
            return tween;
        }
    }

    public static partial class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            var tween = DOTween.To(() => target.color, x => target.color = x, endValue, duration);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var tween = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
            tween.target = target;
            return tween;
        }
    }

    public static partial class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMPro.TMP_Text target, float endValue, float duration)
        {
            var tween = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
            tween.target = target;
            return tween;
        }
    }
}
