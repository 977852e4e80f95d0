// Stand-in for Mirror's NetworkManager (networking package, before v33; not available here): host, client and server start and stop, scene changes and the virtual callbacks, called in Mirror's order.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public enum SceneOperation : byte { Normal, LoadAdditive, UnloadAdditive }
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }

    [DisallowMultipleComponent]
    public partial class NetworkManager : MonoBehaviour
    {
        public bool dontDestroyOnLoad = true;
        public bool runInBackground = true;
        public string offlineScene = "";
        public string onlineScene = "";
        [SerializeField] protected Transport transport;
        public string networkAddress = "localhost";
        public int maxConnections = 4;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        [NonSerialized] public bool clientLoadedScene;

        public static NetworkManager singleton { get; private set; }
        public static string networkSceneName { get; protected set; } = "";
        public static AsyncOperation loadingSceneAsync;
        public NetworkManagerMode mode { get; private set; }

        NetworkConnection clientReadyConnection;
        bool finishStartHostPending;

        public virtual void Awake()
        {
            if (!InitializeSingleton()) return;
            networkSceneName = offlineScene;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public virtual void Start() { }

        public virtual void LateUpdate()
        {
            NetworkClient.Update();
            UpdateScene();
        }

        public virtual void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.isConnected) StopClient();
            if (NetworkServer.active) StopServer();
        }

        bool InitializeSingleton()
        {
            HostLoop.Hook();
            if (singleton != null && singleton == this) return true;
            if (dontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                    Destroy(gameObject);
                    return false;
                }
                singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else singleton = this;
            if (transport == null) transport = GetComponent<Transport>();
            Transport.activeTransport = transport;
            return true;
        }

        internal static void ResetStatics()
        {
            singleton = null;
            networkSceneName = "";
            loadingSceneAsync = null;
        }

        // An additive scene's network objects are spawned when it loads while the server runs.
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // When an additive scene loads, Mirror's manager also has an active client prepare the
            // new scene's objects for spawning; this stub only spawns them on the server.
            if (mode == LoadSceneMode.Additive && NetworkServer.active) NetworkServer.SpawnObjects();
        }

        void RegisterServerMessages()
        {
            NetworkServer.onConnect = OnServerConnectInternal;
            NetworkServer.onDisconnect = OnServerDisconnect;
            NetworkServer.onReady = OnServerReady;
            NetworkServer.onAddPlayer = OnServerAddPlayerInternal;
        }

        void RegisterClientMessages()
        {
            NetworkClient.onConnect = OnClientConnectInternal;
            NetworkClient.onDisconnect = OnClientDisconnect;
            NetworkClient.onNotReady = OnClientNotReadyMessageInternal;
            NetworkClient.onScene = OnClientSceneMessage;
            if (playerPrefab != null) ClientScene.RegisterPrefab(playerPrefab);
            foreach (GameObject prefab in spawnPrefabs) if (prefab != null) ClientScene.RegisterPrefab(prefab);
        }

        void SetupServer()
        {
            InitializeSingleton();
            if (runInBackground) Application.runInBackground = true;
            NetworkServer.Listen(maxConnections);
            OnStartServer();
            RegisterServerMessages();
        }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            mode = NetworkManagerMode.Host;
            SetupServer();
            OnStartHost();
            if (IsServerOnlineSceneChangeNeeded())
            {
                finishStartHostPending = true;
                ServerChangeScene(onlineScene);
            }
            else FinishStartHost();
        }

        bool IsServerOnlineSceneChangeNeeded()
        {
            string loaded = SceneManager.GetActiveScene().path;
            return !string.IsNullOrEmpty(onlineScene) && onlineScene != loaded && onlineScene != SceneManager.GetActiveScene().name && onlineScene != offlineScene;
        }

        void FinishStartHost()
        {
            NetworkClient.ConnectHost();
            NetworkServer.SpawnObjects();
            networkAddress = "localhost";
            RegisterClientMessages();
            NetworkServer.ActivateHostScene();
            NetworkClient.ConnectLocalServer();
            OnStartClient();
        }

        public void StartClient()
        {
            if (NetworkClient.active) { Debug.LogWarning("Client already started."); return; }
            mode = NetworkManagerMode.ClientOnly;
            InitializeSingleton();
            if (runInBackground) Application.runInBackground = true;
            RegisterClientMessages();
            if (string.IsNullOrEmpty(networkAddress)) { Debug.LogError("Must set the Network Address field in the manager"); return; }
            NetworkClient.Connect(networkAddress);
            OnStartClient();
        }

        public void StopHost()
        {
            OnStopHost();
            NetworkClient.DisconnectLocalServer();
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
            mode = NetworkManagerMode.Offline;
            if (!string.IsNullOrEmpty(offlineScene)) ServerChangeScene(offlineScene);
            networkSceneName = "";
        }

        public void StopClient()
        {
            OnStopClient();
            NetworkClient.Disconnect();
            NetworkClient.Shutdown();
            mode = NetworkManagerMode.Offline;
            if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().path != offlineScene && loadingSceneAsync == null && !NetworkServer.active)
                ClientChangeScene(offlineScene, SceneOperation.Normal);
            networkSceneName = "";
        }

        // Loads the scene on the server; the clients are made not ready, told to load it, and become ready again once they have loaded.
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            NetworkServer.SetAllClientsNotReady();
            var message = new NetworkWriter(MessageType.Scene);
            message.Write(newSceneName);
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values) conn.Send(message);
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
        }

        void ClientChangeScene(string newSceneName, SceneOperation sceneOperation = SceneOperation.Normal, bool customHandling = false)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ClientChangeScene empty scene name"); return; }
            OnClientChangeScene(newSceneName, sceneOperation, customHandling);
            if (customHandling) { FinishLoadScene(); return; }
            switch (sceneOperation)
            {
                case SceneOperation.Normal: loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName); break;
                case SceneOperation.LoadAdditive: loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName, LoadSceneMode.Additive); break;
                case SceneOperation.UnloadAdditive: loadingSceneAsync = SceneManager.UnloadSceneAsync(newSceneName); break;
            }
            if (sceneOperation == SceneOperation.Normal) networkSceneName = newSceneName;
        }

        void UpdateScene()
        {
            if (loadingSceneAsync != null && loadingSceneAsync.isDone)
            {
                try { FinishLoadScene(); }
                finally { loadingSceneAsync = null; }
            }
        }

        void FinishLoadScene()
        {
            if (mode == NetworkManagerMode.Host)
            {
                if (clientReadyConnection != null)
                {
                    OnClientConnect(clientReadyConnection);
                    clientLoadedScene = true;
                    clientReadyConnection = null;
                }
                if (finishStartHostPending)
                {
                    finishStartHostPending = false;
                    FinishStartHost();
                    OnServerSceneChanged(networkSceneName);
                }
                else
                {
                    NetworkServer.SpawnObjects();
                    OnServerSceneChanged(networkSceneName);
                    if (NetworkClient.isConnected) OnClientSceneChanged(NetworkClient.connection);
                }
            }
            else if (mode == NetworkManagerMode.ServerOnly)
            {
                NetworkServer.SpawnObjects();
                OnServerSceneChanged(networkSceneName);
            }
            else if (mode == NetworkManagerMode.ClientOnly)
            {
                if (clientReadyConnection != null)
                {
                    clientLoadedScene = true;
                    OnClientConnect(clientReadyConnection);
                    clientReadyConnection = null;
                }
                if (NetworkClient.isConnected) OnClientSceneChanged(NetworkClient.connection);
            }
        }

        void OnServerConnectInternal(NetworkConnection conn)
        {
            // The connection counts as authenticated at once. This stub has no authenticator,
            // while Mirror hands a new connection to the manager's authenticator, when one is set,
            // before OnServerConnect runs.
            conn.isAuthenticated = true;
            OnServerConnect(conn);
        }

        void OnServerAddPlayerInternal(NetworkConnection conn)
        {
            if (autoCreatePlayer && playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            if (autoCreatePlayer && playerPrefab.GetComponent<NetworkIdentity>() == null) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
            if (conn.identity != null) { Debug.LogError("There is already a player for this connection."); return; }
            OnServerAddPlayer(conn);
        }

        void OnClientConnectInternal(NetworkConnection conn)
        {
            // On the client side the connection is also authenticated at once, where Mirror would
            // first wait for an authenticator if one is set.
            conn.isAuthenticated = true;
            string loaded = SceneManager.GetActiveScene().path;
            if (string.IsNullOrEmpty(onlineScene) || onlineScene == offlineScene || loaded == onlineScene)
            {
                clientLoadedScene = false;
                OnClientConnect(conn);
            }
            else
            {
                clientLoadedScene = true;
                clientReadyConnection = conn;
            }
        }

        void OnClientNotReadyMessageInternal(NetworkConnection conn) => OnClientNotReady(conn);

        void OnClientSceneMessage(string sceneName)
        {
            if (!NetworkServer.active) ClientChangeScene(sceneName, SceneOperation.Normal);
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayerForConnection(conn);

        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            // The player appears where the prefab itself puts it. This stub has no start
            // positions, while Mirror's default takes one from GetStartPosition and instantiates
            // the player there when there is one.
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!clientLoadedScene)
            {
                if (!ClientScene.ready) ClientScene.Ready(conn);
                if (autoCreatePlayer) ClientScene.AddPlayer(conn);
            }
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
        public virtual void OnClientNotReady(NetworkConnection conn) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            if (!ClientScene.ready) ClientScene.Ready(conn);
            if (autoCreatePlayer && ClientScene.localPlayer == null) ClientScene.AddPlayer(conn);
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopHost() { }
    }
}
