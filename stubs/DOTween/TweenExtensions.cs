// Stand-in for DOTween: settings, sequence-building and control extension methods of tweens.
using System.Threading.Tasks;

namespace DG.Tweening
{
    public static partial class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.active)
            {
                t.autoKill = autoKillOnCompletion;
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
                // For a Sequence this stub only stores the delay on the tween, unlike DOTween,
                // which prepends the delay to the Sequence as an interval.
                t.delay = delay < 0 ? 0 : delay;
                t.delayComplete = t.delay <= 0 || t.elapsedDelay >= t.delay;
            }

            return t;
        }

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

        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onRewind = action;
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

        public static Sequence Join(this Sequence s, Tween t) => s == null || !s.active ? s : s.DoInsert(s.LastTweenInsertTime, t);

        public static Sequence AppendInterval(this Sequence s, float interval) => s == null || !s.active ? s : s.DoAppendInterval(interval);

        public static Sequence PrependInterval(this Sequence s, float interval) => s == null || !s.active ? s : s.DoPrependInterval(interval);

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s == null || !s.active || callback == null ? s : s.DoInsertCallback(s.duration, callback);

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback) => s == null || !s.active || callback == null ? s : s.DoPrependCallback(callback);

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s == null || !s.active || callback == null ? s : s.DoInsertCallback(atPosition, callback);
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

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        public static Task AsyncWaitForCompletion(this Tween t) => t == null ? Task.CompletedTask : t.WaitAsync();
    }
}
