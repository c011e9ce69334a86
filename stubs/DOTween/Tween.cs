// Stand-in for DOTween: Tween, Tweener, Sequence and TweenerCore with their timeline logic.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    public abstract partial class ABSSequentiable
    {
        internal float sequencedPosition;
        internal TweenCallback onStart;
    }

    public partial class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue;
        public T2 endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;

        internal Func<T1, T2> capture;
        internal Func<T2, T2, float, T1> evaluate;
        internal Func<T2, T2, T2> add;
        internal bool fromPending;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2> capture, Func<T2, T2, float, T1> evaluate, Func<T2, T2, T2> add)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0 ? 0 : duration;
            this.capture = capture;
            this.evaluate = evaluate;
            this.add = add;
            DOTween.Register(this, false);
        }

        internal override void Startup()
        {
            if (fromPending)
            {
                return;
            }

            startValue = capture(getter());
            if (isRelative && add != null)
            {
                endValue = add(startValue, endValue);
            }
        }

        internal override void SetFrom(bool relative)
        {
            if (startupDone)
            {
                return;
            }

            var current = capture(getter());
            var from = relative && add != null ? add(current, endValue) : endValue;
            startValue = from;
            endValue = current;
            isRelative = false;
            fromPending = true;
            startupDone = true;
            Apply(from, from, 0);
            fromPending = false;
        }

        internal override void ApplyEased(float easedT)
        {
            Apply(startValue, endValue, easedT);
        }

        private void Apply(T2 from, T2 to, float t)
        {
            if (IsTargetDestroyed())
            {
                return;
            }

            setter(evaluate(from, to, t));
        }
    }
}

namespace DG.Tweening
{
    public abstract partial class Tween : ABSSequentiable
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public string stringId;
        public int intId = -1;
        public object target;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal float duration;
        internal float delay;
        internal float elapsedDelay;
        internal float position;
        internal int loops = 1;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease easeType = DOTween.defaultEaseType;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isRelative;
        internal bool active = true;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool startupDone;
        internal bool delayComplete;
        internal Sequence sequenceParent;
        internal bool renderBackward;
        internal List<TaskCompletionSource<bool>> waiters;

        internal bool IsSequenced => sequenceParent != null;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal float SequencedDuration => duration * (loops < 1 ? 1 : loops);

        internal abstract void Startup();

        internal virtual void SetFrom(bool relative)
        {
        }

        internal bool IsTargetDestroyed()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        /// <summary>
        /// This stub always catches and logs an error thrown by a callback. DOTween does this only
        /// while safe mode is on; with safe mode off, the exception is not caught.
        /// </summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        internal bool EnsureStartup(bool fire)
        {
            if (startupDone)
            {
                return true;
            }

            startupDone = true;
            try
            {
                Startup();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: target or field is missing/null, the tween was killed: " + e.Message);
                Kill();
                return false;
            }

            if (fire)
            {
                Fire(onStart);
            }

            return true;
        }

        private int LoopOf(float pos)
        {
            if (duration <= 0)
            {
                return 0;
            }

            int loop = (int)(pos / duration);
            if (loops > 0 && loop >= loops)
            {
                loop = loops - 1;
            }

            return loop;
        }

        /// <summary>
        /// LoopType.Incremental plays here like Restart, because only Yoyo changes how the position
        /// within a loop maps to the value. In DOTween, each Incremental loop of a tweener instead
        /// goes on from where the previous loop ended.
        /// </summary>
        private float EffectiveLocal(int loop, float local)
        {
            return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local;
        }

