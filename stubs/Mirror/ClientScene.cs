// Stand-in for Mirror's ClientScene (networking package, not available here): the local player, the ready state, Ready/AddPlayer (handled at once by the host's own server) and the registered prefabs and spawn handlers.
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

        public static bool Ready(NetworkConnection conn)
        {
            if (ready) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            if (conn == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            if (conn is ULocalConnectionToServer local) NetworkServer.OnClientReadyMessage(local.connectionToClient);
            return true;
        }

        public static bool AddPlayer(NetworkConnection readyConn)
        {
            if (readyConn != null) { ready = true; readyConnection = readyConn; }
            if (!ready) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
            if (readyConnection.identity != null) { Debug.LogError("ClientScene.AddPlayer: a PlayerController was already added. Did you call AddPlayer twice?"); return false; }
            if (readyConnection is ULocalConnectionToServer local) NetworkServer.OnAddPlayerMessage(local.connectionToClient);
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

        internal static void Shutdown()
        {
            DestroyAllClientObjects();
            prefabs.Clear();
            spawnHandlers.Clear();
            unspawnHandlers.Clear();
            readyConnection = null;
            ready = false;
            localPlayer = null;
        }

        // In the host the server still owns the objects: only their client side stops.
        static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
            {
                if (identity == null) continue;
                identity.StopClient();
                if (NetworkServer.active) continue;
                if (unspawnHandlers.TryGetValue(identity.assetId, out UnSpawnDelegate unspawn)) unspawn(identity.gameObject);
                else if (identity.sceneId != 0) { identity.ResetState(); identity.gameObject.SetActive(false); }
                else UnityEngine.Object.Destroy(identity.gameObject);
            }
            if (!NetworkServer.active) NetworkIdentity.spawned.Clear();
        }

        internal static void ResetForEngine()
        {
            localPlayer = null;
            ready = false;
            readyConnection = null;
            prefabs.Clear();
            spawnHandlers.Clear();
            unspawnHandlers.Clear();
        }
    }
}
