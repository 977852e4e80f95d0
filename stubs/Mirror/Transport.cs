// Stand-in for Mirror's Transport (networking package, not available here): the base of the transport component; connections and messages reach NetworkServer and NetworkClient when the stand-in polls it at the end of each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public abstract partial class Transport : MonoBehaviour
    {
        public static Transport activeTransport;
        // Transports with an open socket: polled each frame, closed when the engine is reset.
        internal static readonly HashSet<Transport> running = new HashSet<Transport>();

        public Action OnClientConnected;
        public Action OnClientDisconnected;
        public Action<int> OnServerConnected;
        public Action<int> OnServerDisconnected;
        public Action<ArraySegment<byte>> OnClientDataReceived;
        public Action<int, ArraySegment<byte>> OnServerDataReceived;

        public abstract bool ClientConnected();
        public abstract void ClientConnect(string address);
        public abstract void ClientDisconnect();
        public abstract bool ClientSend(int channelId, ArraySegment<byte> segment);

        public abstract bool ServerActive();
        public abstract void ServerStart();
        public abstract bool ServerDisconnect(int connectionId);
        public abstract bool ServerSend(int connectionId, int channelId, ArraySegment<byte> segment);
        public abstract string ServerGetClientAddress(int connectionId);
        public abstract void ServerStop();

        public abstract void Shutdown();

        // Closing the window stops the transport.
        public virtual void OnApplicationQuit() => Shutdown();

        // Delivers what happened on the sockets since the last frame.
        internal virtual void Poll() { }
    }
}
