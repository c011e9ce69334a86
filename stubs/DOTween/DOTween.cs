// Stand-in for DOTween: the DOTween manager (global settings, tween registry, frame update) and DOVirtual.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
    }

    public partial class DOTween : IDOTweenInit
    {
        public static readonly string Version = "1.2.765";
        public static bool useSafeMode = true;
        public static float timeScale = 1f;
        public static float maxSmoothUnscaledTime = 0.15f;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static bool drawGizmos = true;
        public static UpdateType defaultUpdateType = UpdateType.Normal;
        public static bool defaultTimeScaleIndependent;
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultRecyclable;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod;

        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTween instance;
        private static bool initialized;

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (recycleAllByDefault.HasValue)
            {
                defaultRecyclable = recycleAllByDefault.Value;
            }

            if (useSafeMode.HasValue)
            {
                DOTween.useSafeMode = useSafeMode.Value;
            }

            if (logBehaviour.HasValue)
            {
                DOTween.logBehaviour = logBehaviour.Value;
            }

            initialized = true;
            return instance ??= new DOTween();
        }

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            if (tweens.Capacity < tweenersCapacity + sequencesCapacity)
            {
                tweens.Capacity = tweenersCapacity + sequencesCapacity;
            }
        }

        /// <summary>
        /// Does nothing in this stub, as no tweens are pooled, unlike DOTween, which empties its
        /// recycling pool here.
        /// </summary>
        public static void ClearCachedTweens()
        {
        }

        internal static void Register(Tween tween, bool isSequence)
        {
            if (!initialized)
            {
                Init();
            }

            tween.isPlaying = defaultAutoPlay == AutoPlay.All || (isSequence ? defaultAutoPlay == AutoPlay.AutoPlaySequences : defaultAutoPlay == AutoPlay.AutoPlayTweeners);
            tween.delayComplete = true;
            tweens.Add(tween);
        }

        internal static void Unregister(Tween tween)
        {
            tweens.Remove(tween);
        }

        /// <summary>
        /// Tweens advance only when this is called, unlike DOTween, which drives them from its own
        /// scene component every frame. All update types except Manual move on the same call, with
        /// no separate late or fixed pass.
        /// </summary>
        public static void StandInUpdate(float deltaTime, float unscaledDeltaTime)
        {
            if (tweens.Count == 0)
            {
                return;
            }

            var snapshot = tweens.ToArray();
            foreach (var tween in snapshot)
            {
                if (tween.active && tween.isPlaying && tween.updateType != UpdateType.Manual)
                {
                    tween.Update((tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * timeScale);
                }
            }
        }

        private static List<Tween> Matching(object targetOrId)
        {
            var result = new List<Tween>();
            foreach (var tween in tweens)
            {
                if (targetOrId == null || Equals(tween.target, targetOrId) || Equals(tween.id, targetOrId) || (targetOrId is string s && tween.stringId == s) || (targetOrId is int i && tween.intId == i))
                {
                    result.Add(tween);
                }
            }

            return result;
        }

        public static int KillAll(bool complete = false)
        {
            var all = tweens.ToArray();
            foreach (var tween in all)
            {
                if (complete)
                {
                    tween.DoComplete(true);
                }

                tween.Kill();
            }

            return all.Length;
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int count = 0;
            foreach (var tween in Matching(targetOrId))
            {
                if (tween.active && !tween.isComplete && tween.loops >= 0)
                {
                    tween.DoComplete(withCallbacks);
                    count++;
                }
            }

            return count;
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, v => v, TweenValues.Lerp, (a, b) => a + b);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, v => v, (a, b, t) => (int)System.Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, v => v, TweenValues.Lerp, TweenValues.Add);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v, TweenValues.Lerp, TweenValues.Add);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, v => v, TweenValues.Lerp, TweenValues.Add);
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float value = startValue;
            return To(() => value, x =>
            {
                value = x;
                setter(x);
            }, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            var end = getter();
            end.a = endValue;
            var tween = To(getter, c =>
            {
                var current = getter();
                current.a = c.a;
                setter(current);
            }, end, duration);
            tween.plugOptions.alphaOnly = true;
            return tween;
        }
    }

    public static partial class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().AppendInterval(delay).AppendCallback(callback).SetUpdate(UpdateType.Normal, ignoreTimeScale).SetAutoKill(true);
        }
    }
}
