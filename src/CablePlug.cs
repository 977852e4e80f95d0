/*
 * Lets a player pull a cable out of a socket, carry its plug and push it into a matching socket,
 * or link two sockets from a distance by pointer selection. Grabbing a plugged plug frees it,
 * leaves a fresh plug in the socket as originPlug and stretches a Cable between them. Releasing it
 * over a matching plug inserts it into that socket and links both ends through connectedPlug;
 * otherwise the plug is destroyed on the next Update. Trigger contacts set matchingPlug on both
 * plugs, which drives the hint plugs. Links go through NetworkPlayer.ConnectPlug, and AV links set
 * or clear a GameSystem's Screen.
 */
using System;
using System.IO;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using EmuVR.InputManager;

public class CablePlug : MonoBehaviour
{
	private enum HintState
	{
		Disabled,
		Enabled,
		Matching
	}

	/// <summary>
	/// Shared by all plugs: after a manual connect, ChangeCable presses are ignored until two
	/// frames have passed, so no plug acts on the same press again; after a connect at frame 100,
	/// presses count again from frame 103.
	/// </summary>
	private static int lastManualConnectFrame = -1;

	/// <summary>
	/// Alpha of all three hint colours.
	/// </summary>
	private static float hintAlpha = 0.04f;

	/// <summary>
	/// While this plug is carried, the plug left behind in its socket; cleared once this plug is
	/// inserted.
	/// </summary>
	private CablePlug originPlug;

	/// <summary>
	/// Plug at the other end of the cable once connected; each side points at the other.
	/// </summary>
	private CablePlug connectedPlug;

	/// <summary>
	/// Set on both plugs while a carried plug overlaps a compatible one; a release while it is set
	/// inserts the plug there.
	/// </summary>
	private CablePlug matchingPlug;

	private HandGrabbable handGrabbable;

	private Cable cable;

	private new Rigidbody rigidbody;

	private bool shouldDestroy;

	private int originalLayer;

	public bool isLoadingManual;

	private bool isLoadingMaterialSet;

	/// <summary>
	/// Index 0 is the male hint shown while unplugged, index 1 the female hint shown on a plugged
	/// plug; the state arrays use the same indices.
	/// </summary>
	private Renderer[] hintPlugs = new Renderer[2];

	private HintState[] hintStates = new HintState[2];

	/// <summary>
	/// States last applied, so renderers and colours change only on a transition; both start as
	/// Disabled, matching the hidden hints.
	/// </summary>
	private HintState[] lastHintStates = new HintState[2];

	private Color maleColor = new Color(0f, 0.5f, 1f, hintAlpha);

	private Color femaleColor = new Color(1f, 0f, 0.6f, hintAlpha);

	private Color maleMatchingColor = new Color(0f, 0.83f, 0.15f, hintAlpha);

	private LineRenderer lineRenderer;

	/// <summary>
	/// Cubic Bezier control points for the manual hint line: the two plug ends at 0 and 3, and a
	/// point 0.15 ahead of each at 1 and 2.
	/// </summary>
	private Vector3[] hintControlPoints = new Vector3[4];

	/// <summary>
	/// Line endpoints from the last build; vertices are recomputed only after either end moves.
	/// </summary>
	private Vector3[] previousHintControlPoints = new Vector3[2];

	[NonSerialized]
	public bool isPlugged = true;

	[NonSerialized]
	public CableSocket socket;

	[NonSerialized]
	public CableSocket.SocketType socketType;

	[NonSerialized]
	public string[] systemNames;

	public static CablePlug manualPointedPlug;

	public static CablePlug currentPointedPlug;

	public static CablePlug _manualSelectedPlug;

	public static CablePlug _manualMatchingPlug;

	/// <summary>
	/// The setter removes the old plug's socket owner from SelectableManager before adding the new
	/// one, so the selection set follows this property.
	/// </summary>
	public static CablePlug ManualSelectedPlug
	{
		get
		{
			return _manualSelectedPlug;
		}
		set
		{
			if (_manualSelectedPlug != null)
			{
				SelectableManager.RemoveSocket(_manualSelectedPlug.socket.ownerObject);
			}
			if (value != null)
			{
				SelectableManager.AddSocket(value.socket.ownerObject);
			}
			_manualSelectedPlug = value;
		}
	}

