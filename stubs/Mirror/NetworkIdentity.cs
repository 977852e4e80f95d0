// Stand-in for Mirror's NetworkIdentity (networking package, not available here): netIds, the spawned table, server/client/authority flags and the start/stop callbacks of the object's NetworkBehaviours.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    [DisallowMultipleComponent]
    public sealed partial class NetworkIdentity : MonoBehaviour
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextNetworkId = 1;
        static ulong nextSceneId = 1;

        // Prefab assets get their asset id when built (a copy keeps it); objects built live in a scene get a scene id.
        [SerializeField] string m_AssetId;
        [HideInInspector] public ulong sceneId;

        NetworkBehaviour[] networkBehavioursCache;
        NetworkConnectionToClient connectionToClientValue;
        bool clientStarted, localPlayerStarted, hadAuthority;
        internal bool destroyCalled;

        NetworkIdentity()
        {
            m_AssetId = Guid.NewGuid().ToString("N");
            if (!StandIn.Engine.BuildingAssets) sceneId = nextSceneId++;
        }

        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public bool isLocalPlayer => ClientScene.localPlayer == this;
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public NetworkConnection connectionToServer { get; internal set; }

        public NetworkConnectionToClient connectionToClient
        {
            get => connectionToClientValue;
            internal set
            {
                connectionToClientValue?.RemoveOwnedObject(this);
                connectionToClientValue = value;
                connectionToClientValue?.AddOwnedObject(this);
            }
        }

        public Guid assetId
        {
            get => string.IsNullOrEmpty(m_AssetId) ? Guid.Empty : new Guid(m_AssetId);
            internal set => m_AssetId = value == Guid.Empty ? "" : value.ToString("N");
        }

        public NetworkBehaviour[] NetworkBehaviours
        {
            get
            {
                if (networkBehavioursCache == null) CreateNetworkBehavioursCache();
                return networkBehavioursCache;
            }
        }

        // Public here because src rebuilds it after adding a NetworkBehaviour at run time.
        public void CreateNetworkBehavioursCache() => networkBehavioursCache = GetComponents<NetworkBehaviour>();

        void Awake()
        {
            HostLoop.Hook();
            // In the running host a SyncVar set before the spawn still reaches its hook, as Mirror's setter does.
            if (NetworkServer.localClientActive) HostLoop.Snapshot(this);
        }

        void OnDestroy()
        {
            if (isServer && !destroyCalled && NetworkServer.active) NetworkServer.Destroy(gameObject);
            if (ReferenceEquals(ClientScene.localPlayer, this)) ClientScene.ClearLocalPlayer();
        }

        internal static void ResetNextNetworkId() => nextNetworkId = 1;

        internal void StartServer()
        {
            if (isServer) return;
            isServer = true;
            if (netId != 0) return;
            netId = nextNetworkId++;
            spawned[netId] = this;
            if (NetworkClient.active) isClient = true;
            HostLoop.Snapshot(this);
            foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStartServer());
        }

        internal void StopServer()
        {
            if (!isServer) return;
            foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStopServer());
        }

        internal void StartClient()
        {
            if (clientStarted) return;
            clientStarted = true;
            isClient = true;
            foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStartClient());
        }

        internal void StopClient()
        {
            if (!clientStarted) return;
            foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStopClient());
        }

        internal void StartLocalPlayer()
        {
            if (localPlayerStarted) return;
            localPlayerStarted = true;
            foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStartLocalPlayer());
        }

        internal void NotifyAuthority()
        {
            if (!hadAuthority && hasAuthority) foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStartAuthority());
            if (hadAuthority && !hasAuthority) foreach (NetworkBehaviour nb in NetworkBehaviours) Call(nb, b => b.OnStopAuthority());
            hadAuthority = hasAuthority;
        }

        // Back to the state of an object that was never spawned (scene objects after the server stops).
        internal void ResetState()
        {
            isServer = isClient = hasAuthority = false;
            clientStarted = localPlayerStarted = hadAuthority = destroyCalled = false;
            netId = 0;
            connectionToServer = null;
            connectionToClient = null;
            if (networkBehavioursCache != null) foreach (NetworkBehaviour nb in networkBehavioursCache) if (!ReferenceEquals(nb, null)) nb.syncVarValues = null;
        }

        // One behaviour's exception does not stop the others, as in Mirror.
        static void Call(NetworkBehaviour nb, Action<NetworkBehaviour> callback)
        {
            if (ReferenceEquals(nb, null)) return;
            try { callback(nb); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
