// Stand-in for DOTween: DO* shortcut tweens on Transform and Component (ShortcutExtensions).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, AxisConstraint axis = AxisConstraint.None)
        {
            var tween = DOTween.To(getter, setter, endValue, duration);
            tween.plugOptions.axisConstraint = axis;
            tween.target = target;
            return tween;
        }

        private static Vector3 WithX(Vector3 v, float x) => new Vector3(x, v.y, v.z);

        private static Vector3 WithY(Vector3 v, float y) => new Vector3(v.x, y, v.z);

        private static Vector3 WithZ(Vector3 v, float z) => new Vector3(v.x, v.y, z);

        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts of this stub that take
        /// it, unlike DOTween, which rounds the tweened values to whole numbers when it is true.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return AxisTween(target, () => target.localPosition, x => target.localPosition = WithX(target.localPosition, x.x), 0, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return AxisTween(target, () => target.localPosition, x => target.localPosition = WithY(target.localPosition, x.y), 1, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration);
        }

        private static TweenerCore<Vector3, Vector3, VectorOptions> AxisTween(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration)
        {
            var current = getter();
            var end = axis == 0 ? WithX(current, endValue) : axis == 1 ? WithY(current, endValue) : WithZ(current, endValue);
            return Vector3Tween(target, getter, setter, end, duration, axis == 0 ? AxisConstraint.X : axis == 1 ? AxisConstraint.Y : AxisConstraint.Z);
        }

        private static float DeltaAngle(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }

            return delta;
        }

        /// <summary>
        /// Only Fast is handled specially here; WorldAxisAdd and LocalAxisAdd are lerped as plain
        /// euler angles like FastBeyond360 in this stub, unlike DOTween, which adds the value as a
        /// rotation around world or local axes.
        /// </summary>
        private static Vector3 RotationStep(Vector3 start, Vector3 end, float t, RotateMode mode)
        {
            if (mode == RotateMode.Fast)
            {
                return new Vector3(start.x + DeltaAngle(start.x, end.x) * t, start.y + DeltaAngle(start.y, end.y) * t, start.z + DeltaAngle(start.z, end.z) * t);
            }

            return TweenValues.Lerp(start, end, t);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var tween = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.rotation, x => target.rotation = x, endValue, duration, q => q.eulerAngles, (s, e, t) => Quaternion.Euler(RotationStep(s, e, t, mode)), TweenValues.Add);
            tween.plugOptions.rotateMode = mode;
            tween.target = target;
            return tween;
        }

        private static Tweener OffsetTween(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 amount, float duration, Func<Vector3, float, Vector3> offset)
        {
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, amount, duration, v => v, (s, a, t) => TweenValues.Add(s, offset(a, t)), null);
            tween.target = target;
            tween.easeType = Ease.Linear;
            return tween;
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return OffsetTween(target, () => target.localPosition, x => target.localPosition = x, punch, duration, (a, t) => TweenValues.Scale(a, TweenValues.Punch(t, vibrato, elasticity)));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return OffsetTween(target, () => target.localScale, x => target.localScale = x, punch, duration, (a, t) => TweenValues.Scale(a, TweenValues.Punch(t, vibrato, elasticity)));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var tween = new TweenerCore<Quaternion, Vector3, VectorOptions>(() => target.localRotation, x => target.localRotation = x, punch, duration, q => q.eulerAngles, (s, a, t) => Quaternion.Euler(TweenValues.Add(s, TweenValues.Scale(a, TweenValues.Punch(t, vibrato, elasticity)))), null);
            tween.target = target;
            tween.easeType = Ease.Linear;
            return tween;
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return target.DOShakeScale(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, randomnessMode);
        }

        /// <summary>
        /// The vibrato, randomness and randomnessMode arguments are ignored in this stub, and each
        /// frame takes a fresh random offset, unlike DOTween, which uses them to build its shake.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return OffsetTween(target, () => target.localScale, x => target.localScale = x, strength, duration, (a, t) => TweenValues.ShakeOffset(a, t, fadeOut));
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return target.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, randomnessMode);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            var tween = new TweenerCore<Quaternion, Vector3, VectorOptions>(() => target.localRotation, x => target.localRotation = x, strength, duration, q => q.eulerAngles, (s, a, t) => Quaternion.Euler(TweenValues.Add(s, TweenValues.ShakeOffset(a, t, fadeOut))), null);
            tween.target = target;
            tween.easeType = Ease.Linear;
            return tween;
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return DOTween.Complete(target, withCallbacks);
        }
    }
}
