// Stand-in for the Unity engine's player loop: the host (or a test) drives frames through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Entry
        {
            public MonoBehaviour Behaviour;
            public Action Update;
            public Action LateUpdate;
            public Action FixedUpdate;
        }

        private static readonly List<Entry> Behaviours = new List<Entry>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> Destroys = new List<(Object, float)>();

        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        public static bool QuitRequested { get; internal set; }

        public static int ExitCode { get; internal set; }

        public static List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>
        /// The project's script execution order: when objects wake together, the types with a lower
        /// number wake first (the default time is 0).
        /// </summary>
        public static Dictionary<Type, int> ExecutionOrder { get; } = new Dictionary<Type, int>();

        internal static float LevelLoadTime;

        private static EngineSynchronizationContext mainThreadContext;

        internal static void EnsureMainThreadContext()
        {
            if (mainThreadContext == null || SynchronizationContext.Current != mainThreadContext)
            {
                mainThreadContext = new EngineSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(mainThreadContext);
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.LiveObjects())
            {
                go.DestroyNow();
            }
            GameObject.ForgetAll();
            Behaviours.Clear();
            Coroutines.Clear();
            Destroys.Clear();
            Exceptions.Clear();
            SceneManager.StandInReset();
            DG.Tweening.DOTween.KillAll();
            Playables.PlayableDirector.StandInReset();
            Animator.StandInReset();
            FMODUnity.RuntimeManager.StandInReset();
            Time.Reset();
            QuitRequested = false;
            ExitCode = 0;
        }

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            GameObject go = GameObject.CreateAsset(name, components.Any(typeof(RectTransform).IsAssignableFrom));
            foreach (Type type in components.Where(c => !typeof(Transform).IsAssignableFrom(c)))
            {
                go.AddComponentInternal(type, true);
            }
            return go;
        }

        public static void Run(int maxFrames = int.MaxValue, double maxSeconds = double.MaxValue)
        {
            SceneManager.ProcessPending();
            for (int i = 0; i < maxFrames && !QuitRequested && Time.unscaledTime < maxSeconds; i++)
            {
                Frame();
            }
        }

        public static void RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            SceneManager.ProcessPending();
            for (int i = 0; i < maxFrames && !QuitRequested && !condition(); i++)
            {
                Frame();
            }
        }

        public static void Frame() => Frame(FrameDeltaTime);

        public static void Frame(float dt)
        {
            EnsureMainThreadContext();
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            RunStarts();
            InputSystem.InputSystem.Update();
            Time.inFixedTimeStep = true;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.fixedUnscaledTime += Time.fixedDeltaTime;
                foreach (Entry e in Active(e => e.FixedUpdate))
                {
                    Guard(e.FixedUpdate);
                }
                Physics2D.StandInFixedUpdate(Time.fixedDeltaTime);
                ResumeCoroutines(c => c.Waiting is WaitForFixedUpdate);
            }
            Time.inFixedTimeStep = false;

            foreach (Entry e in Active(e => e.Update))
            {
                Guard(e.Update);
            }
            Physics2D.StandInUpdate(Time.deltaTime);
            ResumeCoroutines(IsReady);
            mainThreadContext.Run();
            DG.Tweening.DOTween.StandInUpdate(Time.deltaTime, Time.unscaledDeltaTime);
            Playables.PlayableDirector.StandInUpdate(Time.deltaTime);
            Animator.StandInUpdate(Time.deltaTime);
            foreach (Entry e in Active(e => e.LateUpdate))
            {
                Guard(e.LateUpdate);
            }
            Guard(() => UI.LayoutRebuilder.StandInLayoutPass(Behaviours.Select(e => e.Behaviour).OfType<UI.LayoutGroup>()));
            FMODUnity.RuntimeManager.StandInUpdate();
            ResumeCoroutines(c => c.Waiting is WaitForEndOfFrame);
            // Scheduled destroys run here, after the coroutines waiting on WaitForEndOfFrame have
            // resumed, so those coroutines still see objects destroyed this frame as alive. Unity
            // finishes such destruction after the Update loop and before rendering, and its
            // end-of-frame wait ends only after rendering.
            ProcessDestroys();
            SceneManager.ProcessPending();
        }

        /// <summary>
        /// Behaviours are visited in the order they were registered, both here and in RunStarts,
        /// and ExecutionOrder is not consulted. Unity's script execution order also orders Start,
        /// Update, LateUpdate and FixedUpdate calls.
        /// </summary>
        private static IEnumerable<Entry> Active(Func<Entry, Action> pick) =>
            Behaviours.Where(e => pick(e) != null && e.Behaviour.started && e.Behaviour.isActiveAndEnabled).ToList();

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = Behaviours.Where(e => !e.Behaviour.started && e.Behaviour.isActiveAndEnabled && e.Behaviour.gameObject.IsLive).ToList();
                if (pending.Count == 0)
                {
                    return;
                }
                foreach (Entry e in pending)
                {
                    if (!e.Behaviour.started && e.Behaviour.isActiveAndEnabled)
                    {
                        e.Behaviour.started = true;
                        e.Behaviour.Message("Start");
                    }
                }
            }
        }

        internal static void Register(Behaviour behaviour)
        {
            if (behaviour is MonoBehaviour mb)
            {
                Behaviours.Add(new Entry
                {
                    Behaviour = mb,
                    Update = Bind(mb, "Update"),
                    LateUpdate = Bind(mb, "LateUpdate"),
                    FixedUpdate = Bind(mb, "FixedUpdate")
                });
            }
        }

        private static Action Bind(MonoBehaviour mb, string name)
        {
            MethodInfo method = MessageMethods.Find(mb.GetType(), name, null);
            if (method == null || method.GetParameters().Length != 0 || method.ReturnType != typeof(void))
            {
                return null;
            }
            return (Action)method.CreateDelegate(typeof(Action), mb);
        }

        internal static void Unregister(Behaviour behaviour) => Behaviours.RemoveAll(e => e.Behaviour == behaviour);

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Exceptions.Add(inner);
                Debug.LogException(inner);
            }
        }

        /// <summary>
        /// Only GameObjects and Components wait for the delay and the end of the frame. Any other
        /// Object is destroyed at once and the delay is ignored, while Unity delays the destruction
        /// of every object until after the current Update loop.
        /// </summary>
        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target is GameObject || target is Component)
            {
                Destroys.Add((target, Time.time + delay));
            }
            else
            {
                target.DestroyNow();
            }
        }

        private static void ProcessDestroys()
        {
            var due = Destroys.Where(d => d.time <= Time.time).ToList();
            Destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var (target, _) in due)
            {
                if (target)
                {
                    target.DestroyNow();
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            owner.coroutines.Add(coroutine);
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            Finish(coroutine);
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.Done = true;
            coroutine.Owner.coroutines.Remove(coroutine);
            Coroutines.Remove(coroutine);
        }

        private static bool IsReady(Coroutine c)
        {
            switch (c.Waiting)
            {
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case WaitForSeconds _:
                    return Time.time >= c.WaitUntilTime && Time.frameCount > c.WaitFrame;
                case Coroutine other:
                    return other.Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > c.WaitFrame;
            }
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in Coroutines.Where(c => !c.Done && ready(c)).ToList())
            {
                if (!c.Done)
                {
                    Step(c);
                }
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved = false, failed = true;
                Guard(() =>
                {
                    moved = top.MoveNext();
                    failed = false;
                });
                if (failed)
                {
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = current;
                c.WaitFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    c.WaitUntilTime = Time.time + wait.Seconds;
                }
                return;
            }
        }
    }
}
