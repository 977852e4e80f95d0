// The Mirror stand-in's end-of-frame work (not a Mirror name): polls the transports, delivers the host's local messages, calls SyncVar hooks on a change, and clears the network state when the engine is reset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    internal static class HostLoop
    {
        sealed class SyncField
        {
            public FieldInfo field;
            public MethodInfo hook;
        }

        static readonly Dictionary<Type, SyncField[]> fieldCache = new Dictionary<Type, SyncField[]>();
        static bool resetHooked, frameHooked;

        // Subscribes to the engine's events: Resetting once, FrameEnded once after each reset.
        internal static void Hook()
        {
            if (!resetHooked) { resetHooked = true; StandIn.Engine.Resetting += OnResetting; }
            if (!frameHooked) { frameHooked = true; StandIn.Engine.FrameEnded += OnFrameEnded; }
        }

        static void OnFrameEnded()
        {
            foreach (Transport t in Transport.running.ToArray())
            {
                try { t.Poll(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            NetworkClient.Update();
            CheckSyncVars();
        }

        static SyncField[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out SyncField[] found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var list = new List<SyncField>();
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    SyncVarAttribute attr = f.GetCustomAttribute<SyncVarAttribute>();
                    if (attr == null) continue;
                    list.Add(new SyncField { field = f, hook = string.IsNullOrEmpty(attr.hook) ? null : FindHook(type, attr.hook, f.FieldType) });
                }
            return fieldCache[type] = list.ToArray();
        }

        static MethodInfo FindHook(Type type, string name, Type valueType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo single = null;
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 2 && p[0].ParameterType == valueType && p[1].ParameterType == valueType) return m;
                    if (p.Length == 1 && p[0].ParameterType == valueType && single == null) single = m;
                }
            if (single == null) Debug.LogError("SyncVar hook " + name + " not found on " + type.Name);
            return single;
        }

        // Remembers the SyncVar values of behaviours that have none remembered yet.
        internal static void Snapshot(NetworkIdentity identity)
        {
            foreach (NetworkBehaviour nb in identity.GetComponents<NetworkBehaviour>())
                if (nb.syncVarValues == null) nb.syncVarValues = Fields(nb.GetType()).Select(f => f.field.GetValue(nb)).ToArray();
        }

        static bool Same(object a, object b)
        {
            if (a is UnityEngine.Object || b is UnityEngine.Object) return ReferenceEquals(a, b);
            return Equals(a, b);
        }

        // Calls the hook with (old, new) for each SyncVar of a spawned object whose value changed since the last look.
        static void CheckSyncVars()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
            {
                if (identity == null)
                {
                    foreach (var pair in NetworkIdentity.spawned.Where(p => ReferenceEquals(p.Value, identity)).ToArray()) NetworkIdentity.spawned.Remove(pair.Key);
                    continue;
                }
                foreach (NetworkBehaviour nb in identity.NetworkBehaviours)
                {
                    if (nb == null) continue;
                    SyncField[] fields = Fields(nb.GetType());
                    if (fields.Length == 0) continue;
                    if (nb.syncVarValues == null) { nb.syncVarValues = fields.Select(f => f.field.GetValue(nb)).ToArray(); continue; }
                    for (int i = 0; i < fields.Length; i++)
                    {
                        object now = fields[i].field.GetValue(nb), old = nb.syncVarValues[i];
                        if (Same(old, now)) continue;
                        nb.syncVarValues[i] = now;
                        MethodInfo hook = fields[i].hook;
                        if (hook == null) continue;
                        try { hook.Invoke(nb, hook.GetParameters().Length == 2 ? new[] { old, now } : new[] { now }); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                        // A value the hook itself sets does not call the hook again, as Mirror's hook guard.
                        nb.syncVarValues[i] = fields[i].field.GetValue(nb);
                    }
                }
            }
        }

        // The engine is reset: the game's network manager goes first (its OnDestroy closes what it opened), then the network state.
        static void OnResetting()
        {
            frameHooked = false;
            NetworkManager manager = NetworkManager.singleton;
            if (manager != null) UnityEngine.Object.DestroyImmediate(manager.gameObject);
            NetworkClient.ResetForEngine();
            NetworkServer.ResetForEngine();
            ClientScene.ResetForEngine();
            foreach (Transport t in Transport.running.ToArray())
            {
                try { t.Shutdown(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Transport.running.Clear();
            Transport.activeTransport = null;
            LiteNetLib4Mirror.LiteNetLib4MirrorTransport.Singleton = null;
            NetworkManager.ResetStatics();
        }
    }
}