	public static CablePlug ManualMatchingPlug
	{
		get
		{
			return _manualMatchingPlug;
		}
		set
		{
			if (_manualMatchingPlug != null)
			{
				SelectableManager.RemoveSocket(_manualMatchingPlug.socket.ownerObject);
			}
			if (value != null)
			{
				SelectableManager.AddSocket(value.socket.ownerObject);
			}
			_manualMatchingPlug = value;
		}
	}

	public bool HasCable => cable != null;

	/// <summary>
	/// The connected end if there is one, otherwise the plug left in the socket while this one is
	/// carried.
	/// </summary>
	public CablePlug OtherPlug
	{
		get
		{
			return connectedPlug ?? originPlug;
		}
	}

	private void Start()
	{
		rigidbody = GetComponent<Rigidbody>();
		handGrabbable = GetComponent<HandGrabbable>();
		handGrabbable.OnGrabbed += OnGrabbed;
		handGrabbable.OnReleased += OnReleased;
		lineRenderer = GetComponent<LineRenderer>();
		lineRenderer.enabled = false;
		originalLayer = gameObject.layer;
		hintPlugs[0] = Instantiate(Resources.Load<GameObject>("PlugHintMale")).GetComponent<Renderer>();
		hintPlugs[0].transform.parent = transform;
		hintPlugs[0].transform.localPosition = Vector3.zero;
		hintPlugs[0].transform.localRotation = Quaternion.identity;
		hintPlugs[0].gameObject.SetActive(false);
		hintPlugs[1] = Instantiate(Resources.Load<GameObject>("PlugHintFemale")).GetComponent<Renderer>();
		hintPlugs[1].transform.parent = transform;
		hintPlugs[1].transform.localPosition = Vector3.zero;
		// Turned 180° to face out of the socket; the female hint gets its fixed colour here, while
		// the male hint's colour is set in Update as its state changes.
		hintPlugs[1].transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
		hintPlugs[1].gameObject.SetActive(false);
		SetHintColor(hintPlugs[1], femaleColor);
	}

