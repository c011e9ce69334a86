// Stand-in for UnityEngine.Events: UnityAction delegates, UnityEvent with runtime listeners and serialized persistent calls (Instantiate copies them), which take no argument, the event's or a fixed one, and the editor's UnityEventTools that adds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Runtime listeners are kept as delegates, and persistent calls as serialized records of
    /// target, method name and argument. Invoke runs the persistent calls first, finding each
    /// method by reflection from its name, parameter count and first parameter type. It then runs a
    /// cached array of runtime listeners, which is rebuilt after any add or remove.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    internal enum PersistentListenerMode
    {
        Void,
        EventDefined,
        Argument
    }

    [Serializable]
    internal sealed class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public PersistentListenerMode m_Mode;
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public string m_StringArgument;
        public string m_ArgumentType;
        public UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        internal object[] Arguments(object[] eventArguments)
        {
            switch (m_Mode)
            {
                case PersistentListenerMode.EventDefined:
                    return eventArguments;
                case PersistentListenerMode.Argument:
                    // Argument mode picks int or string by the stored parameter type name and
                    // otherwise uses the object argument; Unity keeps separate Object, Int, Float,
                    // String and Bool modes, and this stub cannot store float or bool arguments.
                    return new[] { m_ArgumentType == typeof(int).FullName ? m_IntArgument : m_ArgumentType == typeof(string).FullName ? m_StringArgument : (object)m_ObjectArgument };
                default:
                    return Array.Empty<object>();
            }
        }
    }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();
        private Delegate[] m_Executing;
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Delegate call, PersistentListenerMode mode = PersistentListenerMode.Void, object argument = null)
        {
            if (!(call?.Target is Object target))
            {
                throw new ArgumentException("A persistent call's target must be a UnityEngine.Object.", nameof(call));
            }
            m_PersistentCalls.Add(new PersistentCall
            {
                m_Target = target, m_MethodName = call.Method.Name, m_Mode = mode, m_ArgumentType = call.Method.GetParameters().FirstOrDefault()?.ParameterType.FullName,
                m_ObjectArgument = argument as Object, m_IntArgument = argument is int i ? i : 0, m_StringArgument = argument as string
            });
        }

        protected void InvokePersistentCalls(params object[] eventArguments)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_CallState != UnityEventCallState.Off && call.m_Target != null)
                {
                    object[] arguments = call.Arguments(eventArguments);
                    MethodInfo method = call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .First(m => m.Name == call.m_MethodName && m.GetParameters().Length == arguments.Length && (arguments.Length == 0 || m.GetParameters()[0].ParameterType.FullName == call.m_ArgumentType));
                    method.Invoke(call.m_Target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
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

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
            m_Executing = null;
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
        /// <summary>
        /// The parameterless event has no RemoveListener here, unlike Unity's.
        /// </summary>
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
            InvokePersistentCalls(arg0);
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        /// <summary>
        /// The two-argument event has no RemoveListener in this stub, unlike Unity.
        /// </summary>
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistentCalls(arg0, arg1);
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
        /// <summary>
        /// The four-argument event has no AddListener or RemoveListener here, unlike Unity, so only
        /// persistent calls reach it.
        /// </summary>
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistentCalls(arg0, arg1, arg2, arg3);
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

        public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) =>
            unityEvent.AddPersistentCall(call, UnityEngine.Events.PersistentListenerMode.EventDefined);

        public static void AddIntPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<int> call, int argument) =>
            unityEvent.AddPersistentCall(call, UnityEngine.Events.PersistentListenerMode.Argument, argument);

        public static void AddStringPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<string> call, string argument) =>
            unityEvent.AddPersistentCall(call, UnityEngine.Events.PersistentListenerMode.Argument, argument);

        public static void AddObjectPersistentListener<T>(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<T> call, T argument) where T : UnityEngine.Object =>
            unityEvent.AddPersistentCall(call, UnityEngine.Events.PersistentListenerMode.Argument, argument);
    }
}
