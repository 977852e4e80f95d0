// Stand-in for Mirror's NetworkIdentity (networking package, not available here): netIds, the spawned table, server/client/authority flags, the asset and scene ids that both games give an object, and the start/stop callbacks of the object's NetworkBehaviours.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [DisallowMultipleComponent]
    public sealed partial class NetworkIdentity : MonoBehaviour
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextNetworkId = 1;
        // Scene ids count the objects of each loaded scene, so the same object of the same scene has the same id in every game.
        static readonly Dictionary<int, uint> sceneCounts = new Dictionary<int, uint>();
        static readonly Dictionary<Guid, AssetId> assetIds = new Dictionary<Guid, AssetId>();

        // A prefab's asset id, made from its names when first asked, so that every game gives it the same one.
        // Not [Serializable]: a copy of the prefab shares this holder with it.
        sealed class AssetId
        {
            public NetworkIdentity prefab;
            public Guid id;
        }

        // Prefab assets hold an asset id (a copy keeps it); objects built live in a scene get a scene id.
        [SerializeField] AssetId asset;
        [HideInInspector] public ulong sceneId;

        NetworkBehaviour[] networkBehavioursCache;
        NetworkConnectionToClient connectionToClientValue;
        bool clientStarted, localPlayerStarted, hadAuthority;
        internal bool destroyCalled;

        NetworkIdentity()
        {
            if (StandIn.Engine.BuildingAssets) { asset = new AssetId { prefab = this }; return; }
            Scene scene = SceneManager.GetActiveScene();
            sceneCounts.TryGetValue(scene.GetHashCode(), out uint count);
            sceneCounts[scene.GetHashCode()] = ++count;
            sceneId = (ulong)BitConverter.ToUInt32(Hash(scene.name), 0) << 32 | count;
        }

        static byte[] Hash(string text) => MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));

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

        // From the prefab's path of names; prefabs of the same names are told apart in the order they are first asked.
        public Guid assetId
        {
            get
            {
                if (asset == null) return Guid.Empty;
                if (asset.id != Guid.Empty) return asset.id;
                string path = "";
                for (Transform t = asset.prefab.transform; t != null; t = t.parent) path = t.name + "/" + path;
                for (int n = 0; asset.id == Guid.Empty; n++)
                {
                    var id = new Guid(Hash(path + n));
                    if (!assetIds.ContainsKey(id)) { assetIds[id] = asset; asset.id = id; }
                }
                return asset.id;
            }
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

        // The engine is reset: scenes and prefabs are built again.
        internal static void ResetIds()
        {
            sceneCounts.Clear();
            assetIds.Clear();
        }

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
