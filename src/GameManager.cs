/*
 * Sets up and drives a level. It makes sure a network manager exists, strips hand grabbers when VR
 * is off, loads the menu and backyard scenes additively, registers static colliders with Obi, and
 * then starts the deferred network connection. Each frame it handles HUD and quit keys and a held
 * multi-button chord that toggles zero gravity on held objects. Static helpers reload the level
 * and play the secret sound, and analytics are sent on quit.
 */
using Mirror;
using Obi;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
	public static string EMUVR_VERSION = "1.0.9.1";

	/// <summary>
	/// Seconds the gravity chord must be held.
	/// </summary>
	static float GRAVITY_TIMER_TRIGGER = 1;
	/// <summary>
	/// Counts held time; -1 latches after firing until the chord is released, which resets it to 0.
	/// </summary>
	float gravityTimer = 0;

	void Awake()
	{
		if (NetworkManager.singleton == null)
		{
			Instantiate(Resources.Load<GameObject>("Prefabs/NetworkManager"));
		}

		if (!PlayerVRSetup.VREnabled)
		{
			HandGrabber[] grabbers = FindObjectsOfType<HandGrabber>();
			foreach (var grabber in grabbers)
			{
				// DestroyImmediate removes these at once rather than at the end of the frame.
				DestroyImmediate(grabber.gameObject);
			}
		}
	}

	void Start()
	{
		if (FindObjectOfType<MainMenu>() == null)
		{
			SceneManager.LoadScene("UI", LoadSceneMode.Additive);
		}

		Scene scene = SceneManager.GetSceneByName("backyard5");
		if (!scene.isLoaded)
		{
			SceneManager.LoadScene("backyard5", LoadSceneMode.Additive);
		}

		var editorObjects = GameObject.FindGameObjectsWithTag("EditorOnly");
		foreach (var go in editorObjects)
		{
			DestroyImmediate(go);
		}

		Collider[] colliders = FindObjectsOfType<Collider>();
		foreach (Collider collider in colliders)
		{
			// Only colliders with no attached rigidbody are added to the Obi compound collider.
			if (collider.attachedRigidbody == null)
			{
				ObiCompoundCollider.AddCollider(collider);
			}
		}

		if (Settings.HasDebugMode(Settings.DebugMode.Stats) && GameObject.Find("[Graphy Default]") == null)
		{
			Instantiate(Resources.Load("[Graphy Default]"));
		}

		// Runs last, after the additive scene loads have been requested and editor-only objects
		// removed.
		NetworkManager.DeferredConnection();
	}

	void Update()
	{
		if (!GameSystem.ControlledSystem && Input.GetKeyDown(KeyCode.H))
		{
			Settings.HideHUD = !Settings.HideHUD;
		}

		if (Input.GetKeyDown(KeyCode.Escape) && Input.GetKey(KeyCode.LeftShift))
		{
			Application.Quit();
		}

		// True when any one of five chords is held: Oculus, SteamVR touch or OpenVR controller
		// buttons, an XInput pad, or four keyboard modifiers.
		if (((PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus
			&& OVRInput.Get(OVRInput.RawButton.LIndexTrigger)
			&& OVRInput.Get(OVRInput.RawButton.LHandTrigger)
			&& OVRInput.Get(OVRInput.RawButton.RIndexTrigger)
			&& OVRInput.Get(OVRInput.RawButton.RHandTrigger)
			&& OVRInput.Get(OVRInput.RawButton.LThumbstick)
			&& OVRInput.Get(OVRInput.RawButton.RThumbstick))
			||
			(SteamVRInput.TouchMode
			&& SteamVRInput.Get(SteamVRInput.TouchButton.LTrigger)
			&& SteamVRInput.Get(SteamVRInput.TouchButton.RTrigger)
			&& SteamVRInput.Get(SteamVRInput.TouchButton.LGrip)
			&& SteamVRInput.Get(SteamVRInput.TouchButton.RGrip)
			&& SteamVRInput.Get(SteamVRInput.TouchButton.LThumbstick)
			&& SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick))
			||
			(PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR
			&& !SteamVRInput.TouchMode
			&& SteamVRInput.Get(SteamVRInput.Button.LGrip)
			&& SteamVRInput.Get(SteamVRInput.Button.RGrip)
			&& SteamVRInput.Get(SteamVRInput.Button.LTrigger)
			&& SteamVRInput.Get(SteamVRInput.Button.RTrigger)
			&& SteamVRInput.Get(SteamVRInput.Button.LMenu)
			&& SteamVRInput.Get(SteamVRInput.Button.RMenu))
			||
			(XInput.Get(XInput.Button.LThumbstick) && XInput.Get(XInput.Button.RThumbstick) &&  XInput.Get(XInput.Button.LShoulder) && XInput.Get(XInput.Button.RShoulder) && XInput.Get(XInput.Button.LIndexTrigger))
			|| (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.RightControl))
			))
		{
			if (gravityTimer > -1)
			{
				gravityTimer += Time.deltaTime;
			}
			// E.g. held for 1.2 s, the toggle fires once on the first frame past 1 s and not again
			// until the chord is released.
			if (gravityTimer > GRAVITY_TIMER_TRIGGER)
			{
				gravityTimer = -1;

				if (ObjectGrabber.carriedObject != null)
				{
					var selectable = ObjectGrabber.carriedObject.GetComponent<Selectable>();
					selectable.zeroGravity = !selectable.zeroGravity;
					// A velocity change of 1 up or down makes the new state visible at once.
					selectable.GetComponent<Rigidbody>().AddForce(selectable.zeroGravity ? Vector3.up : Vector3.down, ForceMode.VelocityChange);
				}

				foreach (HandGrabber grabber in HandGrabber.HandGrabbers)
				{
					if (grabber != null && grabber.GrabbedObject != null)
					{
						var selectable = grabber.GrabbedObject.GetComponent<Selectable>();
						var rb = selectable.GetComponent<Rigidbody>();
						selectable.zeroGravity = !selectable.zeroGravity;
						// Objects held in hand also get their rigidbody gravity set to match.
						rb.useGravity = !selectable.zeroGravity;
						// Two pulses on the grabbing hand confirm the toggle.
						VibrationManager.Vibrate(grabber.HandType, 0.6f, 90);
						VibrationManager.Vibrate(grabber.HandType, 0.6f, 90);
					}
				}
			}
		}
		else if (gravityTimer != 0)
		{
			gravityTimer = 0;
		}
	}

	public static void ReloadLevel(bool networkMode = true)
	{
		// We want to close anything that doesn't get destroyed when the scene changes
		Retroarch.CloseAll();

		// Saves the player position before the scene is torn down.
		LevelSerializer.SavePlayerPosition();
		if (networkMode)
		{
			// The server scene change makes connected clients follow; local mode reloads only this
			// instance.
			NetworkManager.singleton.ServerChangeScene(SceneManager.GetActiveScene().path);
		}
		else
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().path);
		}
	}

	public static void SecretFound(Vector3? position = null)
	{
		// Plays at the given point or, when none is passed, at the player's camera.
		AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("secret_found"), position != null ? position.Value : PlayerVRSetup.PlayerCamera.transform.position);
	}

	void OnApplicationQuit()
	{
		Analytics.Send();
	}
}