	private void Update()
	{
		// Set by a release with no matching plug; destroying here lets a grab in between cancel
		// it, because OnGrabbed clears the flag.
		if (shouldDestroy)
		{
			Destroy(gameObject);
			return;
		}
		// Each plug handles the press itself: the pointed plug becomes selected if none is, and
		// the selected plug then connects to the chosen match, disconnects when pointed at again,
		// or is just deselected.
		if (InputManager.GetButtonDown(Button.ChangeCable) && !InputManager.GetButton(Button.UberModifier) && lastManualConnectFrame + 2 < Time.frameCount)
		{
			if (manualPointedPlug == this && ManualSelectedPlug == null)
			{
				ManualSelectedPlug = this;
			}
			else if (ManualSelectedPlug == this)
			{
				if (ManualMatchingPlug != null)
				{
					// Choosing the plug it is already connected to only clears the selection.
					if (ManualMatchingPlug != connectedPlug)
					{
						NetworkPlayer.ConnectPlug(this, ManualMatchingPlug, connecting: true, ignoreLocal: false);
						lastManualConnectFrame = Time.frameCount;
					}
					ManualSelectedPlug = null;
					ManualMatchingPlug = null;
				}
				else if (currentPointedPlug == this)
				{
					NetworkPlayer.ConnectPlug(ManualSelectedPlug, null, connecting: false, ignoreLocal: false);
					ManualSelectedPlug = null;
				}
				else
				{
					ManualSelectedPlug = null;
				}
			}
		}
		// The hint line runs from the selected plug to its chosen match, or, while isLoadingManual
		// is set, to the connected plug with the LOADING_MODE keyword on.
		if ((ManualSelectedPlug == this && ManualMatchingPlug != null) || isLoadingManual)
		{
			if (!lineRenderer.enabled)
			{
				lineRenderer.positionCount = 32;
				lineRenderer.enabled = true;
				// A zero endpoint forces the vertices to be rebuilt below, and the loading keyword
				// is reset so it follows the current mode.
				previousHintControlPoints[0] = Vector3.zero;
				if (isLoadingMaterialSet)
				{
					isLoadingMaterialSet = false;
					lineRenderer.material.DisableKeyword("LOADING_MODE");
				}
			}
			if (isLoadingManual && !isLoadingMaterialSet)
			{
				isLoadingMaterialSet = true;
				lineRenderer.material.EnableKeyword("LOADING_MODE");
			}
			CablePlug targetPlug = isLoadingManual ? connectedPlug : ManualMatchingPlug;
			Transform from = transform;
			Transform to = targetPlug.transform;
			// An end whose plug is not connected starts 0.05 back along its forward axis.
			hintControlPoints[0] = from.position - from.forward * ((connectedPlug != null) ? 0f : 0.05f);
			hintControlPoints[3] = to.position - to.forward * ((targetPlug.connectedPlug != null) ? 0f : 0.05f);
			hintControlPoints[1] = from.position + from.forward * 0.15f;
			hintControlPoints[2] = to.position + to.forward * 0.15f;
			if (previousHintControlPoints[0] != hintControlPoints[0] || previousHintControlPoints[1] != hintControlPoints[3])
			{
				previousHintControlPoints[0] = hintControlPoints[0];
				previousHintControlPoints[1] = hintControlPoints[3];
				// 32 vertices at t = i/32, so t runs from 0 to 31/32 and the last vertex stops
				// just short of the target end.
				for (int i = 0; i < lineRenderer.positionCount; i++)
				{
					lineRenderer.SetPosition(i, GetPathPoint((float)i / lineRenderer.positionCount));
				}
			}
		}
		else if (lineRenderer.enabled)
		{
			lineRenderer.enabled = false;
			lineRenderer.positionCount = 0;
		}
		// Plugged plugs never show the male hint; the female one appears on hover or while a
		// carried plug matches it. Unplugged plugs show the male hint, in maleMatchingColor while
		// matching.
		if (isPlugged)
		{
			hintStates[0] = HintState.Disabled;
			if (matchingPlug != null || handGrabbable.IsHovered)
			{
				hintStates[1] = HintState.Enabled;
			}
			else
			{
				hintStates[1] = HintState.Disabled;
			}
		}
		else
		{
			hintStates[1] = HintState.Disabled;
			if (matchingPlug != null)
			{
				hintStates[0] = HintState.Matching;
			}
			else
			{
				hintStates[0] = HintState.Enabled;
			}
		}
		CablePlug otherPlug = connectedPlug ?? originPlug;
		// A plugged plug whose other end is unplugged, the far end of a carried cable, moves to
		// layer 1; OnTriggerEnter only pairs plugs on equal layers, so the carried plug, on its
		// original layer, cannot match its own cable's end unless that layer is also 1.
		int layer = (isPlugged && otherPlug != null && !otherPlug.isPlugged) ? 1 : originalLayer;
		if (gameObject.layer != layer)
		{
			gameObject.layer = layer;
		}
		// Only transitions touch the renderers: leaving Disabled shows the hint, entering it hides
		// it. For example, Enabled to Matching on the male hint keeps it active and only swaps
		// maleColor for maleMatchingColor.
		for (int j = 0; j < 2; j++)
		{
			if (hintStates[j] == lastHintStates[j])
			{
				continue;
			}
			if (lastHintStates[j] == HintState.Disabled)
			{
				hintPlugs[j].gameObject.SetActive(true);
			}
			else if (hintStates[j] == HintState.Disabled)
			{
				hintPlugs[j].gameObject.SetActive(false);
			}
			if (j == 0)
			{
				if (hintStates[j] == HintState.Enabled)
				{
					SetHintColor(hintPlugs[j], maleColor);
				}
				else if (hintStates[j] == HintState.Matching)
				{
					SetHintColor(hintPlugs[j], maleMatchingColor);
				}
			}
			lastHintStates[j] = hintStates[j];
		}
	}

	private void SetHintColor(Renderer hint, Color color)
	{
		// A property block sets the colour per renderer without creating a material instance.
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		materialPropertyBlock.SetColor("_Color", color);
		hint.SetPropertyBlock(materialPropertyBlock);
	}

