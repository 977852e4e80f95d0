// Stand-in for UnityEngine.Events (Unity engine, not available here): UnityAction and UnityEvent call their listeners for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        readonly List<Delegate> runtimeCalls = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) runtimeCalls.Add(call); }

        // The calls of this invocation: a listener added while it runs takes effect at the next one.
        protected Delegate[] PrepareInvoke() => runtimeCalls.ToArray();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke()
        {
            foreach (Delegate d in PrepareInvoke()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in PrepareInvoke()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
