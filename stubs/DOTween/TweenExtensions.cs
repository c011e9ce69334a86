// Stand-in for DOTween: settings, sequence-building and control extension methods of tweens.
using System.Threading.Tasks;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static partial class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t) where T : Tween => t.SetAutoKill(true);

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.active)
            {
                t.autoKill = autoKillOnCompletion;
            }

            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t != null && t.active)
            {
                t.id = objectId;
            }

            return t;
        }

        public static T SetId<T>(this T t, string stringId) where T : Tween
        {
            if (t != null && t.active)
            {
                t.stringId = stringId;
            }

            return t;
        }

        public static T SetId<T>(this T t, int intId) where T : Tween
        {
            if (t != null && t.active)
            {
                t.intId = intId;
            }

            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active)
            {
                t.target = target;
            }

            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, t?.loopType ?? LoopType.Restart);

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.startupDone || t.IsSequenced)
            {
                return t;
            }

            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
                t.easePeriod = DOTween.defaultEasePeriod;
            }

            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershootOrAmplitude = overshoot;
            }

            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershootOrAmplitude = amplitude;
                t.easePeriod = period;
            }

            return t;
        }

        public static T SetRecyclable<T>(this T t) where T : Tween => t;

        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween => t;

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t.SetUpdate(DOTween.defaultUpdateType, isIndependentUpdate);

        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween => t.SetUpdate(updateType, DOTween.defaultTimeScaleIndependent);

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active)
            {
                t.updateType = updateType;
                t.isIndependentUpdate = isIndependentUpdate;
            }

            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.IsSequenced)
            {
                t.delay = delay < 0 ? 0 : delay;
                t.delayComplete = t.delay <= 0 || t.elapsedDelay >= t.delay;
            }

            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween => t.SetRelative(true);

        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.isRelative = isRelative;
            }

            return t;
        }

        public static T SetSpeedBased<T>(this T t) where T : Tween => t;

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween => t;

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onStart = action;
            }

            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onPlay = action;
            }

            return t;
        }

        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onPause = action;
            }

            return t;
        }

        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onRewind = action;
            }

            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onUpdate = action;
            }

            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onStepComplete = action;
            }

            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onComplete = action;
            }

            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onKill = action;
            }

            return t;
        }

        public static T From<T>(this T t) where T : Tweener => t.From(false);

        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (t != null && t.active)
            {
                t.SetFrom(isRelative);
            }

            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) => s == null || !s.active ? s : s.DoInsert(s.duration, t);

        public static Sequence Prepend(this Sequence s, Tween t) => s == null || !s.active ? s : s.DoPrepend(t);

        public static Sequence Join(this Sequence s, Tween t) => s == null || !s.active ? s : s.DoInsert(s.LastTweenInsertTime, t);

        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s == null || !s.active ? s : s.DoInsert(atPosition, t);

        public static Sequence AppendInterval(this Sequence s, float interval) => s == null || !s.active ? s : s.DoAppendInterval(interval);

        public static Sequence PrependInterval(this Sequence s, float interval) => s == null || !s.active ? s : s.DoPrependInterval(interval);

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s == null || !s.active || callback == null ? s : s.DoInsertCallback(s.duration, callback);

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback) => s == null || !s.active || callback == null ? s : s.DoPrependCallback(callback);

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s == null || !s.active || callback == null ? s : s.DoInsertCallback(atPosition, callback);

        public static TweenerCore<UnityEngine.Color, UnityEngine.Color, ColorOptions> SetOptions(this TweenerCore<UnityEngine.Color, UnityEngine.Color, ColorOptions> t, bool alphaOnly)
        {
            if (t != null)
            {
                t.plugOptions.alphaOnly = alphaOnly;
            }

            return t;
        }

        public static TweenerCore<float, float, FloatOptions> SetOptions(this TweenerCore<float, float, FloatOptions> t, bool snapping)
        {
            if (t != null)
            {
                t.plugOptions.snapping = snapping;
            }

            return t;
        }
    }

    public static partial class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t?.DoPlay(null);
            return t;
        }

        public static void PlayForward(this Tween t) => t?.DoPlay(false);

        public static void PlayBackwards(this Tween t) => t?.DoPlay(true);

        public static T Pause<T>(this T t) where T : Tween
        {
            t?.DoPause();
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (t == null)
            {
                return;
            }

            if (t.isPlaying)
            {
                t.DoPause();
            }
            else
            {
                t.DoPlay(null);
            }
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }

            if (t.IsSequenced)
            {
                UnityEngine.Debug.LogWarning("DOTween: a nested tween cannot be killed on its own, kill its Sequence instead");
                return;
            }

            if (complete)
            {
                t.DoComplete(true);
            }

            t.Kill();
        }

        public static void Complete(this Tween t) => t?.DoComplete(false);

        public static void Complete(this Tween t, bool withCallbacks) => t?.DoComplete(withCallbacks);

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1) => t?.DoRestart(includeDelay, changeDelayTo);

        public static void Rewind(this Tween t, bool includeDelay = true) => t?.DoRewind(includeDelay, true);

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active || t.IsSequenced)
            {
                return;
            }

            t.delayComplete = true;
            t.Goto(to, true, true, to < t.position);
            if (t.active)
            {
                if (andPlay)
                {
                    t.DoPlay(null);
                }
                else
                {
                    t.isPlaying = false;
                }
            }
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;

        public static bool IsBackwards(this Tween t) => t != null && t.active && t.isBackwards;

        public static bool IsInitialized(this Tween t) => t != null && t.active && t.startupDone;

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active)
            {
                return 0f;
            }

            return includeLoops ? (t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops) : t.duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active)
            {
                return 0f;
            }

            if (includeLoops || t.duration <= 0)
            {
                return t.position;
            }

            int loop = (int)(t.position / t.duration);
            return t.position - loop * t.duration;
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            float full = t.Duration(includeLoops);
            return full > 0 && !float.IsInfinity(full) ? t.Elapsed(includeLoops) / full : 1f;
        }

        public static int CompletedLoops(this Tween t) => t == null || !t.active || t.duration <= 0 ? 0 : (int)(t.position / t.duration);

        public static int Loops(this Tween t) => t == null ? 0 : t.loops;

        public static float Delay(this Tween t) => t == null ? 0f : t.delay;

        public static Task AsyncWaitForCompletion(this Tween t) => t == null ? Task.CompletedTask : t.WaitAsync();

        public static Task AsyncWaitForKill(this Tween t)
        {
            if (t == null || !t.active)
            {
                return Task.CompletedTask;
            }

            var source = new TaskCompletionSource<bool>();
            var previous = t.onKill;
            t.onKill = () =>
            {
                previous?.Invoke();
                source.TrySetResult(true);
            };
            return source.Task;
        }
    }
}