	private void OnTriggerEnter(Collider other)
	{
		// Only a carried, unplugged plug looks for matches, and only against colliders on its own
		// layer.
		if (isPlugged || other.gameObject.layer != gameObject.layer)
		{
			return;
		}
		CablePlug otherPlug = other.GetComponent<CablePlug>();
		// The target must be a free plugged plug of the same socket type. A carried plug with no
		// connection must meet the other kind of socket (system versus non-system), while an
		// already connected one must meet the same kind as its own socket; for example, an
		// unconnected plug from a system socket rejects another system socket.
		if (!otherPlug.isPlugged || otherPlug.connectedPlug != null || otherPlug.socketType != socketType || ((connectedPlug != null || socket.isSystem == otherPlug.socket.isSystem) && (connectedPlug == null || socket.isSystem != otherPlug.socket.isSystem)))
		{
			return;
		}
		// Controller and Peripheral plugs also need a shared system name; other types match on
		// type alone. A match is mutual and pulses the holding hand.
		if (socketType != CableSocket.SocketType.Controller && socketType != CableSocket.SocketType.Peripheral)
		{
			matchingPlug = otherPlug;
			otherPlug.matchingPlug = this;
			VibrationManager.Vibrate(handGrabbable.GrabbedBy.HandType, 0.3f, 19);
		}
		else if (CompareNames(systemNames, otherPlug.systemNames))
		{
			matchingPlug = otherPlug;
			otherPlug.matchingPlug = this;
			VibrationManager.Vibrate(handGrabbable.GrabbedBy.HandType, 0.3f, 19);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// A match is cleared only when the plug leaving is the one currently matched.
		if (other.gameObject.layer == gameObject.layer)
		{
			CablePlug otherPlug = other.GetComponent<CablePlug>();
			if (matchingPlug == otherPlug)
			{
				matchingPlug = null;
				otherPlug.matchingPlug = null;
			}
		}
	}

	public void OnGrabbed(object sender, EventArgs e)
	{
		// Grabbing a plug that is waiting to be destroyed keeps it alive with its cable; only a
		// plugged plug is detached below.
		if (!shouldDestroy)
		{
			if (!isPlugged)
			{
				return;
			}
			transform.parent = null;
			rigidbody.isKinematic = false;
			isPlugged = false;
			// The socket gets a replacement plug, which becomes originPlug. A free end gets a new
			// cable to it, while an already connected end keeps its cable and sends the
			// disconnection.
			originPlug = socket.CreateNewPlug();
			if (connectedPlug == null)
			{
				cable = Cable.CreateCable(transform, originPlug.transform, manual: false);
				originPlug.cable = cable;
				originPlug.originPlug = this;
			}
			else
			{
				NetworkPlayer.ConnectPlug(this, null, connecting: false, ignoreLocal: true);
			}
			NetworkCable.Create(this);
			// Pulling an AV plug clears the Screen of the game system on either end.
			if (socketType == CableSocket.SocketType.AV)
			{
				if (socket.isSystem)
				{
					if (socket.gameSystem.Screen != null)
					{
						socket.gameSystem.Screen = null;
					}
				}
				else if (connectedPlug != null && connectedPlug.socket.isSystem && connectedPlug.socket.gameSystem.Screen != null)
				{
					connectedPlug.socket.gameSystem.Screen = null;
				}
			}
		}
		shouldDestroy = false;
	}

	public void OnReleased(object sender, EventArgs e)
	{
		// InsertPlug destroys the matched plug and takes this one in its place. A plug carried off
		// a free socket connects to its origin plug and shares the cable; a plug moved from a
		// connected end keeps its partner and leaves the origin plug as the old socket's free
		// plug.
		if (matchingPlug != null)
		{
			matchingPlug.socket.InsertPlug(this);
			rigidbody.isKinematic = true;
			isPlugged = true;
			if (connectedPlug == null)
			{
				connectedPlug = originPlug;
				connectedPlug.connectedPlug = this;
				connectedPlug.cable = cable;
			}
			if (originPlug != null)
			{
				originPlug.originPlug = null;
				originPlug = null;
			}
			UpdateConnection();
			NetworkPlayer.ConnectPlug(connectedPlug, connectedPlug.connectedPlug, connecting: true, ignoreLocal: true);
		}
		else
		{
			// With no match the plug is destroyed on the next Update, and OnDestroy deletes its
			// cable.
			shouldDestroy = true;
		}
	}

	/// <summary>
	/// Pairs a system side with a non-system side: when both sockets are the same kind, the call
	/// passes to this plug's other end. Both plugs drop their old links first and are then joined
	/// by a new manual cable.
	/// </summary>
	public void ManualConnect(CablePlug otherPlug)
	{
		if (socket.isSystem == otherPlug.socket.isSystem)
		{
			connectedPlug.ManualConnect(otherPlug);
			return;
		}
		otherPlug.ManualDisconnect();
		ManualDisconnect();
		isPlugged = true;
		connectedPlug = otherPlug;
		connectedPlug.isPlugged = true;
		connectedPlug.connectedPlug = this;
		cable = Cable.CreateCable(transform, connectedPlug.transform, manual: true);
		connectedPlug.cable = cable;
		UpdateConnection();
	}

	/// <summary>
	/// Deletes the cable through the partner and then through this plug, and clears screens on both
	/// sides for AV sockets.
	/// </summary>
	public void ManualDisconnect()
	{
		if (connectedPlug != null)
		{
			DisconnectScreen(connectedPlug);
			connectedPlug.cable.DeleteCable();
			connectedPlug.isLoadingManual = false;
			connectedPlug.connectedPlug = null;
			connectedPlug = null;
			isLoadingManual = false;
		}
		DisconnectScreen(this);
		if (cable != null)
		{
			cable.DeleteCable();
		}
	}

	/// <summary>
	/// Clears the screen of the socket's own game system and, for a screen socket, the screen of
	/// the system it shows.
	/// </summary>
	private void DisconnectScreen(CablePlug plug)
	{
		if (plug.socketType == CableSocket.SocketType.AV)
		{
			if (plug.socket.gameSystem != null)
			{
				plug.socket.gameSystem.Screen = null;
			}
			if (plug.socket.screenController != null && plug.socket.screenController.connectedGameSystem != null)
			{
				plug.socket.screenController.connectedGameSystem.Screen = null;
			}
		}
	}

	/// <summary>
	/// For AV, the system end's GameSystem.Screen becomes the screen controller object at the other
	/// end; connectedPlug must be set.
	/// </summary>
	private void UpdateConnection()
	{
		if (socketType == CableSocket.SocketType.AV)
		{
			if (socket.isSystem && connectedPlug.socket.screenController != null)
			{
				socket.gameSystem.Screen = connectedPlug.socket.screenController.gameObject;
			}
			else if (connectedPlug.socket.isSystem && socket.screenController != null)
			{
				connectedPlug.socket.gameSystem.Screen = socket.screenController.gameObject;
			}
		}
	}

	private void OnDestroy()
	{
		if (cable != null)
		{
			cable.DeleteCable();
		}
	}

	/// <summary>
	/// True when any name appears in both arrays; an empty array gives false. For example,
	/// {"A","B"} and {"B"} match on "B".
	/// </summary>
	private bool CompareNames(string[] left, string[] right)
	{
		for (int i = 0; i < left.Length; i++)
		{
			for (int j = 0; j < right.Length; j++)
			{
				if (left[i] == right[j])
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Cubic Bezier through hintControlPoints with Bernstein weights; at t = 0.5 the weights are
	/// 0.125, 0.375, 0.375 and 0.125, giving the curve's midpoint.
	/// </summary>
	public Vector3 GetPathPoint(float t)
	{
		float oneMinusT = 1f - t;
		float weight0 = oneMinusT * oneMinusT * oneMinusT;
		float weight1 = 3f * t * oneMinusT * oneMinusT;
		float weight2 = 3f * t * t * oneMinusT;
		float weight3 = t * t * t;
		return hintControlPoints[0] * weight0 + hintControlPoints[1] * weight1 + hintControlPoints[2] * weight2 + hintControlPoints[3] * weight3;
	}
}
