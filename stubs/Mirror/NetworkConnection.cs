// Stand-in for Mirror's NetworkConnection and its subclasses (networking package, not available here): the host's local pair of connections, and remote ones whose messages go through the transport.
using System.Collections.Generic;
using System.Linq;

namespace Mirror
{
    public abstract partial class NetworkConnection
    {
        public const int LocalConnectionId = 0;
        public readonly int connectionId;
        public bool isAuthenticated;
        public bool isReady;
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> clientOwnedObjects = new HashSet<NetworkIdentity>();

        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }

        public abstract string address { get; }
        public abstract void Disconnect();
        // Sends a message to the other side; the host's local connections hand on directly instead.
        internal virtual void Send(NetworkWriter message, int channelId = Channels.DefaultReliable) { }

        internal void AddOwnedObject(NetworkIdentity obj) => clientOwnedObjects.Add(obj);
        internal void RemoveOwnedObject(NetworkIdentity obj) => clientOwnedObjects.Remove(obj);

        internal void DestroyOwnedObjects()
        {
            foreach (NetworkIdentity owned in clientOwnedObjects.ToArray())
                if (owned != null) NetworkServer.Destroy(owned.gameObject);
            clientOwnedObjects.Clear();
        }

        public override string ToString() => "connection(" + connectionId + ")";
    }

    public partial class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) : base(connectionId) { }

        public override string address => Transport.activeTransport != null ? Transport.activeTransport.ServerGetClientAddress(connectionId) : "";

        // The transport reports the disconnect later; the server then calls OnServerDisconnect.
        public override void Disconnect()
        {
            isReady = false;
            if (Transport.activeTransport != null) Transport.activeTransport.ServerDisconnect(connectionId);
        }

        internal override void Send(NetworkWriter message, int channelId = Channels.DefaultReliable) => Transport.activeTransport?.ServerSend(connectionId, channelId, message.ToArraySegment());
    }

    public partial class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(LocalConnectionId) { }

        public override string address => Transport.activeTransport is LiteNetLib4Mirror.LiteNetLib4MirrorTransport t ? t.clientAddress : "";

        public override void Disconnect()
        {
            isReady = false;
            ClientScene.HandleClientDisconnect(this);
            if (Transport.activeTransport != null) Transport.activeTransport.ClientDisconnect();
        }

        internal override void Send(NetworkWriter message, int channelId = Channels.DefaultReliable) => Transport.activeTransport?.ClientSend(channelId, message.ToArraySegment());
    }

    // The host's connection as the server sees its own client.
    internal class ULocalConnectionToClient : NetworkConnectionToClient
    {
        internal ULocalConnectionToServer connectionToServer;
        public ULocalConnectionToClient() : base(LocalConnectionId) { }
        public override string address => "localhost";
        /// <summary>
        /// Anything sent on this connection is dropped in this stub, while Mirror's local
        /// connection passes it on to the host's own client; here the server reaches that client
        /// through NetworkClient's queue instead, as ShowToHost and SetClientNotReady do.
        /// </summary>
        internal override void Send(NetworkWriter message, int channelId = Channels.DefaultReliable) { }
        public override void Disconnect()
        {
            isReady = false;
            if (connectionToServer != null) connectionToServer.isReady = false;
        }
    }

    // The host's client side of the same connection.
    internal class ULocalConnectionToServer : NetworkConnectionToServer
    {
        internal ULocalConnectionToClient connectionToClient;
        public override string address => "localhost";
        /// <summary>
        /// This is dropped as well, unlike in Mirror, where the host client's messages reach the
        /// server's local connection; NetworkServer's OnClientReadyMessage and OnAddPlayerMessage
        /// run the server side directly instead.
        /// </summary>
        internal override void Send(NetworkWriter message, int channelId = Channels.DefaultReliable) { }
        public override void Disconnect()
        {
            isReady = false;
            if (connectionToClient != null) connectionToClient.isReady = false;
        }
    }
}