        internal void Goto(float to, bool fireOwn, bool fireInner, bool backward = false)
        {
            if (!active)
            {
                return;
            }

            if (!EnsureStartup(fireOwn))
            {
                return;
            }

            float full = FullDuration;
            if (to < 0)
            {
                to = 0;
            }

            if (to > full)
            {
                to = full;
            }

            float from = position;
            bool forward = to > from || (to == from && !backward);
            renderBackward = !forward;
            int fromLoop = LoopOf(from);
            int toLoop = LoopOf(to);
            position = to;
            try
            {
                if (fromLoop == toLoop)
                {
                    Render(EffectiveLocal(fromLoop, from - fromLoop * duration), EffectiveLocal(toLoop, to - toLoop * duration), fireInner);
                }
                else if (forward)
                {
                    Render(EffectiveLocal(fromLoop, from - fromLoop * duration), EffectiveLocal(fromLoop, duration), fireInner);
                    for (int loop = fromLoop + 1; loop <= toLoop; loop++)
                    {
                        if (fireOwn)
                        {
                            Fire(onStepComplete);
                        }

                        StartLoop(loop, true);
                        float end = loop == toLoop ? to - loop * duration : duration;
                        Render(EffectiveLocal(loop, 0), EffectiveLocal(loop, end), fireInner);
                    }
                }
                else
                {
                    Render(EffectiveLocal(fromLoop, from - fromLoop * duration), EffectiveLocal(fromLoop, 0), fireInner);
                    for (int loop = fromLoop - 1; loop >= toLoop; loop--)
                    {
                        StartLoop(loop, false);
                        float end = loop == toLoop ? to - loop * duration : 0;
                        Render(EffectiveLocal(loop, duration), EffectiveLocal(loop, end), fireInner);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: target or field is missing/null, the tween was killed: " + e.Message);
                Kill();
                return;
            }

            if (!active)
            {
                return;
            }

            if (to >= full && !isComplete && forward)
            {
                isComplete = true;
                if (!IsSequenced)
                {
                    isPlaying = false;
                }

                if (fireOwn)
                {
                    Fire(onStepComplete);
                    Fire(onComplete);
                }

                ReleaseWaiters();
                if (autoKill && !IsSequenced && active)
                {
                    Kill();
                }
            }
            else if (to < full || !forward)
            {
                isComplete = false;
            }
        }

        internal virtual void StartLoop(int loop, bool forward)
        {
        }

        internal virtual void Render(float fromLocal, float toLocal, bool fireInner)
        {
            float t = duration > 0 ? toLocal / duration : (renderBackward ? 0f : 1f);
            ApplyEased(EaseCurves.Evaluate(easeType, t, easeOvershootOrAmplitude, easePeriod));
        }

        internal virtual void ApplyEased(float easedT)
        {
        }

        internal void Update(float deltaTime)
        {
            if (!active || !isPlaying)
            {
                return;
            }

            if (IsTargetDestroyed())
            {
                Kill();
                return;
            }

            float dt = deltaTime * timeScale;
            if (!isBackwards && !delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                {
                    return;
                }

                dt = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }

            float to = isBackwards ? position - dt : position + dt;
            Goto(to, true, true);
            if (!active)
            {
                return;
            }

            Fire(onUpdate);
            if (isBackwards && position <= 0 && isPlaying)
            {
                isPlaying = false;
                Fire(onRewind);
            }
        }

        internal void DoPlay(bool? backwards)
        {
            if (!active || IsSequenced)
            {
                return;
            }

            if (backwards.HasValue)
            {
                isBackwards = backwards.Value;
            }

            if (isBackwards ? position <= 0 : isComplete)
            {
                return;
            }

            if (!isPlaying)
            {
                isPlaying = true;
                Fire(onPlay);
            }
        }

        internal void DoPause()
        {
            if (!active || !isPlaying)
            {
                return;
            }

            isPlaying = false;
            Fire(onPause);
        }

        internal void DoRewind(bool includeDelay, bool fire)
        {
            if (!active)
            {
                return;
            }

            isPlaying = false;
            if (startupDone && (position > 0 || duration <= 0))
            {
                Goto(0, false, false, true);
            }

            position = 0;
            OnRewound();
            isComplete = false;
            if (includeDelay)
            {
                elapsedDelay = 0;
                delayComplete = delay <= 0;
            }

            if (fire)
            {
                Fire(onRewind);
            }
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!active || IsSequenced)
            {
                return;
            }

            if (changeDelayTo >= 0)
            {
                delay = changeDelayTo;
            }

            DoRewind(includeDelay, false);
            isBackwards = false;
            isPlaying = true;
            Fire(onPlay);
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || loops < 0 || IsSequenced)
            {
                return;
            }

            delayComplete = true;
            elapsedDelay = delay;
            isBackwards = false;
            Goto(FullDuration, true, withCallbacks);
        }

        internal void Kill()
        {
            if (!active)
            {
                return;
            }

            active = false;
            isPlaying = false;
            DOTween.Unregister(this);
            OnKilled();
            Fire(onKill);
            ReleaseWaiters();
        }

        internal virtual void OnKilled()
        {
        }

        internal virtual void OnRewound()
        {
        }

        private void ReleaseWaiters()
        {
            if (waiters == null)
            {
                return;
            }

            var list = waiters;
            waiters = null;
            foreach (var waiter in list)
            {
                waiter.TrySetResult(true);
            }
        }

