// Stand-in for Mirror's NetworkBehaviour (networking package, not available here): the flags of its NetworkIdentity and the start/stop callbacks that the stand-in calls.
using UnityEngine;

namespace Mirror
{
    [RequireComponent(typeof(NetworkIdentity))]
    public abstract partial class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity netIdentityCache;
        // The SyncVar values last seen by the host's frame check.
        internal object[] syncVarValues;

        public NetworkIdentity netIdentity
        {
            get
            {
                // With no NetworkIdentity this getter returns null without logging, so the flags
                // below read false, 0 or null, while Mirror logs an error and its flags throw.
                if (netIdentityCache == null) netIdentityCache = GetComponent<NetworkIdentity>();
                return netIdentityCache;
            }
        }

        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public NetworkConnection connectionToServer => netIdentity != null ? netIdentity.connectionToServer : null;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
    }
}
