// Stand-in for Mirror's ClientScene (networking package, not available here): the local player, the ready state, Ready/AddPlayer (handled at once by the host's own server, sent by a remote client), the registered prefabs and spawn handlers, and a remote client's spawn, destroy and SyncVar messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public delegate GameObject SpawnDelegate(Vector3 position, Guid assetId);
    public delegate void UnSpawnDelegate(GameObject spawned);

    public static partial class ClientScene
    {
        public static NetworkIdentity localPlayer { get; private set; }
        public static bool ready { get; internal set; }
        public static NetworkConnection readyConnection { get; private set; }
        public static readonly Dictionary<Guid, GameObject> prefabs = new Dictionary<Guid, GameObject>();
        internal static readonly Dictionary<Guid, SpawnDelegate> spawnHandlers = new Dictionary<Guid, SpawnDelegate>();
        internal static readonly Dictionary<Guid, UnSpawnDelegate> unspawnHandlers = new Dictionary<Guid, UnSpawnDelegate>();
        // Objects spawned between the server's start and finish messages start their client side together at the finish.
        static bool spawnFinished = true;

        public static bool Ready(NetworkConnection conn)
        {
            if (ready) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            if (conn == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            // Mirror sends a ReadyMessage over the connection in every case. This stub instead
            // calls the server's ready handler at once when the connection is the host's own local
            // one, and otherwise sends only a bare Ready message type.
            if (conn is ULocalConnectionToServer local) NetworkServer.OnClientReadyMessage(local.connectionToClient);
            else conn.Send(new NetworkWriter(MessageType.Ready));
            return true;
        }

        public static bool AddPlayer(NetworkConnection readyConn)
        {
            if (readyConn != null) { ready = true; readyConnection = readyConn; }
            if (!ready) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
            if (readyConnection.identity != null) { Debug.LogError("ClientScene.AddPlayer: a PlayerController was already added. Did you call AddPlayer twice?"); return false; }
            // Mirror sends an AddPlayerMessage over the ready connection in every case. This stub
            // instead calls the server's add-player handler at once for the host's own local
            // connection, and otherwise sends only a bare AddPlayer message type.
            if (readyConnection is ULocalConnectionToServer local) NetworkServer.OnAddPlayerMessage(local.connectionToClient);
            else readyConnection.Send(new NetworkWriter(MessageType.AddPlayer));
            return true;
        }

        public static void RegisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = Identity(prefab);
            if (identity != null) prefabs[identity.assetId] = prefab;
        }

        public static void RegisterPrefab(GameObject prefab, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
        {
            NetworkIdentity identity = Identity(prefab);
            if (identity == null) return;
            if (spawnHandler == null || unspawnHandler == null) { Debug.LogError("RegisterPrefab custom spawn function null for " + identity.assetId); return; }
            spawnHandlers[identity.assetId] = spawnHandler;
            unspawnHandlers[identity.assetId] = unspawnHandler;
        }


        static NetworkIdentity Identity(GameObject prefab)
        {
            if (prefab == null) { Debug.LogError("Could not register prefab because it was null"); return null; }
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component"); return null; }
            if (identity.assetId == Guid.Empty) { Debug.LogError("Can not Register '" + prefab.name + "' because it had empty assetid."); return null; }
            return identity;
        }

        internal static void InternalAddPlayer(NetworkIdentity identity)
        {
            localPlayer = identity;
            if (readyConnection != null) readyConnection.identity = identity;
        }

        internal static void ClearLocalPlayer() => localPlayer = null;

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (readyConnection == conn && ready)
            {
                ready = false;
                readyConnection = null;
            }
        }

        // The host's server spawned an object: its client side starts, with authority and as local player when it is.
        internal static void OnHostClientSpawn(NetworkIdentity identity, ULocalConnectionToClient conn)
        {
            if (identity == null || !NetworkIdentity.spawned.TryGetValue(identity.netId, out NetworkIdentity entry) || !ReferenceEquals(entry, identity)) return;
            bool isLocal = conn.identity == identity;
            if (isLocal) InternalAddPlayer(identity);
            identity.hasAuthority = ReferenceEquals(identity.connectionToClient, conn);
            identity.NotifyAuthority();
            identity.StartClient();
            if (isLocal) identity.StartLocalPlayer();
        }

        internal static void OnSpawnStarted() => spawnFinished = false;

        internal static void OnSpawnFinished()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.OrderBy(i => i.netId).ToArray()) if (identity != null) StartOnClient(identity);
            spawnFinished = true;
        }

        // The server spawned an object, or sends one again: a scene object by its scene id, a prefab's copy through
        // its spawn handler or its registered prefab; then its place and SyncVars, and its client side starts.
        internal static void OnSpawn(NetworkReader reader)
        {
            uint netId = reader.Read<uint>();
            bool isLocalPlayer = reader.Read<bool>(), isOwner = reader.Read<bool>();
            ulong sceneId = reader.Read<ulong>();
            Guid assetId = reader.Read<Guid>();
            Vector3 position = reader.Read<Vector3>();
            Quaternion rotation = reader.Read<Quaternion>();
            Vector3 scale = reader.Read<Vector3>();
            if (!NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity identity) || identity == null)
                identity = sceneId != 0 ? SpawnSceneObject(sceneId) : SpawnPrefab(assetId, position, rotation);
            if (identity == null) return;
            identity.netId = netId;
            NetworkIdentity.spawned[netId] = identity;
            identity.isClient = true;
            identity.connectionToServer = NetworkClient.connection;
            identity.hasAuthority = isOwner;
            if (isLocalPlayer) InternalAddPlayer(identity);
            identity.transform.localPosition = position;
            identity.transform.localRotation = rotation;
            identity.transform.localScale = scale;
            foreach (NetworkBehaviour nb in identity.NetworkBehaviours) HostLoop.ReadSyncVars(nb, reader);
            if (spawnFinished) StartOnClient(identity);
        }

        static NetworkIdentity SpawnSceneObject(ulong sceneId)
        {
            NetworkIdentity identity = StandIn.Engine.SceneObjects().Select(g => g.GetComponent<NetworkIdentity>()).FirstOrDefault(i => i != null && i.sceneId == sceneId && i.netId == 0);
            if (identity == null) { Debug.LogError("Spawn scene object not found for " + sceneId.ToString("X")); return null; }
            identity.gameObject.SetActive(true);
            return identity;
        }

        static NetworkIdentity SpawnPrefab(Guid assetId, Vector3 position, Quaternion rotation)
        {
            GameObject obj = spawnHandlers.TryGetValue(assetId, out SpawnDelegate handler) ? handler(position, assetId)
                : prefabs.TryGetValue(assetId, out GameObject prefab) ? UnityEngine.Object.Instantiate(prefab, position, rotation) : null;
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null) Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId);
            return identity;
        }

        static void StartOnClient(NetworkIdentity identity)
        {
            identity.NotifyAuthority();
            identity.StartClient();
            if (identity == localPlayer) identity.StartLocalPlayer();
        }

        internal static void OnDestroyMessage(uint netId)
        {
            if (!NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity identity)) return;
            NetworkIdentity.spawned.Remove(netId);
            if (identity != null) Unspawn(identity);
        }

        // A client's copy goes: through the unspawn handler, as a scene object that is put back, or destroyed.
        static void Unspawn(NetworkIdentity identity)
        {
            identity.StopClient();
            if (unspawnHandlers.TryGetValue(identity.assetId, out UnSpawnDelegate unspawn)) unspawn(identity.gameObject);
            else if (identity.sceneId != 0) { identity.ResetState(); identity.gameObject.SetActive(false); }
            else UnityEngine.Object.Destroy(identity.gameObject);
        }

        internal static void OnSyncVars(NetworkReader reader)
        {
            uint netId = reader.Read<uint>();
            int index = reader.Read<int>();
            ulong changed = reader.Read<ulong>();
            if (NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity identity) && identity != null && index >= 0 && index < identity.NetworkBehaviours.Length)
                HostLoop.ReadSyncVars(identity.NetworkBehaviours[index], reader, changed);
        }

        internal static void Shutdown()
        {
            DestroyAllClientObjects();
            prefabs.Clear();
            spawnHandlers.Clear();
            unspawnHandlers.Clear();
            readyConnection = null;
            ready = false;
            localPlayer = null;
            spawnFinished = true;
        }

        // In the host the server still owns the objects: only their client side stops.
        static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
            {
                if (identity == null) continue;
                if (NetworkServer.active) identity.StopClient();
                else Unspawn(identity);
            }
            if (!NetworkServer.active) NetworkIdentity.spawned.Clear();
        }

        internal static void ResetForEngine()
        {
            spawnFinished = true;
            localPlayer = null;
            ready = false;
            readyConnection = null;
            prefabs.Clear();
            spawnHandlers.Clear();
            unspawnHandlers.Clear();
        }
    }
}