        internal Task WaitAsync()
        {
            if (!active || isComplete)
            {
                return Task.CompletedTask;
            }

            var source = new TaskCompletionSource<bool>();
            (waiters ??= new List<TaskCompletionSource<bool>>()).Add(source);
            return source.Task;
        }
    }

    public abstract partial class Tweener : Tween
    {
    }

    public partial class Sequence : Tween
    {
        private sealed partial class Item
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;

            public float End => Tween != null ? At + Tween.SequencedDuration : At;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastTweenInsertTime;
        private float lastRendered = -1f;

        internal Sequence()
        {
            easeType = Ease.Linear;
            DOTween.Register(this, true);
        }

        internal override void Startup()
        {
        }

        internal Sequence DoInsert(float at, Tween tween)
        {
            if (tween == null || !tween.active || tween.IsSequenced || tween == this)
            {
                return this;
            }

            DOTween.Unregister(tween);
            tween.sequenceParent = this;
            tween.isPlaying = false;
            lastTweenInsertTime = at;
            at += tween.delay;
            tween.delay = 0;
            tween.delayComplete = true;
            tween.sequencedPosition = at;
            var item = new Item { At = at, Tween = tween };
            items.Add(item);
            if (item.End > duration)
            {
                duration = item.End;
            }

            return this;
        }

        internal Sequence DoInsertCallback(float at, TweenCallback callback)
        {
            lastTweenInsertTime = at;
            items.Add(new Item { At = at, Callback = callback });
            if (at > duration)
            {
                duration = at;
            }

            return this;
        }

        internal Sequence DoAppendInterval(float interval)
        {
            lastTweenInsertTime = duration;
            duration += interval;
            return this;
        }

        internal Sequence DoPrependInterval(float interval)
        {
            Shift(interval);
            lastTweenInsertTime = 0;
            return this;
        }

        internal Sequence DoPrependCallback(TweenCallback callback)
        {
            lastTweenInsertTime = 0;
            items.Insert(0, new Item { At = 0, Callback = callback });
            return this;
        }

        internal float LastTweenInsertTime => lastTweenInsertTime;

        private void Shift(float amount)
        {
            foreach (var item in items)
            {
                item.At += amount;
                if (item.Tween != null)
                {
                    item.Tween.sequencedPosition = item.At;
                }
            }

            duration += amount;
        }

        internal override void StartLoop(int loop, bool forward)
        {
            if (loopType == LoopType.Yoyo)
            {
                return;
            }

            if (forward)
            {
                ResetChildren();
                lastRendered = -1f;
            }
            else
            {
                lastRendered = duration + 1f;
            }
        }

        private void ResetChildren()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var tween = items[i].Tween;
                if (tween != null && tween.startupDone && tween.active)
                {
                    tween.Goto(0, false, false, true);
                }
            }
        }

        internal override void Render(float fromLocal, float toLocal, bool fireInner)
        {
            float now = duration > 0 ? duration * EaseCurves.Evaluate(easeType, toLocal / duration, easeOvershootOrAmplitude, easePeriod) : 0f;
            float prev = lastRendered;
            lastRendered = now;
            if (now > prev || (now == prev && !renderBackward))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.Callback != null)
                    {
                        if (item.At > prev && item.At <= now && fireInner)
                        {
                            Fire(item.Callback);
                        }

                        continue;
                    }

                    if (now < item.At || (prev >= 0 && prev > item.End))
                    {
                        continue;
                    }

                    item.Tween.Goto(Math.Min(now - item.At, item.Tween.SequencedDuration), fireInner, fireInner);
                    if (!active)
                    {
                        return;
                    }
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var item = items[i];
                    if (item.Callback != null)
                    {
                        if (item.At < prev && item.At >= now && fireInner)
                        {
                            Fire(item.Callback);
                        }

                        continue;
                    }

                    if (prev < item.At || now > item.End || !item.Tween.startupDone)
                    {
                        continue;
                    }

                    item.Tween.Goto(Math.Max(0, now - item.At), false, false, true);
                    if (!active)
                    {
                        return;
                    }
                }
            }
        }

        internal override void OnRewound()
        {
            lastRendered = -1f;
        }

        internal override void OnKilled()
        {
            foreach (var item in items)
            {
                if (item.Tween != null && item.Tween.active)
                {
                    item.Tween.Kill();
                }
            }
        }
    }
}
