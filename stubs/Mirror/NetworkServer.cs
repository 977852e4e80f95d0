// Stand-in for Mirror's NetworkServer (networking package, not available here): connections, their ready state and players, spawning and destroying; the host's own client is told of spawns through the local queue, ready remote clients by spawn and destroy messages through the transport.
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
                t.OnServerDataReceived = OnTransportData;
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

        // A remote client's message.
        static void OnTransportData(int connectionId, ArraySegment<byte> data)
        {
            if (!connections.TryGetValue(connectionId, out NetworkConnectionToClient conn)) return;
            var reader = new NetworkReader(data);
            switch ((MessageType)reader.Read<byte>())
            {
                case MessageType.Ready: OnClientReadyMessage(conn); break;
                case MessageType.AddPlayer: OnAddPlayerMessage(conn); break;
                case MessageType.Command: RemoteCalls.Receive(reader, conn); break;
                case MessageType.OwnerState: OwnerState.Receive(reader, data, conn); break;
            }
        }

        // The remote clients that are ready (the host's own client is told directly).
        internal static IEnumerable<NetworkConnectionToClient> ReadyConnections()
            => connections.Values.Where(c => c.isReady && !(c is ULocalConnectionToClient)).ToArray();

        internal static void SendToReady(NetworkWriter message, NetworkConnection except = null, int channelId = Channels.DefaultReliable)
        {
            foreach (NetworkConnectionToClient conn in ReadyConnections()) if (conn != except) conn.Send(message, channelId);
        }

        // The object as this client is to have it: where it is, its SyncVars, and whether it is this client's player and owned by it.
        static void SendSpawn(NetworkIdentity identity, NetworkConnection conn)
        {
            var message = new NetworkWriter(MessageType.Spawn);
            message.Write(identity.netId);
            message.Write(conn.identity == identity);
            message.Write(identity.connectionToClient == conn);
            message.Write(identity.sceneId);
            message.Write(identity.assetId);
            message.Write(identity.transform.localPosition);
            message.Write(identity.transform.localRotation);
            message.Write(identity.transform.localScale);
            HostLoop.WriteSyncVars(identity, message);
            conn.Send(message);
        }

        // The host's client sent Ready or AddPlayer: the server side runs at once, as Mirror's local connection does.
        internal static void OnClientReadyMessage(NetworkConnection conn)
        {
            if (onReady != null) onReady(conn);
            else SetClientReady(conn);
        }
        internal static void OnAddPlayerMessage(NetworkConnection conn) => onAddPlayer?.Invoke(conn);

        // A client that becomes ready is sent every spawned object, between the start and finish messages.
        public static void SetClientReady(NetworkConnection conn)
        {
            bool wasReady = conn.isReady;
            conn.isReady = true;
            if (conn is ULocalConnectionToClient)
                foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray()) ShowToHost(identity);
            else if (!wasReady)
            {
                conn.Send(new NetworkWriter(MessageType.SpawnStarted));
                // Every ready remote client gets every spawned object, here and in Spawn. This
                // stub has no observers or interest management, which in Mirror decide which
                // connections are sent an object at all.
                foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.OrderBy(i => i.netId).ToArray()) if (identity != null) SendSpawn(identity, conn);
                conn.Send(new NetworkWriter(MessageType.SpawnFinished));
            }
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (!conn.isReady) return;
            conn.isReady = false;
            if (conn is ULocalConnectionToClient) NetworkClient.Enqueue(NetworkClient.OnNotReadyMessage);
            else conn.Send(new NetworkWriter(MessageType.NotReady));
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
            foreach (NetworkConnectionToClient conn in ReadyConnections()) SendSpawn(identity, conn);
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
            else if (conn is ULocalConnectionToClient) ShowToHost(identity);
            else SendSpawn(identity, conn);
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
            {
                NetworkIdentity.spawned.Remove(identity.netId);
                var message = new NetworkWriter(MessageType.Destroy);
                message.Write(identity.netId);
                // The destroy message goes to every ready remote client, where Mirror sends it
                // only to the object's observers.
                SendToReady(message);
            }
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
            // This puts back the value the stub starts with. Mirror's own NetworkServer.dontListen
            // defaults to false, so there a host opens the transport's port unless the game sets
            // it.
            dontListen = true;
            maxConnections = 0;
            onConnect = onDisconnect = onReady = onAddPlayer = null;
        }
    }
}
