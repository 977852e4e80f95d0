// The Mirror stand-in's end-of-frame work (not a Mirror name): polls the transports, delivers the host's local messages, sends the server's SyncVar changes to the clients and calls their hooks, and clears the network state when the engine is reset.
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
            if (!frameHooked) { frameHooked = true; StandIn.Engine.FrameEnded += OnFrameEnded; RemoteCalls.Patch(); }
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

        // On the server: calls the hook with (old, new) for each SyncVar of a spawned object whose value changed
        // since the last look, and sends the changes to the ready clients. A client gets its values from the server.
        static void CheckSyncVars()
        {
            if (!NetworkServer.active) return;
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
            {
                if (identity == null)
                {
                    foreach (var pair in NetworkIdentity.spawned.Where(p => ReferenceEquals(p.Value, identity)).ToArray()) NetworkIdentity.spawned.Remove(pair.Key);
                    continue;
                }
                NetworkBehaviour[] behaviours = identity.NetworkBehaviours;
                for (int index = 0; index < behaviours.Length; index++)
                {
                    NetworkBehaviour nb = behaviours[index];
                    if (nb == null) continue;
                    SyncField[] fields = Fields(nb.GetType());
                    if (fields.Length == 0) continue;
                    if (nb.syncVarValues == null) { nb.syncVarValues = fields.Select(f => f.field.GetValue(nb)).ToArray(); continue; }
                    ulong changed = 0;
                    for (int i = 0; i < fields.Length; i++)
                    {
                        object now = fields[i].field.GetValue(nb), old = nb.syncVarValues[i];
                        if (Same(old, now)) continue;
                        changed |= 1UL << i;
                        nb.syncVarValues[i] = now;
                        CallHook(nb, fields[i], old, now);
                        // A value the hook itself sets does not call the hook again, as Mirror's hook guard.
                        nb.syncVarValues[i] = fields[i].field.GetValue(nb);
                    }
                    if (changed == 0 || identity.netId == 0) continue;
                    var message = new NetworkWriter(MessageType.SyncVars);
                    message.Write(identity.netId);
                    message.Write(index);
                    message.Write(changed);
                    for (int i = 0; i < fields.Length; i++) if ((changed & 1UL << i) != 0) message.Write(nb.syncVarValues[i], fields[i].field.FieldType);
                    NetworkServer.SendToReady(message);
                }
            }
        }

        static void CallHook(NetworkBehaviour nb, SyncField field, object old, object now)
        {
            MethodInfo hook = field.hook;
            if (hook == null) return;
            try { hook.Invoke(nb, hook.GetParameters().Length == 2 ? new[] { old, now } : new[] { now }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // Every SyncVar of the object, for its spawn message.
        internal static void WriteSyncVars(NetworkIdentity identity, NetworkWriter message)
        {
            foreach (NetworkBehaviour nb in identity.NetworkBehaviours)
                foreach (SyncField f in Fields(nb.GetType())) message.Write(f.field.GetValue(nb), f.field.FieldType);
        }

        // On a client: sets the values the server sent (all of them, or the ones marked changed) and calls the hook of
        // each that differs from the value here.
        internal static void ReadSyncVars(NetworkBehaviour nb, NetworkReader reader, ulong which = ulong.MaxValue)
        {
            SyncField[] fields = Fields(nb.GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                if ((which & 1UL << i) == 0) continue;
                object now = reader.Read(fields[i].field.FieldType), old = fields[i].field.GetValue(nb);
                fields[i].field.SetValue(nb, now);
                if (!Same(old, now)) CallHook(nb, fields[i], old, now);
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
            NetworkIdentity.ResetIds();
        }
    }
}
