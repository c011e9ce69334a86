// Stand-in for UnityEngine.Events: UnityAction delegates, UnityEvent with runtime listeners and serialized persistent calls (void, or with an int or object argument; Instantiate copies them), and the editor's UnityEventTools that adds them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode
    {
        EventDefined = 0,
        Void = 1,
        Object = 2,
        Int = 3
    }

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    [Serializable]
    internal sealed class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public PersistentListenerMode m_Mode = PersistentListenerMode.Void;
        public int m_IntArgument;
        public Object m_ObjectArgument;
        public UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;
    }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();
        private Delegate[] m_Executing;
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Delegate call, PersistentListenerMode mode = PersistentListenerMode.Void, int intArgument = 0, Object objectArgument = null)
        {
            if (!(call?.Target is Object target))
            {
                throw new ArgumentException("A persistent call's target must be a UnityEngine.Object.", nameof(call));
            }
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name, m_Mode = mode, m_IntArgument = intArgument, m_ObjectArgument = objectArgument });
        }

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_CallState == UnityEventCallState.Off || call.m_Target == null)
                {
                    continue;
                }
                switch (call.m_Mode)
                {
                    case PersistentListenerMode.Int:
                        ((UnityAction<int>)Delegate.CreateDelegate(typeof(UnityAction<int>), call.m_Target, call.m_MethodName))(call.m_IntArgument);
                        break;
                    case PersistentListenerMode.Object:
                        call.m_Target.GetType().GetMethod(call.m_MethodName, new[] { call.m_ObjectArgument.GetType() }).Invoke(call.m_Target, new object[] { call.m_ObjectArgument });
                        break;
                    default:
                        ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.m_Target, call.m_MethodName))();
                        break;
                }
            }
        }

        protected void AddCall(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }
            m_Calls.Add(call);
            m_Executing = null;
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            if (m_Calls.RemoveAll(c => c.Target == call.Target && c.Method == call.Method) > 0)
            {
                m_Executing = null;
            }
        }

        protected Delegate[] PrepareInvoke()
        {
            return m_Executing ??= m_Calls.ToArray();
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls();
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistentCalls();
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistentCalls();
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3);
            }
        }
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) => unityEvent.AddPersistentCall(call);

        public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) => unityEvent.AddPersistentCall(call);

        public static void AddIntPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<int> call, int argument) =>
            unityEvent.AddPersistentCall(call, UnityEngine.Events.PersistentListenerMode.Int, argument);

        public static void AddObjectPersistentListener<T>(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<T> call, T argument) where T : UnityEngine.Object =>
            unityEvent.AddPersistentCall(call, UnityEngine.Events.PersistentListenerMode.Object, 0, argument);
    }
}
