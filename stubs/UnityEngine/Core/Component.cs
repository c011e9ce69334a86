// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (life-cycle messages, coroutines, SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        internal override string GetObjectName() => gameObject.name;

        internal override void SetObjectName(string value) => gameObject.name = value;

        /// <summary>
        /// This stub compares plain strings, so an undefined tag just gives false, whereas Unity
        /// reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => gameObject.tag == tag;

        private IEnumerable<Component> Own => gameObject.components.Where(c => !c.isDestroyed);

        public T GetComponent<T>() => Own.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T[] GetComponents<T>() => Own.OfType<T>().ToArray();

        private IEnumerable<T> InChildren<T>(bool includeInactive) =>
            gameObject.HierarchyObjects().Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components.Where(c => !c.isDestroyed).OfType<T>());

        private IEnumerable<T> InParents<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (T c in t.gameObject.components.Where(c => !c.isDestroyed).OfType<T>())
                {
                    yield return c;
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            InChildren<Component>(includeInactive).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => InParents<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInParent(Type type, bool includeInactive) =>
            InParents<Component>(includeInactive).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => InParents<T>(includeInactive).ToArray();

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(gameObject, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        private static bool Deliver(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().Where(c => !c.isDestroyed).ToList())
            {
                MethodInfo method = MessageMethods.Find(mb.GetType(), methodName, value);
                if (method == null)
                {
                    continue;
                }
                received = true;
                object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
                EngineLoop.Guard(() => method.Invoke(mb, args));
            }
            return received;
        }
    }

    public partial class Behaviour : Component
    {
        private bool enabledValue = true;
        internal bool awoken;
        internal bool onEnableCalled;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (!awoken || !gameObject.IsLive || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    CallOnEnable();
                }
                else
                {
                    CallOnDisable();
                }
            }
        }

        public bool isActiveAndEnabled => enabledValue && !isDestroyed && gameObject.activeInHierarchy;

        internal virtual void Activated()
        {
            if (isDestroyed)
            {
                return;
            }
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Register(this);
                Message("Awake");
            }
            if (enabledValue && !isDestroyed && gameObject.activeInHierarchy)
            {
                CallOnEnable();
            }
        }

        internal virtual void Deactivated()
        {
            if (awoken && enabledValue)
            {
                CallOnDisable();
            }
            (this as MonoBehaviour)?.StopAllCoroutines();
        }

        internal void Destroyed(bool wasActive)
        {
            if (awoken && wasActive && enabledValue && onEnableCalled)
            {
                CallOnDisable();
            }
            (this as MonoBehaviour)?.StopAllCoroutines();
            if (awoken)
            {
                Message("OnDestroy");
            }
            EngineLoop.Unregister(this);
        }

        private void CallOnEnable()
        {
            if (onEnableCalled)
            {
                return;
            }
            onEnableCalled = true;
            Message("OnEnable");
        }

        private void CallOnDisable()
        {
            if (!onEnableCalled)
            {
                return;
            }
            onEnableCalled = false;
            Message("OnDisable");
        }

        internal void Message(string name)
        {
            if (this is MonoBehaviour)
            {
                Action action = MessageMethods.Bind(this, name);
                if (action != null)
                {
                    EngineLoop.Guard(action);
                }
            }
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            Destroyed(gameObject.IsLive && gameObject.activeInHierarchy);
            isDestroyed = true;
            gameObject.RemoveComponent(this);
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (isDestroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                EngineLoop.StopCoroutine(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.Routine == routine).ToList())
            {
                EngineLoop.StopCoroutine(c);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                EngineLoop.StopCoroutine(c);
            }
        }

        /// <summary>
        /// Invoke and InvokeRepeating run here as coroutines. So StopAllCoroutines, StopCoroutine
        /// and deactivating the object end them, and they cannot start on an inactive object. In
        /// Unity, Invoke is separate from coroutines and is ended with CancelInvoke. A negative
        /// repeatRate makes Invoker call the method once.
        /// </summary>
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Coroutine c = StartCoroutine(Invoker(methodName, time, repeatRate));
            if (c != null)
            {
                c.MethodName = "Invoke:" + methodName;
            }
        }

        private IEnumerator Invoker(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            do
            {
                Message(methodName);
                if (repeatRate >= 0f)
                {
                    yield return new WaitForSeconds(repeatRate);
                }
            }
            while (repeatRate >= 0f);
        }
    }

    internal static class MessageMethods
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name, object value)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue((type, name), out MethodInfo method))
                {
                    for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                            .OrderBy(m => m.GetParameters().Length == (value == null ? 0 : 1) ? 0 : 1)
                            .FirstOrDefault();
                    }
                    Cache[(type, name)] = method;
                }
                return method;
            }
        }

        public static Action Bind(Behaviour target, string name)
        {
            MethodInfo method = Find(target.GetType(), name, null);
            if (method == null || method.GetParameters().Length != 0)
            {
                return null;
            }
            // Any message method that returns IEnumerator is started as a coroutine, Awake and
            // OnEnable included. Unity does this only for messages such as Start and documents
            // that Awake cannot act as a coroutine.
            if (method.ReturnType == typeof(IEnumerator) && target is MonoBehaviour mb)
            {
                return () => mb.StartCoroutine((IEnumerator)method.Invoke(mb, null));
            }
            return () => method.Invoke(target, null);
        }
    }
}
