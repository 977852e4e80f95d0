// Stand-in for Mirror's NetworkServer (networking package, not available here): connections, spawning and unspawning in one process; the host's own client is told of spawns through the local queue, remote clients only connect and disconnect.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static partial class NetworkServer
    {
        static bool initialized;
        public static int maxConnections;
        // The game hosts offline: StartHost opens no port, the transport listens only when the game calls ServerStart itself.
        public static bool dontListen = true;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static NetworkConnectionToClient localConnection { get; private set; }
        public static bool localClientActive => localConnection != null;
        public static bool active { get; private set; }

        // The NetworkManager's handlers (Mirror's message handlers).
        internal static Action<NetworkConnection> onConnect, onDisconnect, onReady, onAddPlayer;

        public static void Listen(int maxConns)
        {
            HostLoop.Hook();
            if (!initialized)
            {
                initialized = true;
                connections.Clear();
            }
            maxConnections = maxConns;
            Transport t = Transport.activeTransport;
            if (t != null)
            {
                t.OnServerConnected = OnTransportConnected;
                t.OnServerDisconnected = OnTransportDisconnected;
                if (!dontListen) t.ServerStart();
            }
            active = true;
        }

        public static void Shutdown()
        {
            if (initialized)
            {
                DisconnectAll();
                if (!dontListen && Transport.activeTransport != null) Transport.activeTransport.ServerStop();
                initialized = false;
            }
            active = false;
            onConnect = onDisconnect = onReady = onAddPlayer = null;
            CleanupNetworkIdentities();
            NetworkIdentity.ResetNextNetworkId();
        }

        public static void DisconnectAll()
        {
            foreach (NetworkConnectionToClient conn in connections.Values.ToArray())
            {
                conn.Disconnect();
                if (conn.connectionId != NetworkConnection.LocalConnectionId) OnDisconnected(conn);
            }
            connections.Clear();
            localConnection = null;
            active = false;
        }

        static void CleanupNetworkIdentities()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
            {
                if (identity == null) continue;
                if (identity.sceneId != 0)
                {
                    DestroyObject(identity, false);
                    identity.gameObject.SetActive(false);
                }
                else DestroyObject(identity, true);
            }
            NetworkIdentity.spawned.Clear();
        }

        internal static void SetLocalConnection(ULocalConnectionToClient conn)
        {
            if (localConnection != null) { Debug.LogError("Local Connection already exists"); return; }
            localConnection = conn;
        }

        internal static void RemoveLocalConnection()
        {
            if (localConnection != null)
            {
                localConnection.Disconnect();
                localConnection = null;
            }
            connections.Remove(NetworkConnection.LocalConnectionId);
        }

        internal static void OnConnected(NetworkConnectionToClient conn)
        {
            connections[conn.connectionId] = conn;
            onConnect?.Invoke(conn);
        }

        internal static void OnDisconnected(NetworkConnection conn)
        {
            if (onDisconnect != null) onDisconnect(conn);
            else DestroyPlayerForConnection(conn);
        }

        // A remote client reached the listening transport.
        static void OnTransportConnected(int connectionId)
        {
            Transport t = Transport.activeTransport;
            if (!active || connectionId == NetworkConnection.LocalConnectionId || connections.ContainsKey(connectionId) || connections.Count >= maxConnections)
            {
                if (t != null) t.ServerDisconnect(connectionId);
                return;
            }
            OnConnected(new NetworkConnectionToClient(connectionId));
        }

        static void OnTransportDisconnected(int connectionId)
        {
            if (!connections.TryGetValue(connectionId, out NetworkConnectionToClient conn)) return;
            conn.isReady = false;
            connections.Remove(connectionId);
            OnDisconnected(conn);
        }

        // The host's client sent Ready or AddPlayer: the server side runs at once, as Mirror's local connection does.
        internal static void OnClientReadyMessage(NetworkConnection conn)
        {
            if (onReady != null) onReady(conn);
            else SetClientReady(conn);
        }
        internal static void OnAddPlayerMessage(NetworkConnection conn) => onAddPlayer?.Invoke(conn);

        public static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
            if (conn is ULocalConnectionToClient)
                foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray()) ShowToHost(identity);
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (!conn.isReady) return;
            conn.isReady = false;
            if (conn is ULocalConnectionToClient) NetworkClient.Enqueue(NetworkClient.OnNotReadyMessage);
        }

        public static void SetAllClientsNotReady()
        {
            foreach (NetworkConnectionToClient conn in connections.Values.ToArray()) SetClientNotReady(conn);
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return; }
            if (obj.isAsset) { Debug.LogError("GameObject " + obj.name + " is a prefab, it can't be spawned."); return; }
            identity.connectionToClient = ownerConnection as NetworkConnectionToClient;
            if (ownerConnection is ULocalConnectionToClient) identity.hasAuthority = true;
            identity.StartServer();
            ShowToHost(identity);
        }

        public static void Spawn(GameObject obj, GameObject ownerPlayer)
        {
            NetworkIdentity owner = ownerPlayer != null ? ownerPlayer.GetComponent<NetworkIdentity>() : null;
            if (owner == null) { Debug.LogError("Player object has no NetworkIdentity"); return; }
            if (owner.connectionToClient == null) { Debug.LogError("Player object is not a player."); return; }
            Spawn(obj, owner.connectionToClient);
        }

        // Spawns the scene's NetworkIdentity objects that are not spawned yet (activating them first, as Mirror does).
        public static bool SpawnObjects()
        {
            if (!active) return false;
            var found = new List<NetworkIdentity>();
            var seen = new HashSet<ulong>();
            foreach (GameObject go in StandIn.Engine.SceneObjects())
            {
                NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
                if (identity == null || identity.sceneId == 0) continue;
                // A copy of a scene object carries its scene id; only the first one is the scene object.
                if (!seen.Add(identity.sceneId)) { identity.sceneId = 0; continue; }
                if (go.hideFlags == HideFlags.NotEditable || go.hideFlags == HideFlags.HideAndDontSave) continue;
                if (identity.netId == 0) found.Add(identity);
            }
            foreach (NetworkIdentity identity in found) if (identity != null) identity.gameObject.SetActive(true);
            foreach (NetworkIdentity identity in found) if (identity != null && identity.netId == 0) Spawn(identity.gameObject);
            return true;
        }

        // OnStartClient for the objects the server spawned before the host's client existed.
        internal static void ActivateHostScene()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
                if (identity != null) identity.StartClient();
        }

        static void ShowToHost(NetworkIdentity identity)
        {
            if (localConnection == null || !localConnection.isReady) return;
            ULocalConnectionToClient local = (ULocalConnectionToClient)localConnection;
            NetworkClient.Enqueue(() => ClientScene.OnHostClientSpawn(identity, local));
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (identity == null) { Debug.LogWarning("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player); return false; }
            if (conn.identity != null) { Debug.Log("AddPlayer: player object already exists"); return false; }
            conn.identity = identity;
            identity.connectionToClient = conn as NetworkConnectionToClient;
            if (conn is ULocalConnectionToClient)
            {
                identity.hasAuthority = true;
                ClientScene.InternalAddPlayer(identity);
            }
            SetClientReady(conn);
            if (identity.netId == 0) Spawn(player, identity.connectionToClient);
            else ShowToHost(identity);
            return true;
        }

        public static void DestroyPlayerForConnection(NetworkConnection conn)
        {
            conn.DestroyOwnedObjects();
            if (conn.identity != null) DestroyObject(conn.identity, true);
            conn.identity = null;
        }

        public static void Destroy(GameObject obj) => DestroyObject(obj, true);

        static void DestroyObject(GameObject obj, bool destroyServerObject)
        {
            if (obj == null) { Debug.Log("NetworkServer DestroyObject is null"); return; }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) DestroyObject(identity, destroyServerObject);
        }

        static void DestroyObject(NetworkIdentity identity, bool destroyServerObject)
        {
            if (identity.netId != 0 && NetworkIdentity.spawned.TryGetValue(identity.netId, out NetworkIdentity entry) && ReferenceEquals(entry, identity))
                NetworkIdentity.spawned.Remove(identity.netId);
            identity.connectionToClient?.RemoveOwnedObject(identity);
            if (NetworkClient.active && localClientActive) identity.StopClient();
            identity.StopServer();
            if (destroyServerObject)
            {
                identity.destroyCalled = true;
                UnityEngine.Object.Destroy(identity.gameObject);
            }
            else identity.ResetState();
        }

        // The engine is reset: stop callbacks for what is spawned, then forget everything.
        internal static void ResetForEngine()
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
            {
                if (ReferenceEquals(identity, null)) continue;
                identity.StopClient();
                identity.StopServer();
                identity.ResetState();
            }
            NetworkIdentity.spawned.Clear();
            NetworkIdentity.ResetNextNetworkId();
            connections.Clear();
            localConnection = null;
            active = initialized = false;
            dontListen = true;
            maxConnections = 0;
            onConnect = onDisconnect = onReady = onAddPlayer = null;
        }
    }
}
