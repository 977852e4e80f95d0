/*
 * Synchronises each VR player across a Mirror session: slot assignment, name, hue, head pose,
 * remote menu, light gun visibility, ping and held objects. Static wrappers such as Grab,
 * SetGrabData, AttachMedium and NetworkLog run on the local player's Instance and call Commands,
 * which the server applies and often echoes to clients through ClientRpcs. For held objects the
 * client streams target poses into grabData, the server drives the rigidbody in FixedUpdate, and
 * the owning client receives the server pose back through TargetReconcilePosition. Players maps
 * slot index to player on every peer and is shared with the static playerSlots table on the
 * server.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Mirror;
using OVR;
using Mirror.LiteNetLib4Mirror;

public class NetworkPlayer : NetworkBehaviour
{
	public static NetworkPlayer Instance;
	public static Dictionary<int, NetworkPlayer> Players = new Dictionary<int, NetworkPlayer>();

	/// <summary>
	/// Returns -1 until the local player exists, so comparisons against a real slot index (0 or
	/// more) fail until then.
	/// </summary>
	public static int PlayerIndex => Instance ? Instance.playerIndex : -1;
	public static bool IsClientOnly => Instance != null && Instance.isClientOnly;
	public static bool IsLoaded => Instance != null && Instance.isLoaded;

	/// <summary>
	/// SinglePlayer is recomputed at most once per rendered frame; later reads in the same frame
	/// reuse the cached value.
	/// </summary>
	private static int lastSinglePlayerCheckFrame = -1;
	private static bool singlePlayer = true;
	private bool isLoaded = false;
	public static bool SinglePlayer
	{
		get
		{
			if (Time.frameCount != lastSinglePlayerCheckFrame)
			{
				// True with no local player, or on a server with at most one connection; a pure
				// client is never single player.
				singlePlayer = Instance == null || (!Instance.isClientOnly && NetworkServer.connections.Count <= 1);
				lastSinglePlayerCheckFrame = Time.frameCount;
			}

			return singlePlayer;
		}
	}

	/// <summary>
	/// Reliable and unreliable variants write the same fields; handType is range-checked because it
	/// arrives from the client.
	/// </summary>
	[Command]
	private void CmdSetGrabDataReliable(int handType, Vector3 position, Quaternion rotation)
	{
		if (!IsValidHandType(handType))
			return;
		grabData[handType].clientPosition = position;
		grabData[handType].clientRotation = rotation;
	}

	[Command(channel = Channels.DefaultUnreliable)]
	private void CmdSetGrabDataUnreliable(int handType, Vector3 position, Quaternion rotation)
	{
		if (!IsValidHandType(handType))
			return;
		grabData[handType].clientPosition = position;
		grabData[handType].clientRotation = rotation;
	}

	private bool IsValidHandType(int handType)
	{
		return handType >= 0 && handType < grabData.Length;
	}

	/// <summary>
	/// Index 0 of grabData is the main grab and the other entries take the move/rotate path in
	/// FixedUpdate. The client* fields hold the pose the client asks for, server* the last pose
	/// reported back, and last* drives change detection.
	/// </summary>
	private struct GrabData
	{
		public GameObject carriedObject;
		public Rigidbody carriedRigidbody;
		public Vector3 lastPosition;
		public Quaternion lastRotation;
		public float lastPositionUpdateTime;
		public Vector3 clientPosition;
		public Quaternion clientRotation;
		public Vector3 serverPosition;
		public Quaternion serverRotation;
	}

	private GrabData[] grabData = new GrabData[3];

	/// <summary>
	/// Server-side slot table shared by all players; the free slot with the lowest index becomes a
	/// player's playerIndex.
	/// </summary>
	private static bool[] playerSlots = new bool[10];

	[SerializeField] private Transform head;
	[SerializeField] private Transform remoteMenu;
	[SerializeField] private Transform lightGun;
	[SerializeField] private Renderer nameTag;
	[SerializeField] private LabelTextRenderer labelTextRenderer;

	[SyncVar]
	private int playerIndex = -1;
	[NonSerialized, SyncVar]
	public float ping = 0f;

	[SyncVar]
	private Vector3 menuPosition;
	[SyncVar]
	private Quaternion menuRotation;
	[SyncVar]
	private bool showLightGun;
	[NonSerialized, SyncVar(hook = nameof(OnPlayerNameChanged))]
	public string playerName;
	[SyncVar(hook = nameof(OnMenuVisibleChanged))]
	private bool menuVisible;
	[NonSerialized, SyncVar(hook = nameof(OnHueChanged))]
	private float hue = -1;
	private Material playerHeadMaterial;
	private Material playerHandsMaterial;
	private Material menuMaterial;
	private Transform localLightGun;
	private RenderTexture nameTagTexture;
	private bool shouldRenderNameTag;
	private Vector3 nameTagOffset;

	public float Hue => hue;
	public Vector3 Scale => head.localScale; // Match this up with player rigidbody (sphere) scale

	private static NetworkPlayer _hostPlayer;
	/// <summary>
	/// Lazily cached lookup of slot 0, which the first player spawned on the server takes; stays
	/// null until that entry exists.
	/// </summary>
	public static NetworkPlayer HostPlayer
	{
		get
		{
			if (_hostPlayer == null)
				Players.TryGetValue(0, out _hostPlayer);
			return _hostPlayer;
		}
	}

	/// <summary>
	/// Each player gets its own copies of the head, hands and menu materials, so hue and fade
	/// changes affect only this avatar. Renderers that share a source material share one clone.
	/// </summary>
	private void Awake()
	{
		Array.Clear(grabData, 0, grabData.Length);
		nameTagOffset = nameTag.transform.position - head.position;

		foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
		{
			if (renderer.sharedMaterial.name == "HandFresnel")
			{
				if (!playerHeadMaterial)
				{
					playerHeadMaterial = Instantiate(renderer.sharedMaterial);
				}
				renderer.sharedMaterial = playerHeadMaterial;
			}
			else if (renderer.sharedMaterial.name == "HandFresnelOccluded")
			{
				if (!playerHandsMaterial)
				{
					playerHandsMaterial = Instantiate(renderer.sharedMaterial);
				}
				renderer.sharedMaterial = playerHandsMaterial;
			}
			else if (renderer.sharedMaterial.name == "RemoteMenu")
			{
				if (!menuMaterial)
				{
					menuMaterial = Instantiate(renderer.sharedMaterial);
				}
				renderer.sharedMaterial = menuMaterial;
			}
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		// Find an open slot
		for (int i = 0; i < playerSlots.Length; i++)
		{
			if (!playerSlots[i])
			{
				playerSlots[i] = true;
				playerIndex = i;
				break;
			}
		}

		// Dictionary.Add throws on a duplicate key, so each slot index may be registered only
		// once.
		Players.Add(playerIndex, this);
		StartCoroutine(OnStartServerCoroutine()); // Coroutine to wait for NetworkPlayer names to be set
	}

	private IEnumerator OnStartServerCoroutine()
	{
		// Slot 0 and unassigned indexes are skipped; the join message is broadcast with
		// -playerIndex, so every client except the joining one logs it.
		if (playerIndex <= 0)
			yield break; // Don't log local player

		while (string.IsNullOrEmpty(playerName)) // Wait for player name to be set
			yield return null;

		NetworkLog(playerName + " has joined the room.", LogMode.Clients, -playerIndex);
	}

	public override void OnStopServer()
	{
		for (int i = 0; i < grabData.Length; i++)
		{
			// Drop the carried object for everyone
			ServerRelease(i);
		}

		// Freeing the slot lets the next joining player reuse this index.
		playerSlots[playerIndex] = false;
		Players.Remove(playerIndex);

		GamesManager.ReloadCrcMatch();

		base.OnStopServer();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		DontDestroyOnLoad(gameObject); // Don't destroy across scenes during player assist

		// On a host the entry was already added in OnStartServer, and adding it again would throw.
		if (!NetworkServer.active)
			Players.Add(playerIndex, this);

		if (isLocalPlayer)
		{
			// We're the local player
			Instance = this;

			if (Application.isEditor)
				name = "NetworkPlayer (Local)";

			CmdSetPlayerName(Settings.PlayerName);
			// isServer is sent so the server can choose the host's default hue when none is saved.
			CmdSetPlayerHue(Settings.PlayerHue, isServer);

			if (!isServer)
				NetworkLog("You have joined " + HostPlayer.playerName + "'s room.", LogMode.Local, -1000);
		}
		else
		{
			ShowHead(true);
		}

		isLoaded = true;
	}

	public void ShowHead(bool show)
	{
		// StartsWith matches both fresnel source names and their runtime clones, whose names gain
		// a suffix.
		foreach (Renderer r in head.GetComponentsInChildren<Renderer>())
		{
			if (r.sharedMaterial.name.StartsWith("HandFresnel"))
			{
				r.enabled = show;
			}
		}
	}

	public override void OnStopClient()
	{
		base.OnStopClient();

		// Removes the entry only if it still points at this object, so a newer player in the same
		// slot is not dropped.
		if (!NetworkServer.active && Players.TryGetValue(playerIndex, out var player) && player == this)
			Players.Remove(playerIndex);
	}

	public override void OnStartLocalPlayer()
	{
		base.OnStartLocalPlayer();

		Instance = this;

		ReflectionProbeManager.ForceReflectionUpdate();

		if (IsClientOnly)
			InvokeRepeating(nameof(Ping), 0, 2); // Start pinging 
	}

	private void Update()
	{
		// Fade remote menu
		if (remoteMenu.gameObject.activeSelf && menuMaterial.color.a > 0f)
		{
			Color col = Color.HSVToRGB(hue, 0.85f, 0.35f);
			col.a = menuMaterial.color.a - Time.deltaTime * 0.075f;
			menuMaterial.color = col;
			if (menuMaterial.color.a <= 0f)
				remoteMenu.gameObject.SetActive(false);
		}

		if (isLocalPlayer)
		{
			if (localLightGun == null)
				localLightGun = PlayerVRSetup.Instance?.GetComponentInChildren<LightgunController>().GunMesh;
			// Only differences are sent, so the command fires once per toggle of the local gun
			// rather than every frame.
			if (localLightGun && localLightGun.gameObject.activeSelf != showLightGun)
				CmdSetShowLightGun(localLightGun.gameObject.activeSelf);

			if (Players.Count > 1)
			{
				if (isServer && Players.Count > Analytics.maxHostNetplayPlayers)
				{
					Analytics.maxHostNetplayPlayers = Players.Count;
				}
				if (isClientOnly && Players.Count > Analytics.maxClientNetplayPlayers)
				{
					Analytics.maxClientNetplayPlayers = Players.Count;
				}
			}
		}
		else
		{
			// Setting 2 always shows remote name tags; setting 1 shows them only when more than
			// two players are registered.
			bool active = Settings.ShowPlayerNames == 2 || (Settings.ShowPlayerNames == 1 && Players.Count > 2);
			if (active)
			{
				// The name is drawn into the single-channel mask only after OnPlayerNameChanged
				// flags it, not every frame.
				if (shouldRenderNameTag)
				{
					if (!nameTagTexture)
					{
						nameTagTexture = new RenderTexture(512, 512, 0, RenderTextureFormat.R8);
						nameTag.material.SetTexture("_AlphaMask", nameTagTexture);
					}

					LabelTextRendererManager.RenderText(playerName, 512, labelTextRenderer, nameTagTexture);

					shouldRenderNameTag = false;
				}

				// Raises the tag with head scale: a y scale of 2 lifts it by 0.15 above its offset
				// at scale 1.
				nameTag.transform.position = head.position + nameTagOffset + Vector3.up * (head.localScale.y - 1) * 0.15f;
				var zRotation = Quaternion.LookRotation(PlayerVRSetup.PlayerCamera.transform.position - nameTag.transform.position);
				// Uses only yaw and pitch from the look rotation, so the tag turns toward the
				// viewer's camera with no roll.
				nameTag.transform.rotation = Quaternion.Euler(-zRotation.eulerAngles.x, zRotation.eulerAngles.y + 180, 0);

				Vector3 playerHeadNoY = PlayerVRSetup.PlayerCamera.transform.position - head.transform.position;
				playerHeadNoY.y = 0;
				playerHeadNoY.Normalize();

				Vector3 nameTagFaceNoY = head.transform.forward;
				nameTagFaceNoY.y = 0;
				nameTagFaceNoY.Normalize();

				// Dot of the flat direction to the viewer and the flat head forward, shifted by
				// 0.25: a dot of -0.25 or lower hides the tag and 0.75 or higher shows it fully.
				float visibility = Mathf.Clamp(Vector3.Dot(playerHeadNoY, nameTagFaceNoY) + 0.25f, 0, 1);
				// Fades the tag out up close: zero alpha within about 0.43 m, full alpha from
				// about 0.77 m.
				float distanceMultiplier = Mathf.Clamp01(Vector3.Distance(PlayerVRSetup.PlayerCamera.transform.position, nameTag.transform.position) * 3 - 1.3f);
				nameTag.material.SetFloat("_Alpha", visibility * distanceMultiplier);
			}
			if (nameTag.gameObject.activeSelf != active) nameTag.gameObject.SetActive(active);

			if (lightGun.gameObject.activeSelf != showLightGun)
				lightGun.gameObject.SetActive(showLightGun);
		}
	}

	private void FixedUpdate()
	{
		if (isServer) // Server-side
		{
			for (int i = 0; i < grabData.Length; i++)
			{
				var carriedRigidbody = grabData[i].carriedRigidbody;
				if (carriedRigidbody)
				{
					// Main grab follows through velocity, so the body still collides while
					// carried.
					if (i == 0) // Main hand grab uses rigidbody.velocity
					{
						// Position delta
						Vector3 positionDelta = grabData[i].clientPosition - carriedRigidbody.worldCenterOfMass;
						// Closes 20% of the gap per physics step: a 0.1 m gap with a 0.02 s step
						// gives 0.1 / 0.02 * 0.2 = 1 m/s.
						carriedRigidbody.velocity = positionDelta / Time.fixedDeltaTime * 0.2f;

						// Rotation delta
						if (grabData[i].clientRotation.w == -999)
							carriedRigidbody.angularVelocity = Vector3.zero; // Client isn't piloting rotation this frame.
						else
							carriedRigidbody.angularVelocity = Utils.RotationDelta(carriedRigidbody.rotation, Quaternion.Lerp(carriedRigidbody.rotation, grabData[i].clientRotation, Time.fixedDeltaTime * 10f));

						const float reconcileThreshold = 0.0001f;
						const float reconcileAngleThreshold = 0.02f;
						// Sends the pose to the owning client only after it moves over 1 cm
						// (0.0001 squared) or turns over 0.02 degrees since the last send.
						if (Vector3.SqrMagnitude(carriedRigidbody.position - grabData[i].serverPosition) > reconcileThreshold || Quaternion.Angle(carriedRigidbody.rotation, grabData[i].serverRotation) > reconcileAngleThreshold)
						{
							grabData[i].serverPosition = carriedRigidbody.position;
							grabData[i].serverRotation = carriedRigidbody.rotation;
							TargetReconcilePosition(carriedRigidbody.position, carriedRigidbody.rotation);
						}
					}
					else // Off-hand and remote grabs use move/rotate
					{
						// Position
						if (grabData[i].lastPosition != grabData[i].clientPosition)
						{
							grabData[i].lastPosition = grabData[i].clientPosition;
							carriedRigidbody.MovePosition(grabData[i].clientPosition);
						}
						// Rotation
						if (grabData[i].lastRotation != grabData[i].clientRotation)
						{
							grabData[i].lastRotation = grabData[i].clientRotation;
							carriedRigidbody.MoveRotation(grabData[i].clientRotation);
						}
						// Disable gravity
						if (carriedRigidbody.useGravity)
						{
							carriedRigidbody.useGravity = false;
						}
					}
				}
			}
		}

		if (IsClientOnly && isLocalPlayer && ObjectGrabber.carriedObject) // Client-side
		{
			// Extrapolation smoothing
			float delta = Time.time - grabData[0].lastPositionUpdateTime;
			if (delta > 0.5f)
			{
				// Position
				float factor = 0.001f + 0.22f * Mathf.Pow(Mathf.Min(delta - 0.5f, 1), 2);
				ObjectGrabber.carriedObject.transform.position = Vector3.Lerp(ObjectGrabber.carriedObject.transform.position, grabData[0].serverPosition, factor);
				ObjectGrabber.carriedObject.transform.rotation = Quaternion.Slerp(ObjectGrabber.carriedObject.transform.rotation, grabData[0].serverRotation, factor);

				// Make kinematic
				ObjectGrabber.carriedRigidbody.isKinematic = true;
			}
			else
			{
				ObjectGrabber.carriedRigidbody.isKinematic = false;
			}
		}

		// Skipped while the camera sits exactly at its local origin.
		if (isLocalPlayer && PlayerVRSetup.PlayerCamera.transform.localPosition != Vector3.zero)
		{
			// Send VR Head to clients
			head.position = PlayerVRSetup.PlayerCamera.transform.position;
			head.rotation = PlayerVRSetup.PlayerCamera.transform.rotation;
			head.localScale = PlayerVRSetup.Instance.transform.localScale;
		}
	}

	/// <summary>
	/// Static entry point for the local player. Reliable sends always go out and leave the last*
	/// fields alone; unreliable sends go only past a threshold, 1 cm and 0.01 degrees for the main
	/// grab, about 3.2 mm and 0.001 degrees for the others.
	/// </summary>
	public static void SetGrabData(int handType, Vector3 position, Quaternion rotation, bool reliable = false)
	{
		if (reliable)
		{
			Instance.CmdSetGrabDataReliable(handType, position, rotation);
		}
		else if (Vector3.SqrMagnitude(Instance.grabData[handType].lastPosition - position) > (handType == 0 ? 0.0001f : 0.00001f) || Quaternion.Angle(Instance.grabData[handType].lastRotation, rotation) > (handType == 0 ? 0.01f : 0.001f))
		{
			Instance.grabData[handType].lastPosition = position;
			Instance.grabData[handType].lastRotation = rotation;
			Instance.grabData[handType].lastPositionUpdateTime = Time.time;
			Instance.CmdSetGrabDataUnreliable(handType, position, rotation);
		}
	}

	/// <summary>
	/// One command serves both grab and release: a target that resolves to an object grabs, while a
	/// null or unresolved target releases with the given velocities.
	/// </summary>
	[Command]
	private void CmdGrab(int handType, GameObject target, int childIndex, Vector3 velocity, Vector3 angularVelocity, int playerIndex)
	{
		if (!IsValidHandType(handType))
			return;
		var carriedObject = UnpackNetworkObject(target, childIndex);
		if (target && carriedObject)
		{
			ServerGrab(handType, carriedObject);

			// Carries the grabber's index so that client skips the forced release of its own grab.
			RpcForceOthersToRelease(target, childIndex, playerIndex);
		}
		else
		{
			ServerRelease(handType, velocity, angularVelocity);
		}
	}

	public static void Grab(int handType, GameObject carriedObject)
	{
		var (target, childIndex) = PackNetworkObject(carriedObject);
		Instance.CmdGrab(handType, target, childIndex, default, default, PlayerIndex);
	}

	public static void Release(int handType, Vector3 velocity = default, Vector3 angularVelocity = default)
	{
		Instance.CmdGrab(handType, null, -1, velocity, angularVelocity, PlayerIndex);
	}

	/// <summary>
	/// Sends the release request from the local player's object so other clients drop the object.
	/// </summary>
	public static void ForceOthersToRelease(GameObject carriedObject)
	{
		var (target, childIndex) = PackNetworkObject(carriedObject);
		Instance.RpcForceOthersToRelease(target, childIndex, PlayerIndex);
	}

	[ClientRpc]
	private void RpcForceOthersToRelease(GameObject target, int childIndex, int playerIndex)
	{
		var carriedObject = UnpackNetworkObject(target, childIndex);
		// Runs on every client; the player who grabbed is skipped by index, and any local main
		// grab or off-hand hold on the object is dropped.
		if (playerIndex != PlayerIndex && carriedObject != null)
		{
			// Another player grabbed an object. Make sure we release it.
			if (carriedObject == ObjectGrabber.carriedObject)
				ObjectGrabber.Instance.Release();
			HandGrabber.HandGrabbers[0]?.OffhandGrabbed(carriedObject);
			HandGrabber.HandGrabbers[1]?.OffhandGrabbed(carriedObject);
		}
	}

	private void ServerGrab(int handType, GameObject carriedObject)
	{
		if (!carriedObject)
			return;

		grabData[handType].carriedObject = carriedObject;
		grabData[handType].carriedRigidbody = carriedObject.GetComponent<Rigidbody>();
		// Targets start at the body's current pose so the first FixedUpdate does not yank it
		// toward a stale position.
		grabData[handType].clientPosition = grabData[handType].carriedRigidbody.position;
		grabData[handType].clientRotation = grabData[handType].carriedRigidbody.rotation;

		if (handType == 0) // Only main (ball) grab
		{
			ObjectGrabber.SetupCarriedRigidbody(grabData[handType].carriedRigidbody, true);
		}
		else
		{
			grabData[handType].carriedRigidbody.useGravity = false;
			grabData[handType].carriedRigidbody.isKinematic = true;
			grabData[handType].carriedRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		}
	}

	/// <summary>
	/// Does nothing when the hand holds nothing, so OnStopServer can call it for every hand. Zero
	/// velocities are treated as not given and leave the body's current motion alone.
	/// </summary>
	private void ServerRelease(int handType, Vector3 velocity = default, Vector3 angularVelocity = default)
	{
		if (!grabData[handType].carriedRigidbody)
			return;

		if (handType == 0) // Only main (ball) grab
		{
			ObjectGrabber.SetupCarriedRigidbody(grabData[handType].carriedRigidbody, false);
		}
		else
		{
			grabData[handType].carriedRigidbody.useGravity = true;
			grabData[handType].carriedRigidbody.isKinematic = false;
			grabData[handType].carriedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete; // This is the default
		}
		if (velocity != Vector3.zero)
			grabData[handType].carriedRigidbody.velocity = velocity;
		if (angularVelocity != Vector3.zero)
			grabData[handType].carriedRigidbody.angularVelocity = angularVelocity;
		NearCollisionsDisabler.Remove(grabData[handType].carriedRigidbody.gameObject);
		grabData[handType].carriedObject = null;
		grabData[handType].carriedRigidbody = null;
	}

	/// <summary>
	/// Applies the near-collision exclusion locally; a pure client also asks the server, while a
	/// host's local call already runs on the server.
	/// </summary>
	public static void DisableCloseCollision(GameObject carriedObject, Vector3 center, float radius)
	{
		var (target, childIndex) = PackNetworkObject(carriedObject);
		NearCollisionsDisabler.Add(carriedObject, center, radius);
		if (IsClientOnly)
			Instance.CmdDisableCloseCollision(target, childIndex, center, radius);
	}

	[Command]
	private void CmdDisableCloseCollision(GameObject target, int childIndex, Vector3 center, float radius)
	{
		NearCollisionsDisabler.Add(UnpackNetworkObject(target, childIndex), center, radius);
	}

	[TargetRpc(channel = Channels.DefaultUnreliable)]
	private void TargetReconcilePosition(Vector3 position, Quaternion rotation)
	{
		grabData[0].serverPosition = position;
		grabData[0].serverRotation = rotation;
	}

	public static void SetFlexGrabbed(GameObject grabbedObject, bool grabbing)
	{
		Instance.StartCoroutine(SetFlexGrabbedCoroutine(grabbedObject, grabbing));
	}

	/// <summary>
	/// Polls once per frame for up to 100 frames until a FlexNetworkTransform in the parents
	/// targets this object; a match sets tries to 100, so the loop exits after one more yield.
	/// </summary>
	private static IEnumerator SetFlexGrabbedCoroutine(GameObject grabbedObject, bool grabbing) // Waits until object is spawned on client, then sets isGrabbed true/false
	{
		// Try for 1 second max to allow spawning
		int tries = 0;
		while (tries < 100)
		{
			if (!grabbedObject)
				break;
			foreach (FlexNetworkTransform fnt in grabbedObject.GetComponentsInParent<FlexNetworkTransform>(true))
			{
				if (fnt.TargetTransform == grabbedObject.transform)
				{
					fnt.isGrabbed = grabbing;
					tries = 100;
					break;
				}
			}
			tries++;
			yield return null;
		}
	}

	/// <summary>
	/// Host: broadcasts, then applies locally. Client: asks the server to broadcast and apply, then
	/// applies locally itself.
	/// </summary>
	public static void AttachMedium(GameObject system, GameObject medium, bool attaching = true)
	{
		if (Instance.isServer)
			Instance.RpcAttachMedium(system, medium, attaching);
		else
			Instance.CmdAttachMedium(system, medium, attaching);
		AttachMediumLocal(system, medium, attaching); // Call this so the server also attaches the medium
	}

	/// <summary>
	/// excludeOwner skips the client that owns this player object, which already applied the
	/// change; the isServer check stops the host from applying it twice.
	/// </summary>
	[ClientRpc(excludeOwner = true)]
	private void RpcAttachMedium(GameObject system, GameObject medium, bool attaching)
	{
		if (!isServer)
			AttachMediumLocal(system, medium, attaching);
	}

	[Command]
	private void CmdAttachMedium(GameObject system, GameObject medium, bool attaching)
	{
		RpcAttachMedium(system, medium, attaching);
		AttachMediumLocal(system, medium, attaching); // Call this so the host also attaches the medium
	}

	public static void AttachMediumLocal(GameObject system, GameObject medium, bool attaching = true, bool animate = true)
	{
		var socket = system.GetComponentInChildren<Socket>();
		if (attaching)
		{
			socket.ManualAttach(medium.GetComponentInChildren<Socket>(), animate);
		}
		else
		{
			socket.Detach();
		}
	}

	/// <summary>
	/// Sends socket owner objects rather than plugs, since the owner GameObjects can be referenced
	/// over the network and ConnectPlugLocal finds the plugs again.
	/// </summary>
	public static void ConnectPlug(CablePlug plug1, CablePlug plug2, bool connecting = true, bool ignoreLocal = false /* Pass this if using UpdatedPreview */)
	{
		if (Instance.isServer)
			Instance.RpcConnectPlug(plug1.socket.ownerObject, plug2 != null ? plug2.socket.ownerObject : null, connecting);
		else
			Instance.CmdConnectPlug(plug1.socket.ownerObject, plug2 != null ? plug2.socket.ownerObject : null, connecting);
		if (!ignoreLocal)
			ConnectPlugLocal(plug1.socket.ownerObject, plug2 != null ? plug2.socket.ownerObject : null, connecting);
	}

	[ClientRpc(excludeOwner = true)]
	private void RpcConnectPlug(GameObject plugOwner1, GameObject plugOwner2, bool connecting)
	{
		if (!isServer)
			ConnectPlugLocal(plugOwner1, plugOwner2, connecting);
	}

	[Command]
	private void CmdConnectPlug(GameObject plugOwner1, GameObject plugOwner2, bool connecting)
	{
		RpcConnectPlug(plugOwner1, plugOwner2, connecting);
		ConnectPlugLocal(plugOwner1, plugOwner2, connecting); // Call this so the host also connects the plug
	}

	public static void ConnectPlugLocal(GameObject plugOwner1, GameObject plugOwner2, bool connecting = true)
	{
		// plugOwner2 is read only when connecting, so a disconnect may pass null for it.
		var plug1 = plugOwner1.GetComponentInChildren<CableSocket>().plug;
		if (connecting)
		{
			var plug2 = plugOwner2.GetComponentInChildren<CableSocket>().plug;
			plug1.ManualConnect(plug2);
		}
		else
		{
			plug1.ManualDisconnect();
		}
	}

	[Command]
	private void CmdSetShowLightGun(bool show)
	{
		showLightGun = show;
	}

	[Command]
	public void CmdSetPlayerHue(float hue, bool isServer)
	{
		// A negative hue means none was chosen: 0.575 for the host, a random value in [0, 1] for
		// clients.
		if (hue < 0)
			hue = isServer ? 0.575f : UnityEngine.Random.value; // Default to blue for host or random hue for clients
		this.hue = hue;
	}

	/// <summary>
	/// SyncVar hook, so it runs on each peer when the hue arrives; the local player also mirrors it
	/// into PlayerVRSetup.PlayerHue.
	/// </summary>
	private void OnHueChanged(float oldHue, float newHue)
	{
		if (isLocalPlayer)
			PlayerVRSetup.PlayerHue = newHue;
		Color col = Color.HSVToRGB(newHue, 0.47f, 1f);
		playerHeadMaterial.SetColor("_BaseColor", col);
		playerHandsMaterial.SetColor("_BaseColor", col);
		nameTag.material.SetColor("_BaseColor", col);
	}

	public static void ShowMenu(bool show, Vector3 position, Quaternion rotation)
	{
		// Does nothing while disconnected or before the local player exists.
		if (NetworkClient.isConnected)
			Instance?.CmdShowMenu(show, position, rotation);
	}

	[Command]
	private void CmdShowMenu(bool visible, Vector3 position, Quaternion rotation)
	{
		menuPosition = position;
		menuRotation = rotation;
		menuVisible = visible;
	}

	[Command]
	public void CmdSetPlayerName(string playerName)
	{
		// Empty names become a 1-based label, so slot 0 shows as "Player 1".
		if (string.IsNullOrEmpty(playerName))
			playerName = "Player " + (playerIndex + 1);
		this.playerName = playerName;
	}

	private void OnPlayerNameChanged(string oldPlayerName, string newPlayerName)
	{
		shouldRenderNameTag = true;
	}

	/// <summary>
	/// Only remote copies show the floating menu; resetting alpha to 0.75 restarts the fade that
	/// Update applies.
	/// </summary>
	private void OnMenuVisibleChanged(bool oldVisible, bool newVisible)
	{
		if (isLocalPlayer)
			return;
		if (menuVisible)
		{
			// Only update position when showing the menu
			remoteMenu.position = menuPosition;
			remoteMenu.rotation = menuRotation;
		}
		Color col = menuMaterial.color;
		col.a = 0.75f; // Reset menu opacity
		menuMaterial.color = col;
		remoteMenu.gameObject.SetActive(menuVisible);
	}

	/// <summary>
	/// Lets a child without its own NetworkIdentity be sent as its parent plus sibling index;
	/// UnpackNetworkObject reverses this on the receiver. A childIndex of -1 means the object was
	/// sent as is.
	/// </summary>
	public static (GameObject target, int childIndex) PackNetworkObject(GameObject gameObject)
	{
		// If this object has no network identity and there is a network identity parent, send the parent and our sibling index
		int childIndex = -1;
		if (!gameObject.GetComponent<NetworkIdentity>() && gameObject.transform.parent.GetComponent<NetworkIdentity>())
		{
			childIndex = gameObject.transform.GetSiblingIndex();
			gameObject = gameObject.transform.parent.gameObject;
		}

		return (gameObject, childIndex);
	}

	public static GameObject UnpackNetworkObject(GameObject gameObject, int childIndex)
	{
		// Unpack nested children
		if (childIndex >= 0)
		{
			// Returns null when the parent is gone or has fewer children than the index, so
			// callers must check the result.
			if (!gameObject || childIndex >= gameObject.transform.childCount)
				return null;
			gameObject = gameObject.transform.GetChild(childIndex).gameObject;
		}
		return gameObject;
	}

	private void Ping()
	{
		// Called every two seconds on pure clients; the ping is converted from milliseconds to
		// seconds, so 80 becomes 0.08.
		CmdSetPing(LiteNetLib4MirrorClient.GetPing() * 0.001f);
	}

	[Command(channel = Channels.DefaultUnreliable)]
	private void CmdSetPing(float ping)
	{
		this.ping = ping;
	}

	public enum LogMode
	{
		Local,
		Server,
		Clients,
	}

	/// <summary>
	/// Local prints only on this peer; the other modes go through the server. Server prints in the
	/// server's log; Clients sends it to clients filtered by playerIndex.
	/// </summary>
	public static void NetworkLog(string text, LogMode mode = LogMode.Local, int playerIndex = -1000, NetworkConnection conn = null /* Defaults to local connection on server */)
	{
		if (mode == LogMode.Local)
			NetplayMenu.NetworkLog(text);
		else
			Instance.CmdNetworkLog(text, mode, playerIndex);
	}

	[Command(ignoreAuthority = true)]
	private void CmdNetworkLog(string text, LogMode mode, int playerIndex)
	{
		// Instance on the server is the host's own player, so the broadcast goes out through that
		// object.
		if (mode == LogMode.Clients)
			Instance.RpcNetworkLog(text, playerIndex);
		else
			NetplayMenu.NetworkLog(text);
	}

	[ClientRpc]
	private void RpcNetworkLog(string text, int playerIndex)
	{
		// Send this log text to the specific client index. If negative, send to all except index
		if ((playerIndex < 0 && PlayerIndex != -playerIndex) || (playerIndex > 0 && PlayerIndex == playerIndex) || (playerIndex == 0 && PlayerIndex != 0)) // -1000 is an unassigned player id
			NetplayMenu.NetworkLog(text);
	}

	/// <summary>
	/// Editor aid: red spheres mark the requested pose on the server, or the reconciled server pose
	/// on the carrying client.
	/// </summary>
	private void OnDrawGizmos()
	{
		for (int i = 0; i < grabData.Length; i++)
		{
			if (isServer && grabData[i].carriedObject)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(grabData[i].clientPosition, 0.05f);
			}
			else if (isClientOnly && isLocalPlayer && ObjectGrabber.carriedObject)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(grabData[i].serverPosition, 0.05f);
			}
		}
	}
}
