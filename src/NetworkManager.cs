/*
 * Runs the Mirror network session: by default the local player hosts a session, and can open it to
 * guests or drop it to join someone else's. StartListen and StopListen open and close the
 * transport server, the web server and Retroarch host mode, with the static Listening flag
 * tracking that state. TryConnection sets shouldConnect and stops the host, and the next
 * DeferredConnection call then starts a client instead of a host. Each client connect re-registers
 * the inventory, medium, system and screen prefabs with Mirror. It also fills two assetId-keyed
 * dictionaries that the custom spawn handlers and the Get…Prefab lookups read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Mirror.LiteNetLib4Mirror;
using UnityEngine;

public class NetworkManager : global::Mirror.NetworkManager
{
	/// <summary>
	/// Set in Awake by the surviving copy; the static methods reach the component through it, so
	/// they need Awake to have run.
	/// </summary>
	public static NetworkManager Instance;
	/// <summary>
	/// True from StartListen until StopListenCoroutine begins, not for the whole time the transport
	/// server is running.
	/// </summary>
	public static bool Listening;
	/// <summary>
	/// Written by TryConnection, read and cleared by DeferredConnection.
	/// </summary>
	private bool shouldConnect;
	/// <summary>
	/// Filled in OnClientConnect; read by SpawnCompound and GetCompoundPrefab.
	/// </summary>
	private static readonly Dictionary<Guid, GameObject> compoundPrefabs = new Dictionary<Guid, GameObject>();
	private static readonly Dictionary<Guid, GameObject> customPrefabs = new Dictionary<Guid, GameObject>();
	// The transport's auth code: a guest gets in with the host's password, in any capital letters.
	public static string Password { get => LiteNetLib4MirrorTransport.Singleton.authCode; set => LiteNetLib4MirrorTransport.Singleton.authCode = value.ToLower(); }

	public static string Address => LiteNetLib4MirrorTransport.Singleton.clientAddress;

	public static int Port => LiteNetLib4MirrorTransport.Singleton.port;

	public override void Awake()
	{
		// A duplicate created by a scene reload destroys itself, so Instance keeps pointing at the
		// first manager.
		if (dontDestroyOnLoad && NetworkManager.singleton != null)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		else
		{
			NetworkManager.Instance = this;
			base.Awake();
		}
	}

	public override void Start()
	{
		if (Application.isEditor)
		{
			LiteNetLib4MirrorTransport.Singleton.maxConnectAttempts = 100;
		}
		base.Start();
	}

	public override void OnStartHost()
	{
		LevelSerializer.SavePlayerPosition();
	}

	public override void OnStopHost()
	{
		StopListen();
	}

	public override void OnDestroy()
	{
		// Closes listening, the web server and the transport before Mirror's own teardown, but
		// only while the server is active.
		if (Transport.activeTransport.ServerActive())
		{
			NetworkManager.Listening = false;
			WebServer.ServerStop();
			Transport.activeTransport.Shutdown();
		}
		base.OnDestroy();
	}

	public override void OnStopClient()
	{
		LabelData.Reset();
		NetworkPlayer.Players.Clear();
		GameManager.ReloadLevel(networkMode: false);
	}

	public static void DeferredConnection()
	{
		// A pending join starts a client; otherwise a host starts only if neither side is running,
		// so repeat calls do not start a second one.
		if (Instance.shouldConnect)
		{
			Instance.StartClient();
		}
		else if (!NetworkServer.active && !NetworkClient.active)
		{
			Instance.StartHost();
		}
		// Cleared in both branches, so the following call falls back to hosting.
		Instance.shouldConnect = false;
	}

	public void TryConnection()
	{
		// Set before StopHost so that the next DeferredConnection starts a client rather than
		// re-hosting.
		shouldConnect = true;
		RemoteCoreManager.LoadCRCWhitelist();
		StopHost();
	}

	public static void StartListen()
	{
		// Guard makes a second call a no-op while the server is already up.
		if (!Transport.activeTransport.ServerActive())
		{
			Listening = true;
			Transport.activeTransport.ServerStart();
			WebServer.ServerStart();
			Retroarch.SetHostMode(host: true);
			RemoteCoreManager.LoadCRCWhitelist();
			NetworkPlayer.NetworkLog("You're hosting.", NetworkPlayer.LogMode.Local);
		}
	}

	public static void StopListen()
	{
		if (Transport.activeTransport.ServerActive() && Listening)
		{
			// The shutdown spans several frames, so it runs as a coroutine on Instance.
			Instance.StartCoroutine(StopListenCoroutine());
		}
	}

	private static IEnumerator StopListenCoroutine()
	{
		// Cleared first, so StopListen calls during the coroutine's frames fail their check and do
		// not start a second shutdown.
		Listening = false;
		// The host is counted in Players, so more than one means guests are present.
		if (NetworkPlayer.Players.Count > 1)
		{
			DoorAudio.Play(open: false);
		}
		NetworkPlayer.NetworkLog("You've stopped hosting.", NetworkPlayer.LogMode.Local);
		NetworkPlayer.NetworkLog(NetworkPlayer.HostPlayer.playerName + " has stopped hosting.", NetworkPlayer.LogMode.Clients, 0);
		// A frame passes between the notices and the disconnects.
		yield return null;
		foreach (NetworkPlayer player in NetworkPlayer.Players.Values)
		{
			if (player != NetworkPlayer.HostPlayer)
			{
				// Every guest connection is dropped and the host's own is kept.
				player.connectionToClient.Disconnect();
			}
		}
		yield return null;
		yield return null;
		Transport.activeTransport.ServerStop();
		WebServer.ServerStop();
		Retroarch.SetHostMode(host: false);
	}

	public override void OnServerDisconnect(NetworkConnection conn)
	{
		// Announces the leave only while listening, with the local client running, for a remote
		// player's object that has a NetworkPlayer.
		if (NetworkManager.Listening && NetworkClient.active && conn.identity != null && !conn.identity.isLocalPlayer && conn.identity.GetComponent<NetworkPlayer>(out var player))
		{
			NetworkPlayer.NetworkLog(player.playerName + " left.", NetworkPlayer.LogMode.Clients);
		}
		base.OnServerDisconnect(conn);
	}

	public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
	{
		LevelSerializer.SavePlayerPosition();
	}

	public override void OnClientSceneChanged(NetworkConnection conn)
	{
		if (!ClientScene.ready)
		{
			ClientScene.Ready(conn);
		}
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		// When no scene was loaded the player is readied and added here; otherwise
		// OnClientSceneChanged does the readying.
		if (!clientLoadedScene)
		{
			if (!ClientScene.ready)
			{
				ClientScene.Ready(conn);
			}
			ClientScene.AddPlayer(conn);
		}
		LevelSerializer.SavePlayerPosition();
		InventoryMenu.ReloadInventory();
		// Cleared on every connect, because the Add calls below throw on an assetId that is
		// already present.
		compoundPrefabs.Clear();
		customPrefabs.Clear();
		foreach (GameObject prefab in InventoryDatabase.Instance.Objects)
		{
			if (prefab.GetComponent<CompoundObject>())
			{
				compoundPrefabs.Add(prefab.GetComponent<NetworkIdentity>().assetId, prefab);
				ClientScene.RegisterPrefab(prefab, SpawnCompound, UnSpawnCustom);
			}
			else
			{
				ClientScene.RegisterPrefab(prefab);
			}
		}
		foreach (MediumData mediumData in MediumDatabase.MediumDataList)
		{
			GameObject prefab = mediumData.Prefab;
			customPrefabs.Add(prefab.GetComponent<NetworkIdentity>().assetId, prefab);
			ClientScene.RegisterPrefab(prefab, SpawnCustom, UnSpawnCustom);
		}
		foreach (SystemData systemData in SystemDatabase.SystemDataList)
		{
			GameObject prefab = systemData.Prefab;
			// A system prefab that is the same object as a registered medium prefab is skipped; a
			// different prefab sharing an assetId would still throw.
			if (!customPrefabs.ContainsValue(prefab))
			{
				customPrefabs.Add(prefab.GetComponent<NetworkIdentity>().assetId, prefab);
				ClientScene.RegisterPrefab(prefab, SpawnCustom, UnSpawnCustom);
			}
		}
		foreach (GameObject screen in InventoryDatabase.Instance.Screens)
		{
			ClientScene.RegisterPrefab(screen);
		}
		ClientScene.RegisterPrefab(Resources.Load<GameObject>("Prefabs/NetworkCable"));
	}

	public override void OnClientDisconnect(NetworkConnection conn)
	{
		MainMenu.ShowNetplayMenu(shown: true);
		// isReady tells a session that had started apart from a connect that never completed.
		NetworkPlayer.NetworkLog(conn.isReady ? "You left the server." : "Could not connect to host. Ask if they've forwarded UDP port 4700, TCP ports from 4700 to 4730, and allowed EmuVR and Retroarch in their firewall settings.", NetworkPlayer.LogMode.Local);
		base.OnClientDisconnect(conn);
	}

	public GameObject SpawnCompound(Vector3 position, Guid assetId)
	{
		// Compound objects are placed under the spawn container; an unregistered assetId throws
		// KeyNotFoundException.
		return UnityEngine.Object.Instantiate(compoundPrefabs[assetId], position, Quaternion.identity, NetworkSpawner.SpawnContainer);
	}

	public GameObject SpawnCustom(Vector3 position, Guid assetId)
	{
		return UnityEngine.Object.Instantiate(customPrefabs[assetId], position, Quaternion.identity);
	}

	public void UnSpawnCustom(GameObject spawned)
	{
		UnityEngine.Object.Destroy(spawned);
	}

	public static bool GetCompoundPrefab(Guid assetId, out GameObject prefab)
	{
		prefab = null;
		if (!compoundPrefabs.TryGetValue(assetId, out prefab))
		{
			return false;
		}
		// True only when the key exists and the stored prefab passes Unity's null check.
		return prefab != null;
	}

	public static bool GetCustomPrefab(Guid assetId, out GameObject prefab)
	{
		prefab = null;
		if (!customPrefabs.TryGetValue(assetId, out prefab))
		{
			return false;
		}
		return prefab != null;
	}

	public override void OnApplicationQuit()
	{
		// Guests are released first, then the local client and server, and the web server is
		// stopped regardless.
		if (Listening)
		{
			StopListen();
		}
		if (NetworkClient.isConnected)
		{
			StopClient();
		}
		if (NetworkServer.active)
		{
			StopServer();
		}
		WebServer.ServerStop();
	}
}
