// Stand-in for LiteNetLib4Mirror's LiteNetLib4MirrorTransport and LiteNetLib4MirrorClient (Mirror transport, not available here): real UDP on the LiteNetLib package. The server listens on its port and lets in clients whose key holds its auth code; connects, disconnects and messages are reported at the next poll, and a client that cannot reach the address or is refused reports a disconnect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using LiteNetLib;
using UnityEngine;

namespace Mirror.LiteNetLib4Mirror
{
    public partial class LiteNetLib4MirrorTransport : Transport
    {
        const string ConnectKey = "LiteNetLib4Mirror";
        public static LiteNetLib4MirrorTransport Singleton;

        public string clientAddress = "127.0.0.1";
        public string serverIPv4BindAddress = "0.0.0.0";
        public ushort port = 7777;
        public ushort maxConnections = 20;
        public int updateTime = 15;
        public int pingInterval = 1000;
        public int disconnectTimeout = 5000;
        public int reconnectDelay = 500;
        public int maxConnectAttempts = 10;
        // Part of the connection key: a client gets in only with the server's code.
        public string authCode = "";

        NetManager server, client;
        NetPeer serverPeer;
        readonly Dictionary<int, NetPeer> clients = new Dictionary<int, NetPeer>();
        // Socket events are kept until the poll has returned, then delivered in order.
        readonly List<Action> pending = new List<Action>();

        protected virtual void Awake()
        {
            if (Singleton == null) Singleton = this;
        }

        void OnDestroy() => Shutdown();

        NetManager NewManager(EventBasedNetListener listener) => new NetManager(listener)
        {
            UpdateTime = updateTime,
            PingInterval = pingInterval,
            DisconnectTimeout = disconnectTimeout,
            ReconnectDelay = reconnectDelay,
            MaxConnectAttempts = maxConnectAttempts,
            IPv6Enabled = false,
            AutoRecycle = true
        };

        public override bool ServerActive() => server != null && server.IsRunning;

        public override void ServerStart()
        {
            if (ServerActive()) return;
            var listener = new EventBasedNetListener();
            server = NewManager(listener);
            listener.ConnectionRequestEvent += request =>
            {
                if (server.ConnectedPeersCount < maxConnections) request.AcceptIfKey(ConnectKey + authCode);
                else request.Reject();
            };
            listener.PeerConnectedEvent += peer =>
            {
                int id = peer.Id + 1;
                clients[id] = peer;
                pending.Add(() => OnServerConnected?.Invoke(id));
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                int id = peer.Id + 1;
                if (!clients.Remove(id)) return;
                pending.Add(() => OnServerDisconnected?.Invoke(id));
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                int id = peer.Id + 1;
                var data = new ArraySegment<byte>(reader.GetRemainingBytes());
                pending.Add(() => { if (clients.ContainsKey(id)) OnServerDataReceived?.Invoke(id, data); });
            };
            IPAddress bind = IPAddress.TryParse(serverIPv4BindAddress, out IPAddress parsed) ? parsed : IPAddress.Any;
            if (!server.Start(bind, IPAddress.IPv6Any, port))
            {
                Debug.LogError("LiteNetLib4Mirror: the server could not listen on UDP port " + port);
                server = null;
                return;
            }
            running.Add(this);
        }

        // Mirror's default channels: reliable and ordered, or unreliable (the newest only).
        static DeliveryMethod Delivery(int channelId) => channelId == Channels.DefaultUnreliable ? DeliveryMethod.Sequenced : DeliveryMethod.ReliableOrdered;

        public override bool ServerSend(int connectionId, int channelId, ArraySegment<byte> segment)
        {
            if (server == null || !clients.TryGetValue(connectionId, out NetPeer peer)) return false;
            peer.Send(segment.Array, segment.Offset, segment.Count, Delivery(channelId));
            return true;
        }

        public override bool ClientSend(int channelId, ArraySegment<byte> segment)
        {
            if (!ClientConnected()) return false;
            serverPeer.Send(segment.Array, segment.Offset, segment.Count, Delivery(channelId));
            return true;
        }

        public override bool ServerDisconnect(int connectionId)
        {
            if (server == null || !clients.TryGetValue(connectionId, out NetPeer peer)) return false;
            server.DisconnectPeer(peer);
            return true;
        }

        public override string ServerGetClientAddress(int connectionId)
            => clients.TryGetValue(connectionId, out NetPeer peer) ? peer.Address.ToString() : "";

        // Closes the port; the clients still connected are reported as disconnected at the next poll.
        public override void ServerStop()
        {
            if (server == null) return;
            int[] ids = clients.Keys.ToArray();
            clients.Clear();
            server.Stop();
            server = null;
            foreach (int id in ids) pending.Add(() => OnServerDisconnected?.Invoke(id));
        }

        public override bool ClientConnected() => serverPeer != null && serverPeer.ConnectionState == ConnectionState.Connected;

        public override void ClientConnect(string address)
        {
            StopClientSocket();
            clientAddress = address;
            var listener = new EventBasedNetListener();
            client = NewManager(listener);
            listener.PeerConnectedEvent += peer => pending.Add(() => OnClientConnected?.Invoke());
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                var data = new ArraySegment<byte>(reader.GetRemainingBytes());
                pending.Add(() => { if (serverPeer == peer) OnClientDataReceived?.Invoke(data); });
            };
            listener.PeerDisconnectedEvent += (peer, info) => pending.Add(() =>
            {
                StopClientSocket();
                OnClientDisconnected?.Invoke();
            });
            running.Add(this);
            try
            {
                if (client.Start()) serverPeer = client.Connect(address, port, ConnectKey + authCode);
            }
            catch (Exception e)
            {
                Debug.LogWarning("LiteNetLib4Mirror: cannot connect to " + address + ": " + e.Message);
            }
            if (serverPeer == null) pending.Add(() =>
            {
                StopClientSocket();
                OnClientDisconnected?.Invoke();
            });
        }

        public override void ClientDisconnect() => StopClientSocket();

        void StopClientSocket()
        {
            if (client == null) return;
            client.Stop();
            client = null;
            serverPeer = null;
        }

        internal int ClientPing => ClientConnected() ? serverPeer.Ping : 0;

        public override void Shutdown()
        {
            ServerStop();
            StopClientSocket();
            pending.Clear();
            running.Remove(this);
        }

        internal override void Poll()
        {
            server?.PollEvents();
            client?.PollEvents();
            while (pending.Count > 0)
            {
                Action next = pending[0];
                pending.RemoveAt(0);
                next();
            }
            if (server == null && client == null && pending.Count == 0) running.Remove(this);
        }
    }

    public static partial class LiteNetLib4MirrorClient
    {
        // Round-trip time to the host in milliseconds; 0 when not connected.
        public static int GetPing() => LiteNetLib4MirrorTransport.Singleton != null ? LiteNetLib4MirrorTransport.Singleton.ClientPing : 0;
    }
}
