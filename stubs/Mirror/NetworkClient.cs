// Stand-in for Mirror's NetworkClient (networking package, not available here): the host's local client, whose messages from the server wait in a queue until the NetworkManager's LateUpdate (or the end of the frame), and a remote client whose messages come through the transport.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    internal enum ConnectState { None, Connecting, Connected, Disconnected }

    public static partial class NetworkClient
    {
        internal static ConnectState connectState = ConnectState.None;
        public static NetworkConnection connection { get; internal set; }
        public static bool active => connectState == ConnectState.Connecting || connectState == ConnectState.Connected;
        public static bool isConnected => connectState == ConnectState.Connected;
        public static bool isLocalClient => connection is ULocalConnectionToServer;

        static readonly Queue<Action> localQueue = new Queue<Action>();
        // The NetworkManager's handlers (Mirror's message handlers).
        internal static Action<NetworkConnection> onConnect, onDisconnect, onNotReady;
        internal static Action<string> onScene;

        public static void Connect(string address)
        {
            HostLoop.Hook();
            Transport t = Transport.activeTransport;
            connectState = ConnectState.Connecting;
            connection = new NetworkConnectionToServer();
            if (t == null) { Debug.LogError("NetworkClient.Connect: no active transport"); return; }
            t.OnClientConnected = OnTransportConnected;
            t.OnClientDisconnected = OnTransportDisconnected;
            t.OnClientDataReceived = OnTransportData;
            t.ClientConnect(address);
        }

        public static void ConnectHost()
        {
            HostLoop.Hook();
            var toServer = new ULocalConnectionToServer();
            var toClient = new ULocalConnectionToClient();
            toServer.connectionToClient = toClient;
            toClient.connectionToServer = toServer;
            connection = toServer;
            NetworkServer.SetLocalConnection(toClient);
            connectState = ConnectState.Connected;
        }

        // The host's client connects to its own server: the server learns it now, the client at the next update.
        public static void ConnectLocalServer()
        {
            if (NetworkServer.localConnection == null) return;
            NetworkServer.OnConnected(NetworkServer.localConnection);
            NetworkConnection conn = connection;
            Enqueue(() => onConnect?.Invoke(conn));
        }

        // Ends host mode for the server side: it sees its local client disconnect (OnServerDisconnect).
        public static void DisconnectLocalServer()
        {
            NetworkConnectionToClient local = NetworkServer.localConnection;
            if (local == null || !NetworkServer.connections.ContainsKey(local.connectionId)) return;
            local.isReady = false;
            NetworkServer.connections.Remove(local.connectionId);
            NetworkServer.OnDisconnected(local);
        }

        public static void Disconnect()
        {
            connectState = ConnectState.Disconnected;
            ClientScene.HandleClientDisconnect(connection);
            if (isLocalClient)
            {
                connection.Disconnect();
                NetworkServer.RemoveLocalConnection();
            }
            else if (connection != null)
            {
                Transport t = Transport.activeTransport;
                if (t != null) { t.OnClientConnected = null; t.OnClientDisconnected = null; t.OnClientDataReceived = null; }
                connection.Disconnect();
            }
        }

        public static void Shutdown()
        {
            ClientScene.Shutdown();
            connectState = ConnectState.None;
            onConnect = onDisconnect = onNotReady = null;
            onScene = null;
            localQueue.Clear();
            connection = null;
        }

        internal static void Enqueue(Action message) => localQueue.Enqueue(message);

        // Handles what the host's server sent to its own client.
        internal static void Update()
        {
            while (localQueue.Count > 0)
            {
                Action message = localQueue.Dequeue();
                try { message(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void OnNotReadyMessage()
        {
            ClientScene.ready = false;
            onNotReady?.Invoke(connection);
        }

        static void OnTransportConnected()
        {
            if (connection == null || connectState != ConnectState.Connecting) return;
            connectState = ConnectState.Connected;
            onConnect?.Invoke(connection);
        }

        // A message from the server.
        static void OnTransportData(ArraySegment<byte> data)
        {
            if (!isConnected) return;
            var reader = new NetworkReader(data);
            // Messages are routed by this fixed switch on the first byte, with no RegisterHandler
            // table as in Mirror, and a type byte outside these cases is ignored.
            switch ((MessageType)reader.Read<byte>())
            {
                case MessageType.NotReady: OnNotReadyMessage(); break;
                case MessageType.Scene: onScene?.Invoke(reader.Read<string>()); break;
                case MessageType.SpawnStarted: ClientScene.OnSpawnStarted(); break;
                case MessageType.Spawn: ClientScene.OnSpawn(reader); break;
                case MessageType.SpawnFinished: ClientScene.OnSpawnFinished(); break;
                case MessageType.Destroy: ClientScene.OnDestroyMessage(reader.Read<uint>()); break;
                case MessageType.SyncVars: ClientScene.OnSyncVars(reader); break;
                case MessageType.Rpc: RemoteCalls.Receive(reader, null); break;
                case MessageType.OwnerState: OwnerState.Receive(reader, data, null); break;
            }
        }

        static void OnTransportDisconnected()
        {
            if (connection == null || !active) return;
            connectState = ConnectState.Disconnected;
            ClientScene.HandleClientDisconnect(connection);
            onDisconnect?.Invoke(connection);
        }

        internal static void ResetForEngine()
        {
            connectState = ConnectState.None;
            connection = null;
            localQueue.Clear();
            onConnect = onDisconnect = onNotReady = null;
            onScene = null;
        }
    }
}
