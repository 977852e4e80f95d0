// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine, not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef.transform;
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
        public override string name { get => gameObjectRef != null ? gameObjectRef.name : base.name; set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public bool CompareTag(string t) => gameObjectRef.CompareTag(t);

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public Component GetComponent(string type) => gameObjectRef.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObjectRef.GetComponents(type);
        public void GetComponents<T>(List<T> results) => gameObjectRef.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObjectRef.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObjectRef.GetComponentsInChildren(type, includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObjectRef.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => gameObjectRef.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => gameObjectRef.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => gameObjectRef.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObjectRef.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObjectRef.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObjectRef.SendMessage(methodName, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObjectRef.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName) => gameObjectRef.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => gameObjectRef.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => gameObjectRef.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObjectRef.BroadcastMessage(methodName, options);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { gameObjectRef.DestroyNow(); return; }
            StandIn.Engine.ComponentDestroyed(this, gameObjectRef.activeInHierarchy);
        }
    }

    public partial class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObjectRef != null && gameObjectRef.IsLive && gameObjectRef.activeInHierarchy) StandIn.Engine.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy && !destroyed;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<StandIn.CoroutineRunner> coroutines = new List<StandIn.CoroutineRunner>();
        internal readonly List<StandIn.InvokeEntry> invokes = new List<StandIn.InvokeEntry>();

        /// <summary>
        /// Every StartCoroutine overload here starts the routine on an inactive object too, while
        /// Unity refuses to start one there and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.CoroutineRunner.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            // A name with no matching method throws MissingMethodException in this stub, while
            // Unity logs an error that the coroutine couldn't be started.
            var routine = (IEnumerator)StandIn.Messages.Call(this, methodName, value);
            return StandIn.CoroutineRunner.Start(this, routine, methodName);
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.ToArray()) if (c.Root == routine) c.Stop(); }
        public void StopCoroutine(Coroutine routine) { routine?.runner?.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.ToArray()) if (c.MethodName == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => invokes.Add(new StandIn.InvokeEntry(methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add(new StandIn.InvokeEntry(methodName, Time.time + time, repeatRate));

        public static void print(object message) => Debug.Log(message);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            StandIn.Messages.Send(so, "Awake", null);
            StandIn.Messages.Send(so, "OnEnable", null);
            return so;
        }
    }
}
