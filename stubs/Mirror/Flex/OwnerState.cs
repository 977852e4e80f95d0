// The Flex components' sending (not a Mirror or Flex name): the side with authority over an object – the client that owns it, or the server for an object no remote client owns – sends a component's state when it changes; the server takes a client's state and passes it on to the other ready clients.
using System;

namespace Mirror
{
    internal interface IOwnerState
    {
        void Apply(NetworkReader reader);
    }

    internal static class OwnerState
    {
        internal static bool IsOwner(NetworkBehaviour nb)
            => nb.netId != 0 && (nb.isServer ? nb.connectionToClient == null || nb.connectionToClient is ULocalConnectionToClient : nb.hasAuthority);

        // A message for the component's state, which the caller writes after this.
        internal static NetworkWriter Message(NetworkBehaviour nb)
        {
            var message = new NetworkWriter(MessageType.OwnerState);
            message.Write(nb.netId);
            message.Write(Array.IndexOf(nb.netIdentity.NetworkBehaviours, nb));
            return message;
        }

        internal static void Send(NetworkBehaviour nb, NetworkWriter message)
        {
            if (nb.isServer) NetworkServer.SendToReady(message, nb.connectionToClient, Channels.DefaultUnreliable);
            else if (NetworkClient.isConnected) NetworkClient.connection.Send(message, Channels.DefaultUnreliable);
        }

        // On the server from the owning client (sender), or on a client from the server (no sender).
        internal static void Receive(NetworkReader reader, ArraySegment<byte> data, NetworkConnection sender)
        {
            uint netId = reader.Read<uint>();
            int index = reader.Read<int>();
            if (!NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity identity) || identity == null || index < 0 || index >= identity.NetworkBehaviours.Length) return;
            if (!(identity.NetworkBehaviours[index] is IOwnerState state)) return;
            if (sender != null)
            {
                if (identity.connectionToClient != sender) return;
                NetworkServer.SendToReady(new NetworkWriter(data), sender, Channels.DefaultUnreliable);
            }
            else if (identity.hasAuthority) return;
            state.Apply(reader);
        }
    }
}
