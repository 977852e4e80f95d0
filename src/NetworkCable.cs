/*
 * Spawns a networked cable between a plug and its other plug, and draws it for players who don't
 * own it. The server spawns the cable itself. A client-only caller stores the plug under a new
 * index in a static table and asks the spawner command to create the cable; when authority
 * arrives, the owner takes the plug back out by the synced index. The owner copies the plug poses
 * onto the start and end transforms, and despawns the cable once a plug is gone or both are
 * plugged. Other clients draw a cubic Bezier through those transforms, colored from the synced
 * hue.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;

public class NetworkCable : NetworkBehaviour
{
	/// <summary>
	/// Incremented before each use, so the first key stored in plugData is 1.
	/// </summary>
	private static int globalIndex = 0;

	/// <summary>
	/// Holds plugs waiting for their spawned cable; the entry is removed once the owner claims it
	/// in OnStartAuthority.
	/// </summary>
	private static Dictionary<int, CablePlug> plugData = new Dictionary<int, CablePlug>();

	private static GameObject _prefab;

	public static GameObject Prefab {
		get {
			if (!_prefab) {
				// Loaded on first access and cached in _prefab for later calls.
				_prefab = Resources.Load<GameObject>("Prefabs/NetworkCable");
			}
			return _prefab;
		}
	}

	[SerializeField]
	private LineRenderer lineRenderer;

	[SerializeField]
	private Transform start, end;

	private CablePlug startPlug, endPlug;

	[System.NonSerialized, SyncVar]
	public int index;

	[System.NonSerialized, SyncVar(hook = nameof(OnHueChanged))]
	public float hue = 0.0f;

	public static void Create(CablePlug startPlug) {
		if (!NetworkPlayer.IsClientOnly) {
			// Called on server
			var networkCable = Instantiate(Prefab).GetComponent<NetworkCable>();

			networkCable.startPlug = startPlug;
			networkCable.endPlug = startPlug.OtherPlug;
			networkCable.hue = PlayerVRSetup.PlayerHue;

			// The local player's connection is passed as owner, so that player gets authority over
			// the cable.
			NetworkServer.Spawn(networkCable.gameObject, ClientScene.localPlayer.connectionToClient);
		} else {
			// Called on client
			plugData.Add(++globalIndex, startPlug);

			NetworkSpawner.Instance.CmdSpawnNetworkCable(globalIndex, PlayerVRSetup.PlayerHue, ClientScene.localPlayer);
		}
	}

	public override void OnStartAuthority() {
		if (isServer) { // Cancel AuthorityGameObject initialization on server
			return;
		}

		// index is a SyncVar, so it holds the value the server gave this object; with no stored
		// plug under it, the cable is destroyed locally.
		if (plugData.TryGetValue(index, out var plug)) {
			startPlug = plug;
			endPlug = plug.OtherPlug;

			plugData.Remove(index);
		} else {
			Destroy(gameObject);
		}
	}

	public override void OnStartClient() {
		// The owner sees its own plugs, so only other clients draw the line.
		lineRenderer.enabled = !hasAuthority;
	}

	private void Update() {
		if (hasAuthority) {
			if (!startPlug || !endPlug || (startPlug.isPlugged && endPlug.isPlugged)) {
				gameObject.SetActive(false);
				NetworkSpawner.Destroy(gameObject);

				return;
			}

			// Control hint mesh
			start.SetPositionAndRotation(startPlug.transform.position, startPlug.transform.rotation);
			end.SetPositionAndRotation(endPlug.transform.position, endPlug.transform.rotation);
		} else {
			// Control points processing for cubic Bezier curves	
			float strength = 0.05f;
			// End points sit 0.05 behind each plug along its forward, and the inner handles sit
			// 0.15 in front, so the curve leaves and enters along each plug's direction.
			hintControlPoints[0] = start.position - start.forward * strength;
			hintControlPoints[3] = end.position - end.forward * strength;

			strength += 0.10f;
			hintControlPoints[1] = start.position + start.forward * strength;
			hintControlPoints[2] = end.position + end.forward * strength;

			// Apply points to line renderer	
			if (previousHintControlPoints[0] != hintControlPoints[0] || previousHintControlPoints[1] != hintControlPoints[3]) {
				previousHintControlPoints[0] = hintControlPoints[0];
				previousHintControlPoints[1] = hintControlPoints[3];

				for (int i = 0; i < lineRenderer.positionCount; i++) {
					// Samples are spread evenly over t; with 5 positions, t is 0, 0.25, 0.5, 0.75
					// and 1.
					lineRenderer.SetPosition(i, GetPathPoint((float)i / (lineRenderer.positionCount - 1)));
				}
			}
		}
	}

	public Vector3[] hintControlPoints = new Vector3[4];

	public Vector3[] previousHintControlPoints = new Vector3[2];

	// returns a point from a cubic curve given a time (0.0 -> 1.0)

	public Vector3 GetPathPoint(float t) // 0 - 1
	{
		// Bernstein weights of a cubic Bezier: at t = 0.5 they are 0.125, 0.375, 0.375, 0.125, and
		// for any t they sum to 1.
		var oneMinusT = 1.0f - t;
		var weight0 = oneMinusT * oneMinusT * oneMinusT;
		var weight1 = 3.0f * t * (oneMinusT * oneMinusT);
		var weight2 = 3.0f * (t * t) * oneMinusT;
		var weight3 = t * t * t;

		return hintControlPoints[0] * weight0 + hintControlPoints[1] * weight1 + hintControlPoints[2] * weight2 + hintControlPoints[3] * weight3;
	}

	private void OnHueChanged(float _, float hue) {
		var gradient = lineRenderer.colorGradient;
		// Keeps the existing key times and alpha keys; the second color is 0.1 further around the
		// hue wheel, wrapped by % 1, so a hue of 0.95 gives 0.05.
		var colorKeys = new GradientColorKey[] {
			new GradientColorKey(Color.HSVToRGB(hue, .88f, .25f), gradient.colorKeys[0].time),
			new GradientColorKey(Color.HSVToRGB((hue + .1f) % 1, .88f, .25f), gradient.colorKeys[1].time)
		};

		gradient.SetKeys(colorKeys, gradient.alphaKeys);
		lineRenderer.colorGradient = gradient;
	}
}
