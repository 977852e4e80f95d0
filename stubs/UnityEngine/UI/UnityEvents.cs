// Stand-in for UnityEngine.Events (Unity engine, not available here): UnityAction and UnityEvent call their listeners for real, persistent calls first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    public partial class ArgumentCache
    {
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;
    }

    // A call saved with the event (set up in the editor): a method of a target object, by name.
    [Serializable]
    internal partial class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal ArgumentCache m_Arguments = new ArgumentCache();
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        internal void Invoke(UnityEventBase owner, object[] eventArgs)
        {
            if (m_CallState == UnityEventCallState.Off || m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
            object[] args;
            Type[] types;
            switch (m_Mode)
            {
                case PersistentListenerMode.EventDefined: types = owner.ArgumentTypes; args = eventArgs; break;
                case PersistentListenerMode.Void: types = Type.EmptyTypes; args = new object[0]; break;
                case PersistentListenerMode.Int: types = new[] { typeof(int) }; args = new object[] { m_Arguments.m_IntArgument }; break;
                case PersistentListenerMode.Float: types = new[] { typeof(float) }; args = new object[] { m_Arguments.m_FloatArgument }; break;
                case PersistentListenerMode.String: types = new[] { typeof(string) }; args = new object[] { m_Arguments.m_StringArgument }; break;
                case PersistentListenerMode.Bool: types = new[] { typeof(bool) }; args = new object[] { m_Arguments.m_BoolArgument }; break;
                default:
                    Object o = m_Arguments.m_ObjectArgument;
                    types = new[] { ReferenceEquals(o, null) ? typeof(Object) : o.GetType() };
                    args = new object[] { o != null ? o : null };
                    break;
            }
            MethodInfo method = UnityEventBase.GetValidMethodInfo(m_Target, m_MethodName, types);
            if (method == null) return;
            try { method.Invoke(m_Target, args); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<Delegate> runtimeCalls = new List<Delegate>();

        internal abstract Type[] ArgumentTypes { get; }

        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public Object GetPersistentTarget(int index) => index >= 0 && index < m_PersistentCalls.Count ? m_PersistentCalls[index].m_Target : null;
        public string GetPersistentMethodName(int index) => index >= 0 && index < m_PersistentCalls.Count ? m_PersistentCalls[index].m_MethodName : "";
        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < m_PersistentCalls.Count) m_PersistentCalls[index].m_CallState = state;
        }

        // Removes the listeners added from code; the persistent ones stay.
        public void RemoveAllListeners() => runtimeCalls.Clear();

        protected void AddCall(Delegate call) { if (call != null) runtimeCalls.Add(call); }
        protected void RemoveCall(Delegate call)
        {
            int i = runtimeCalls.FindIndex(d => d.Equals(call));
            if (i >= 0) runtimeCalls.RemoveAt(i);
        }

        // The calls of this invocation: listeners added or removed while it runs take effect at the next one.
        protected Delegate[] PrepareInvoke(object[] args)
        {
            Delegate[] calls = runtimeCalls.ToArray();
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(this, args);
            return calls;
        }

        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes)
        {
            for (Type type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, argumentTypes, null);
                if (method != null && method.ReturnType == typeof(void)) return method;
                if (argumentTypes.Length == 1)
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.Name == functionName && ps.Length == 1 && m.ReturnType == typeof(void) && ps[0].ParameterType.IsAssignableFrom(argumentTypes[0])) return m;
                    }
            }
            return null;
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        internal override Type[] ArgumentTypes => Type.EmptyTypes;
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (Delegate d in PrepareInvoke(new object[0])) ((UnityAction)d)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0) };
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in PrepareInvoke(new object[] { arg0 })) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1) };
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in PrepareInvoke(new object[] { arg0, arg1 })) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1), typeof(T2) };
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in PrepareInvoke(new object[] { arg0, arg1, arg2 })) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3) };
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate d in PrepareInvoke(new object[] { arg0, arg1, arg2, arg3 })) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: how a scene is wired like the editor's inspector does,
    // with calls saved in the event, so Instantiate copies them pointed at the copies.
    public static partial class UnityEventTools
    {
        static void Add(UnityEventBase unityEvent, Delegate call, PersistentListenerMode mode, ArgumentCache args)
        {
            if (!(call.Target is Object target) || call.Method.IsStatic)
                throw new ArgumentException("Could not register callback " + call.Method.Name + ": its target must be a UnityEngine.Object.");
            unityEvent.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name, m_Mode = mode, m_Arguments = args ?? new ArgumentCache() });
        }

        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => Add(unityEvent, call, PersistentListenerMode.EventDefined, null);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => Add(unityEvent, call, PersistentListenerMode.EventDefined, null);
        public static void AddPersistentListener<T0, T1>(UnityEvent<T0, T1> unityEvent, UnityAction<T0, T1> call) => Add(unityEvent, call, PersistentListenerMode.EventDefined, null);
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => Add(unityEvent, call, PersistentListenerMode.Void, null);
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) => Add(unityEvent, call, PersistentListenerMode.Int, new ArgumentCache { m_IntArgument = argument });
        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument) => Add(unityEvent, call, PersistentListenerMode.Float, new ArgumentCache { m_FloatArgument = argument });
        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) => Add(unityEvent, call, PersistentListenerMode.String, new ArgumentCache { m_StringArgument = argument });
        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) => Add(unityEvent, call, PersistentListenerMode.Bool, new ArgumentCache { m_BoolArgument = argument });
        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
            => Add(unityEvent, call, PersistentListenerMode.Object, new ArgumentCache { m_ObjectArgument = argument });
        public static void RemovePersistentListener(UnityEventBase unityEvent, int index) => unityEvent.m_PersistentCalls.RemoveAt(index);
    }
}
