/*
 * Turns controller, gamepad, keyboard or mouse input into light-gun shots and button presses for
 * emulated games shown on in-world screens. Each frame Update reads the trigger and buttons for
 * the active VR SDK or flat input and finds the frames where the trigger goes down or up. On a
 * press it raycasts onto the "Bezel" layer, maps the hit texture coordinate to screen UV, and
 * sends text commands (GUN, GUN UP, BINPUT DOWN/UP) to the attached target's retroarch. Grip and
 * pointing gestures become virtual buttons, configured by RefreshVirtualButtons from Settings and
 * read through GetVirtualButton. A spin mode hangs the gun mesh on a physics hinge driven in
 * FixedUpdate, and RefreshRotationOffset puts it back. The static LastActiveGun and
 * ForceShowHandsTime are shared by every instance.
 */
using System.Collections;
using UnityEngine;

public partial class LightgunController : MonoBehaviour {
	/// <summary>
	/// Local positions of the trigger mesh at rest and at full pull; Update lerps between them by
	/// the trigger value, so 0.5 places it halfway.
	/// </summary>
	[SerializeField] private Vector3 triggerStart, triggerEnd;
	/// <summary>
	/// Set in Awake to the negated local position of spinPivot and used as the gun mesh's local
	/// position while it is parented under the hinge in Spin.
	/// </summary>
	private Vector3 spinPositionOffset;
	private bool IsLeftHand => handType == HandType.Left;

	[SerializeField] private HandController handController;
	[SerializeField] private Transform[] handMeshes;
	/// <summary>
	/// With Settings.GunOneHanded on, only the hand that last pulled its trigger (LastActiveGun)
	/// counts as active, so only that hand shows its gun.
	/// </summary>
	private bool IsHandActive => ActiveInputManager.IsHandActive && (!Settings.GunOneHanded || LastActiveGun == handType);

	[SerializeField] private Transform aim;
	[SerializeField] private Transform gunMesh;
	public Transform GunMesh => gunMesh;
	[SerializeField] private Transform triggerMesh;
	[SerializeField] private Transform crosshair;

	[SerializeField] private Transform spinPivot;
	/// <summary>
	/// After Start these two objects are re-parented under the hand's parent, so OnEnable and
	/// OnDisable toggle them by hand; Awake destroys both when there is no hand controller.
	/// </summary>
	[SerializeField] private HingeJoint spinHinge;
	[SerializeField] private Rigidbody spinFixedJoint;
	/// <summary>
	/// Copied from handController in Awake; left at the enum default for a gun without a hand.
	/// </summary>
	private HandType handType;

	/// <summary>
	/// Screen that every retroarch command goes to; set on a valid hit or when a lightgun system is
	/// taken over, cleared when no system is controlled.
	/// </summary>
	private LightgunTarget attachedTarget;
	/// <summary>
	/// Last frame's pressed state, used to find press and release edges. It is forced true on
	/// taking over a system, so a trigger already held fires no shot and an unheld one sends a
	/// single GUN UP.
	/// </summary>
	private bool lastTriggerPressed = false;
	/// <summary>
	/// Compared each frame with GameSystem.ControlledSystem to spot a change of controlled system.
	/// </summary>
	private GameSystem lastControlledSystem = null;
	/// <summary>
	/// 0 is idle; a shot that hits a FanController with its light on sets 1; Update then sends
	/// DpadUp down and sets -1, and on a later frame sends it up and returns to 0.
	/// </summary>
	private int cheatTrigger;

	/// <summary>
	/// Coordinate outside the 0 to 1 screen range, sent for shots that hit no valid screen and for
	/// reload presses.
	/// </summary>
	private static Vector2 RELOAD_UV = new Vector2(-2f, -2f);
	private static Vector2 SCALE_CENTER = new Vector2(0.5f, 0.5f);
	/// <summary>
	/// A shot landing within 0.0023 of the previous one on the same target is moved 0.0025 to the
	/// right. For example, two shots both at (0.40, 0.40) are sent as 0.40 and then 0.4025.
	/// </summary>
	private static float DOUBLE_SHOT_OFFSET = 0.0025f;

	private void Awake() {
		// Get hand type and set aim
		if (handController) {
			// Only guns held by a hand get the spin hinge and the recoil pivot; the else branch
			// destroys both spin objects.
			handType = handController.HandType;

			// Initialize spin variables
			spinParent = gunMesh.parent;
			// The gun's base local rotation is saved so that Spin and RefreshRotationOffset can
			// restore it after the mesh is re-parented.
			spinPositionOffset = -spinPivot.localPosition;
			spinRotationOffset = gunMesh.localRotation;
			spinHingeRigidbody = spinHinge.GetComponent<Rigidbody>();
			// Lifts Unity's default cap on angular velocity so the spin torque added in
			// FixedUpdate is not clipped.
			spinHingeRigidbody.maxAngularVelocity = float.PositiveInfinity;
			spinConnectedBody = spinFixedJoint.GetComponent<Rigidbody>();

			// Initialize recoil pivot
			recoilPivot = spinParent.parent;
		} else {
			// No hand controller, disable spin and move entire gun based on rig
			aim = transform;
			// Without a hand there is no spin, so both physics objects are removed. recoilPivot
			// stays null, which is why ShowGun tests it before use.
			Destroy(spinHinge.gameObject);
			Destroy(spinFixedJoint.gameObject);

			if (PlayerVRSetup.VREnabled && gunMesh) {
				// In VR the rig-mounted gun mesh is moved to a fixed local offset below and ahead
				// of the rig.
				gunMesh.localPosition = new Vector3(0f, -0.125f, 0.06f);
			}
		}

		// Set aim to self
		if (aim == null) {
			// Falls back to this transform so raycasts always have an origin.
			aim = transform;
		}

		// Unparent crosshair
		if (crosshair) {
			// Detaches the crosshair so LateUpdate can place it in world space on the screen
			// surface without it following the gun's transform.
			crosshair.parent = null;
		}
	}

	/// <summary>
	/// Runs as a coroutine in VR. After 0.2 s it moves the hinge and fixed joint under the hand's
	/// parent, keeping their world pose, so their physics is not carried along by the hand's own
	/// transform. It then makes the hinge collider solid and builds the virtual buttons.
	/// </summary>
	private IEnumerator Start() {
		if (PlayerVRSetup.VREnabled && handController) {
			// Wait a bit
			yield return new WaitForSeconds(0.2f);

			Transform handParent = handController.transform.parent;
			spinHinge.transform.SetParent(handParent, true);
			spinFixedJoint.transform.SetParent(handParent, true);
			spinHinge.GetComponent<Collider>().isTrigger = false;

			// The Update loop and GetVirtualButton read virtualButtons entries, which only
			// RefreshVirtualButtons creates. It runs here and again when a lightgun system is
			// taken over.
			RefreshVirtualButtons();
		}
	}

	private void OnEnable() {
		// The spin objects no longer sit under this object after Start, so they are enabled and
		// disabled along with it here.
		if (PlayerVRSetup.VREnabled && handController) {
			spinHinge.gameObject.SetActive(true);
			spinFixedJoint.gameObject.SetActive(true);
		}
	}

	private void OnDisable() {
		if (PlayerVRSetup.VREnabled && handController) {
			spinHinge.gameObject.SetActive(false);
			spinFixedJoint.gameObject.SetActive(false);
			// Clears any recoil tilt left over when the gun is disabled.
			recoilPivot.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Each frame: track control changes, show or hide the gun, read the trigger, send shot
	/// commands on press and release edges, forward extra buttons, and run the two-frame cheat
	/// sequence.
	/// </summary>
	private void Update() {
		if (lastControlledSystem != GameSystem.ControlledSystem) {
			// A new screen is attached only when control comes from no system or in one-handed
			// mode; otherwise the attached target changes only through a shot.
			if (lastControlledSystem == null || Settings.GunOneHanded) {
				if (GameSystem.ControlledHasLightgunInput) {
					// Attaches to the screen of the newly controlled system and rebuilds the
					// gesture bindings, which also clears all held virtual-button state.
					attachedTarget = GameSystem.ControlledSystem.ScreenController.lightgunTarget;
					lastTriggerPressed = true;

					RefreshVirtualButtons();
				}
			}
			// Losing control detaches the target and hides the gun.
			if (GameSystem.ControlledSystem == null) {
				attachedTarget = null;
				ShowGun(false);
			}
			lastControlledSystem = GameSystem.ControlledSystem;
		}

		// Show hand
		if (GameSystem.ControlledHasLightgunInput) {
			// A hand gun shows when its hand is active; the rig gun shows only when hand input is
			// off, so only one kind is visible at a time.
			ShowGun(handController != null ? IsHandActive : !ActiveInputManager.IsHandActive);

			// Get trigger
			float triggerValue = 0f;
			if (ActiveInputManager.IsHandActive) {
				// Hand input
				if (handController) {
					bool gripPressed = false;
					// The SDKs are tried in order; if none match, triggerValue stays 0 and the
					// grip reads as released.
					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus) {
						triggerValue = OVRInput.Get(IsLeftHand ? OVRInput.RawAxis1D.LIndexTrigger : OVRInput.RawAxis1D.RIndexTrigger, OVRInput.Controller.Touch);
						gripPressed = OVRInput.Get(IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
					} else if (SteamVRInput.TouchMode) {
						triggerValue = SteamVRInput.GetAxis(SteamVRInput.TouchAxis.Trigger, handType);
						gripPressed = SteamVRInput.Get(IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
					} else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR) {
						triggerValue = SteamVRInput.GetTriggerValue(handType);
						gripPressed = SteamVRInput.Get(IsLeftHand ? SteamVRInput.Button.LHandTrigger : SteamVRInput.Button.RHandTrigger);
					}
					// Cosine between the aim direction and world up: 1 is straight up, -1 straight
					// down. The point-up gesture needs 0.65 (within about 49° of vertical);
					// point-down needs -0.4 (about 24° below horizontal).
					float dot = Vector3.Dot(aim.TransformDirection(Vector3.forward), Vector3.up);

					// Update virtual buttons
					for (int i = 0; i < virtualButtons.Length; i++) {
						// Unbound slots are skipped, so their flags stay as RefreshVirtualButtons
						// left them.
						if (virtualButtons[i].button != Button.Null) {
							// While this hand is not active, all flags are cleared; a button still
							// held raises an isUp edge, so its release is sent.
							if (!IsHandActive) {
								virtualButtons[i].isDown = false;
								virtualButtons[i].isUp = virtualButtons[i].isPressed;
								virtualButtons[i].isPressed = false;
							} else {
								bool newVirtualPressed;
								// The slot index is the ActionTrigger value, as
								// RefreshVirtualButtons assigns it, so each slot reads its own
								// gesture.
								switch (i) {
									case (int)ActionTrigger.Grip:
										newVirtualPressed = gripPressed;
										break;
									case (int)ActionTrigger.PointUp:
										newVirtualPressed = dot >= 0.65f;
										break;
									case (int)ActionTrigger.PointDown:
										newVirtualPressed = dot <= -0.4f;
										break;
									default:
										newVirtualPressed = false;
										break;
								}
								// With invert set, holding the gesture reads as released and
								// leaving it reads as pressed.
								newVirtualPressed ^= virtualButtons[i].invert;
								// isDown and isUp last exactly one frame; they are cleared before
								// each comparison and set only when isPressed flips.
								virtualButtons[i].isDown = false;
								virtualButtons[i].isUp = false;
								if (virtualButtons[i].isPressed != newVirtualPressed) {
									virtualButtons[i].isPressed = newVirtualPressed;
									if (newVirtualPressed) {
										// Pressed
										virtualButtons[i].isDown = true;
									} else {
										// Released
										virtualButtons[i].isUp = true;
									}
								}
							}
						}
					}

					// Recoil rotation decrement
					if (recoilRotation > 0f) {
						// Recoil returns at 100 degrees per second; a GunRecoil of 20 takes 0.2 s.
						// After that the gun is spun (Spin) while a grip bound to Spin is held on
						// the active hand.
						recoilRotation -= Time.deltaTime * 100f;
						if (recoilRotation <= 0f) {
							// -1 marks no recoil in progress, so the > 0 test skips this block
							// until a hit sets it again.
							recoilRotation = -1f;
							recoilPivot.localRotation = Quaternion.identity;
						} else {
							// The yaw is mirrored for the left hand.
							recoilPivot.localRotation = Quaternion.Euler(0f, recoilRotation * (handType == HandType.Right ? 1 : -1), 0f);
						}
					}

					// Update spin
					Spin(IsHandActive && GetVirtualButton(Button.Spin, 2));
				}
			} else {
				// No hand input
				if (handController == null) {
					// Gun input
					if (XInput.Get(XInput.Button.A) || XInput.Get(XInput.Button.RIndexTrigger) || Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0)) {
						// Flat input has no analog value: pad A, the right index trigger, Space or
						// the left mouse button all count as a full pull.
						triggerValue = 1f;
					}
				}
			}

			// Set trigger mesh
			triggerMesh.localPosition = Vector3.Lerp(triggerStart, triggerEnd, triggerValue);

			// Pressed flags
			bool pressed = triggerValue > 0.3f;
			// A pull counts as pressed above 0.3. newPressed and newReleased are true only on the
			// frame the state differs from lastTriggerPressed.
			bool newPressed = false;
			bool newReleased = false;
			if (lastTriggerPressed != pressed) {
				lastTriggerPressed = pressed;
				if (pressed) {
					newPressed = true;
				} else {
					newReleased = true;
				}
			}
			// Any pull makes this hand LastActiveGun, which in one-handed mode decides
			// IsHandActive for both hands.
			if (pressed) {
				// Update last active gun
				LastActiveGun = handType;
			}

			// Check for target during trigger hold
			if (newPressed) {
				// Set default UV
				Vector2 uv = RELOAD_UV;

				// Cast for target
				if (Settings.GunVibration && handController != null && ActiveInputManager.IsHandActive) {
					// Vibrates on every trigger press, whether or not anything is hit.
					VibrationManager.Vibrate(handType, 0.5f, 40);
				}
				// Casts up to 30 units along the aim against the Bezel layer, ignoring trigger
				// colliders. Without a valid hit, uv stays RELOAD_UV.
				if (Physics.Raycast(aim.position, aim.TransformDirection(Vector3.forward), out RaycastHit hit, 30f, LayerMask.GetMask("Bezel"), QueryTriggerInteraction.Ignore)) {
					// Look for Zapper in Sight cheat
					if (hit.transform.parent) {
						// Only sets the flag; the DpadUp sequence runs further down, once the
						// target's core matches.
						if (hit.transform.parent.GetComponent(out FanController fanController) && fanController.LightEnabled) {
							cheatTrigger = 1;
						}
					}

					// Look for LightgunTarget
					LightgunTarget newTarget = hit.transform.parent.GetComponent<LightgunTarget>();
					// The hit counts only if its screen runs a lightgun game. Otherwise the
					// off-screen coordinate goes to the previously attached target. A valid hit
					// also sets recoilRotation from Settings.GunRecoil.
					if (newTarget != null && newTarget.retroarch != null && newTarget.retroarch.isRunning && newTarget.retroarch.HasLightgunGame) {
						// Hitting a different screen retargets the gun and makes that screen's
						// game system the controlled one.
						if (attachedTarget != newTarget) {
							attachedTarget = newTarget;
							GameSystem.ControlledSystem = attachedTarget.screenController.connectedGameSystem;
						}

						// Determine UV
						uv = new Vector2(hit.textureCoord.x, 1f - hit.textureCoord.y);

						// Offset double shot
						if ((attachedTarget.lastShot - uv).magnitude < DOUBLE_SHOT_OFFSET - 0.0002f) {
							uv.x += DOUBLE_SHOT_OFFSET;
						}
						// The stored shot is the coordinate before scaling, so the double-shot
						// check compares raw texture positions.
						attachedTarget.lastShot = uv;

						// Compute UV via scaling
						uv -= SCALE_CENTER;
						// Scales around the centre. With UVScale 1.1, x = 0.9 becomes (0.9 - 0.5)
						// * 1.1 + 0.5 = 0.94.
						uv *= newTarget.screenController.UVScale;
						uv += SCALE_CENTER;

						// Offset PSX cores
						if (attachedTarget.retroarch.game.core.StartsWith("mednafen_psx_")) {
							// For these cores x is shrunk by 0.95 toward 0.36: x = 0.76 becomes
							// (0.40 * 0.95) + 0.36 = 0.74. y is untouched because its factor is 1.
							Vector2 offset = new Vector2(0.36f, 0.50f);
							uv -= offset;
							uv *= new Vector2(0.95f, 1f);
							uv += offset;
						}

						// Rotate hand
						recoilRotation = Settings.GunRecoil;
					}
				}

				// Send target to retroarch
				if (attachedTarget != null && attachedTarget.retroarch.isRunning) {
					// One GUN command per press edge; GUN UP follows on the release edge.
					attachedTarget.retroarch.SendCommand("GUN " + uv.x + " " + uv.y);
				}
			} else if (newReleased) {
				if (attachedTarget != null && attachedTarget.retroarch.isRunning) {
					attachedTarget.retroarch.SendCommand("GUN UP");
				}
			}

			// Handle other inputs
			if (attachedTarget != null && attachedTarget.retroarch.isRunning) {
				// The rig gun sends the reload coordinate on a secondary press (left index
				// trigger, Left Shift or right mouse) and GUN UP on its release.
				if (handController == null) {
					// Gun input
					if (XInput.GetDown(XInput.Button.LIndexTrigger) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetMouseButtonDown(1)) {
						attachedTarget.retroarch.SendCommand("GUN " + RELOAD_UV.x + " " + RELOAD_UV.y);
					} else if (XInput.GetUp(XInput.Button.LIndexTrigger) || Input.GetKeyUp(KeyCode.LeftShift) || Input.GetMouseButtonUp(1)) {
						attachedTarget.retroarch.SendCommand("GUN UP");
					}
				} else {
					// Hand input
					Button newButtonDown = Button.Null;
					// At most one new button down and one up are sent per frame; later assignments
					// below replace earlier ones.
					Button newButtonUp = Button.Null;
					bool gripPressed = false;
					bool newGripPressed = false;
					bool newGripReleased = false;
					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus) {
						gripPressed = OVRInput.Get(IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
						newGripPressed = OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
						newGripReleased = OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
					} else if (SteamVRInput.TouchMode) {
						gripPressed = SteamVRInput.Get(IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
						newGripPressed = SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
						newGripReleased = SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
					} else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR) {
						gripPressed = SteamVRInput.Get(IsLeftHand ? SteamVRInput.Button.LHandTrigger : SteamVRInput.Button.RHandTrigger);
						newGripPressed = SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.LHandTrigger : SteamVRInput.Button.RHandTrigger);
						newGripReleased = SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.LHandTrigger : SteamVRInput.Button.RHandTrigger);
					}

					// The else-if chains report only the first matching button when several change
					// in the same frame.
					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus) {
						if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.X : OVRInput.RawButton.A, OVRInput.Controller.Touch)) {
							newButtonDown = Button.AuxA;
						} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.Y : OVRInput.RawButton.B, OVRInput.Controller.Touch)) {
							newButtonDown = Button.AuxB;
						} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch)) {
							newButtonDown = Button.AuxC;
						} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch)) {
							newButtonDown = Button.Select;
						} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch)) {
							newButtonDown = Button.Start;
						}
						if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.X : OVRInput.RawButton.A, OVRInput.Controller.Touch)) {
							newButtonUp = Button.AuxA;
						} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.Y : OVRInput.RawButton.B, OVRInput.Controller.Touch)) {
							newButtonUp = Button.AuxB;
						} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch)) {
							newButtonUp = Button.AuxC;
						} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch)) {
							newButtonUp = Button.Select;
						} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch)) {
							newButtonUp = Button.Start;
						}

						// While grip is held, stick directions map to the Dpad and replace the
						// Select, Start or AuxC value set above for the same stick event.
						if (gripPressed) {
							if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch)) {
								newButtonDown = Button.DpadLeft;
							} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch)) {
								newButtonDown = Button.DpadRight;
							} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch)) {
								newButtonDown = Button.DpadUp;
							} else if (OVRInput.GetDown(IsLeftHand ? OVRInput.RawButton.LThumbstickDown : OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch)) {
								newButtonDown = Button.DpadDown;
							}
							if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch)) {
								newButtonUp = Button.DpadLeft;
							} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch)) {
								newButtonUp = Button.DpadRight;
							} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch)) {
								newButtonUp = Button.DpadUp;
							} else if (OVRInput.GetUp(IsLeftHand ? OVRInput.RawButton.LThumbstickDown : OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch)) {
								newButtonUp = Button.DpadDown;
							}
						}
					} else if (SteamVRInput.TouchMode) {
						if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.X : SteamVRInput.TouchButton.A)) {
							newButtonDown = Button.AuxA;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.Y : SteamVRInput.TouchButton.B)) {
							newButtonDown = Button.AuxB;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LThumbstick : SteamVRInput.TouchButton.RThumbstick)) {
							newButtonDown = Button.AuxC;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LMenu : SteamVRInput.TouchButton.RMenu)) {
							newButtonDown = Button.Select;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LSystem : SteamVRInput.TouchButton.RSystem)) {
							newButtonDown = Button.Start;
						}
						if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.X : SteamVRInput.TouchButton.A)) {
							newButtonUp = Button.AuxA;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.Y : SteamVRInput.TouchButton.B)) {
							newButtonUp = Button.AuxB;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LThumbstick : SteamVRInput.TouchButton.RThumbstick)) {
							newButtonUp = Button.AuxC;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LMenu : SteamVRInput.TouchButton.RMenu)) {
							newButtonUp = Button.Select;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LSystem : SteamVRInput.TouchButton.RSystem)) {
							newButtonUp = Button.Start;
						}

						// With grip held, Menu, System, stick click and stick down become Dpad
						// left, right, up and down.
						if (gripPressed) {
							if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LMenu : SteamVRInput.TouchButton.RMenu)) {
								newButtonDown = Button.DpadLeft;
							} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LSystem : SteamVRInput.TouchButton.RSystem)) {
								newButtonDown = Button.DpadRight;
							} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LThumbstick : SteamVRInput.TouchButton.RThumbstick)) {
								newButtonDown = Button.DpadUp;
							} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.TouchButton.LThumbstickDown : SteamVRInput.TouchButton.RThumbstickDown)) {
								newButtonDown = Button.DpadDown;
							}
							if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LMenu : SteamVRInput.TouchButton.RMenu)) {
								newButtonUp = Button.DpadLeft;
							} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LSystem : SteamVRInput.TouchButton.RSystem)) {
								newButtonUp = Button.DpadRight;
							} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LThumbstick : SteamVRInput.TouchButton.RThumbstick)) {
								newButtonUp = Button.DpadUp;
							} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.TouchButton.LThumbstickDown : SteamVRInput.TouchButton.RThumbstickDown)) {
								newButtonUp = Button.DpadDown;
							}
						}
					} else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR) {
						if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.X : SteamVRInput.Button.A)) {
							newButtonDown = Button.AuxA;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.Y : SteamVRInput.Button.B)) {
							newButtonDown = Button.AuxB;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.LThumbstick : SteamVRInput.Button.RThumbstick)) {
							newButtonDown = Button.AuxC;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.LMenu : SteamVRInput.Button.RMenu)) {
							newButtonDown = Button.Select;
						} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.LSystem : SteamVRInput.Button.RSystem)) {
							newButtonDown = Button.Start;
						}
						if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.X : SteamVRInput.Button.A)) {
							newButtonUp = Button.AuxA;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.Y : SteamVRInput.Button.B)) {
							newButtonUp = Button.AuxB;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.LThumbstick : SteamVRInput.Button.RThumbstick)) {
							newButtonUp = Button.AuxC;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.LMenu : SteamVRInput.Button.RMenu)) {
							newButtonUp = Button.Select;
						} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.LSystem : SteamVRInput.Button.RSystem)) {
							newButtonUp = Button.Start;
						}

						// In OpenVR mode, grip turns Menu and System into Dpad left and right, and
						// the upper and lower face buttons into Dpad up and down.
						if (gripPressed) {
							if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.LMenu : SteamVRInput.Button.RMenu)) {
								newButtonDown = Button.DpadLeft;
							} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.LSystem : SteamVRInput.Button.RSystem)) {
								newButtonDown = Button.DpadRight;
							} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.Y : SteamVRInput.Button.B)) {
								newButtonDown = Button.DpadUp;
							} else if (SteamVRInput.GetDown(IsLeftHand ? SteamVRInput.Button.X : SteamVRInput.Button.A)) {
								newButtonDown = Button.DpadDown;
							}
							if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.LMenu : SteamVRInput.Button.RMenu)) {
								newButtonUp = Button.DpadLeft;
							} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.LSystem : SteamVRInput.Button.RSystem)) {
								newButtonUp = Button.DpadRight;
							} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.Y : SteamVRInput.Button.B)) {
								newButtonUp = Button.DpadUp;
							} else if (SteamVRInput.GetUp(IsLeftHand ? SteamVRInput.Button.X : SteamVRInput.Button.A)) {
								newButtonUp = Button.DpadDown;
							}
						}
					}

					// Virtual-button edges from gestures are checked last, so they replace any
					// physical button found this frame.
					if (GetVirtualButton(Button.AuxA, 0)) {
						newButtonDown = Button.AuxA;
					} else if (GetVirtualButton(Button.AuxB, 0)) {
						newButtonDown = Button.AuxB;
					} else if (GetVirtualButton(Button.AuxC, 0)) {
						newButtonDown = Button.AuxC;
					} else if (GetVirtualButton(Button.Select, 0)) {
						newButtonDown = Button.Select;
					} else if (GetVirtualButton(Button.Start, 0)) {
						newButtonDown = Button.Start;
					}
					if (GetVirtualButton(Button.AuxA, 1)) {
						newButtonUp = Button.AuxA;
					} else if (GetVirtualButton(Button.AuxB, 1)) {
						newButtonUp = Button.AuxB;
					} else if (GetVirtualButton(Button.AuxC, 1)) {
						newButtonUp = Button.AuxC;
					} else if (GetVirtualButton(Button.Select, 1)) {
						newButtonUp = Button.Select;
					} else if (GetVirtualButton(Button.Start, 1)) {
						newButtonUp = Button.Start;
					}

					// Update binds
					if (newGripPressed) {
						// Grip switches between two mappings for the same inputs. Pressing it
						// releases Select and Start, and releasing it releases all four Dpad
						// directions, so a button pressed under one mapping cannot stay held after
						// the switch.
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.Select);
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.Start);
					} else if (newGripReleased) {
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadLeft);
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadRight);
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadUp);
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadDown);
					}
					// Only real pad buttons are forwarded: Null (-1) fails the > 0 test, and Spin
					// and Reload are handled locally.
					if (newButtonDown > 0 && newButtonDown < Button.Spin) {
						attachedTarget.retroarch.SendCommand("BINPUT DOWN " + (int)newButtonDown);
					}
					if (newButtonUp > 0 && newButtonUp < Button.Spin) {
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)newButtonUp);
					}

					// Update light pen
					if (GetVirtualButton(Button.Reload, 0)) {
						// A gesture bound to Reload sends the off-screen coordinate on press and
						// GUN UP on release.
						attachedTarget.retroarch.SendCommand("GUN " + RELOAD_UV.x + " " + RELOAD_UV.y);
					} else if (GetVirtualButton(Button.Reload, 1)) {
						attachedTarget.retroarch.SendCommand("GUN UP");
					}
				}

				// Check for cheat trigger
				if (cheatTrigger != 0 && attachedTarget.retroarch.game?.core == "fceumm_libretro") {
					// Runs only for the fceumm_libretro core: DpadUp goes down on one frame and up
					// on a later one. For other cores the flag stays set.
					if (cheatTrigger == 1) {
						attachedTarget.retroarch.SendCommand("BINPUT DOWN " + (int)Button.DpadUp);
						cheatTrigger = -1;

						// Records in Analytics that the sequence was triggered.
						Analytics.zapperCheater = true;
					} else if (cheatTrigger == -1) {
						attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadUp);
						cheatTrigger = 0;
					}
				}
			}
		} else {
			// Hide gun
			if (handController != null) {
				// With no lightgun game, hand guns stay hidden. For 3 s after ForceShowHandsTime
				// is set, while the main menu is visible, the gun is shown and
				// Settings.GunAlignment is re-applied every frame.
				if (ForceShowHandsTime > 0f && Time.realtimeSinceStartup - ForceShowHandsTime <= 3f && MainMenu.Instance.GetVisible()) {
					ShowGun(ActiveInputManager.IsHandActive);
					RefreshRotationOffset();
				} else {
					// -1 ends the show window until something sets the time again.
					ForceShowHandsTime = -1f;
				}
				if (ForceShowHandsTime < 0f && gunMesh.gameObject.activeSelf) {
					ShowGun(false);
				}
			}
		}
	}

	/// <summary>
	/// Moves the fixed-joint body to the pivot through MovePosition and MoveRotation. While
	/// spinning, it adds spin for 0.75 s after the spin starts, and during the first 0.25 s it
	/// tracks the hand's roll speed to choose that spin.
	/// </summary>
	private void FixedUpdate() {
		if (handController && gunMesh.gameObject.activeSelf) {
			// Move toward pivot
			spinFixedJoint.MovePosition(spinPivot.transform.position);
			spinFixedJoint.MoveRotation(spinPivot.transform.rotation);

			// Partial spin if needed
			if (!spinHinge.useLimits) {
				if (Time.unscaledTime < lastSpinTime + 0.75f) {
					// Check if still in info collect phase
					if (Time.unscaledTime < lastSpinTime + 0.25f) {
						// The hand body's angular velocity about its local x axis, clamped to
						// ±100.
						float angularVelocityX = Mathf.Clamp(spinFixedJoint.transform.InverseTransformVector(spinFixedJoint.angularVelocity).x, -100f, 100f);
						// A faster sample in the same direction raises the speed. The opposite
						// direction wins only when the current speed is below 15 and the sample is
						// at least 15: a current 5 with a sample of -20 flips to -20, while a
						// sample of -10 is ignored.
						if (Mathf.Sign(angularVelocityX) == Mathf.Sign(spinDirection)) {
							// Same direction, boost velocity
							if (Mathf.Abs(angularVelocityX) > Mathf.Abs(spinDirection)) {
								spinDirection = angularVelocityX;
							}
						} else if (Mathf.Abs(spinDirection) < 15f && Mathf.Abs(angularVelocityX) >= 15f) {
							// Different direction, flip only if above threshold
							spinDirection = angularVelocityX;
						}
					}

					// Rotate hinge
					spinHingeRigidbody.AddRelativeTorque(spinDirection, 0f, 0f, ForceMode.VelocityChange);
				}
			}
		}
	}

	/// <summary>
	/// Shows a crosshair only for the rig gun, with lightgun input and hand input off, and only
	/// while the aim hits a screen running a lightgun game.
	/// </summary>
	private void LateUpdate() {
		// Show or hide crosshair
		if (handController == null && crosshair != null && GameSystem.ControlledHasLightgunInput && !ActiveInputManager.IsHandActive) {
			bool showCrosshair = false;
			if (Physics.Raycast(aim.position, aim.TransformDirection(Vector3.forward), out RaycastHit hit, 30f, LayerMask.GetMask("Bezel"), QueryTriggerInteraction.Ignore)) {
				LightgunTarget newTarget = hit.transform.parent.GetComponent<LightgunTarget>();
				if (newTarget?.retroarch != null && newTarget.retroarch.isRunning && newTarget.retroarch.HasLightgunGame) {
					showCrosshair = true;
				}
			}
			if (showCrosshair) {
				if (!crosshair.gameObject.activeSelf) {
					crosshair.gameObject.SetActive(true);
				}
				// Lifts the crosshair 0.0005 off the surface along the normal and turns it to face
				// into the screen.
				crosshair.transform.position = hit.point + hit.normal * 0.0005f;
				crosshair.transform.LookAt(hit.point - hit.normal);
				// Scale grows with distance (0.055 per unit: 0.11 at 2 units), so its apparent
				// size stays about the same.
				crosshair.localScale = hit.distance * 0.055f * Vector3.one;
			} else if (crosshair.gameObject.activeSelf) {
				crosshair.gameObject.SetActive(false);
			}
		} else if (crosshair != null && crosshair.gameObject.activeSelf) {
			crosshair.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// spinHinge.useLimits doubles as the not-spinning flag. Starting a spin frees the hinge and
	/// moves the gun onto it; stopping restores the aligned pose and the limits.
	/// </summary>
	private void Spin(bool spin) {
		if (spin && spinHinge.useLimits) {
			// Move hinge to start position
			spinHinge.connectedBody = null;
			spinHinge.gameObject.SetActive(false);
			spinHinge.transform.position = spinFixedJoint.position;
			spinHinge.transform.rotation = spinFixedJoint.rotation;
			spinHinge.connectedBody = spinConnectedBody;

			// Rotate around pivot
			spinHinge.transform.RotateAround(spinPivot.position, -spinPivot.right, Settings.GunAlignment);

			// Remove limits, move gun into hinge
			spinHinge.gameObject.SetActive(true);
			spinHinge.useLimits = false;
			gunMesh.SetParent(spinHinge.transform);
			gunMesh.transform.localPosition = spinPositionOffset;
			gunMesh.transform.localRotation = spinRotationOffset;
			gunMesh.transform.localScale = Vector3.one;

			// Enable spin
			spinDirection = Mathf.Clamp(spinHingeRigidbody.transform.InverseTransformVector(spinHingeRigidbody.angularVelocity).x * 1f, -100f, 100f);
			spinHingeRigidbody.AddRelativeTorque(spinDirection, 0f, 0f, ForceMode.VelocityChange);
			lastSpinTime = Time.unscaledTime;
		}
		if (!spin && !spinHinge.useLimits) {
			// The gun goes back under spinParent before the hinge snaps to its connected body and
			// limits return.
			RefreshRotationOffset();
			spinHinge.transform.position = spinHinge.connectedBody.transform.position;
			spinHinge.transform.rotation = spinHinge.connectedBody.transform.rotation;
			spinHinge.useLimits = true;
		}
	}

	/// <summary>
	/// Returns the gun mesh to spinParent with zero offset and the base rotation saved in Awake,
	/// then turns it about the pivot by Settings.GunAlignment degrees around -right. Called by
	/// ShowGun, by Spin when it stops, and during the menu preview.
	/// </summary>
	private void RefreshRotationOffset() {
		if (gunMesh.parent != spinParent) {
			gunMesh.SetParent(spinParent);
		}
		gunMesh.transform.localPosition = Vector3.zero;
		gunMesh.transform.localRotation = spinRotationOffset;
		gunMesh.transform.localScale = Vector3.one;
		gunMesh.RotateAround(spinPivot.position, -spinPivot.right, Settings.GunAlignment);
	}

	private void ShowGun(bool show) {
		// Does nothing if the gun is already in the requested state. Otherwise hand meshes take
		// the opposite state, so either the gun or the bare hand is visible.
		if (gunMesh.gameObject.activeSelf != show) {
			// Update hands
			foreach (Transform handMesh in handMeshes) {
				handMesh.gameObject.SetActive(!show);
			}

			// Init settings
			if (handController) {
				RefreshRotationOffset();
			}

			// Show gun
			gunMesh.gameObject.SetActive(show);

			// Reset recoil
			if (recoilPivot) {
				recoilPivot.localRotation = Quaternion.identity;
			}
		}
	}

	// Spin settings
	private Transform spinParent;
	private Rigidbody spinHingeRigidbody;
	private Rigidbody spinConnectedBody;
	private Quaternion spinRotationOffset;
	/// <summary>
	/// Unscaled time the current spin began; FixedUpdate's 0.25 s and 0.75 s windows count from it.
	/// </summary>
	private float lastSpinTime;
	/// <summary>
	/// Angular velocity change per physics step about the hinge's x axis, kept within ±100.
	/// </summary>
	private float spinDirection;

	// Recoil settings
	private Transform recoilPivot;
	/// <summary>
	/// Remaining recoil yaw in degrees; -1 means idle.
	/// </summary>
	private float recoilRotation = -1f;

	// Virtual buttons
	public static float ForceShowHandsTime = -1f;
	/// <summary>
	/// Shared by all instances; defaults to the right hand until a trigger is pulled.
	/// </summary>
	public static HandType LastActiveGun = HandType.Right;
	/// <summary>
	/// Each value is the index of its slot in virtualButtons.
	/// </summary>
	private enum ActionTrigger {
		Grip = 0,
		PointUp = 1,
		PointDown = 2
	}
	/// <summary>
	/// The integer values are what BINPUT commands send. Null (-1) means unbound; Spin and Reload
	/// sit above the forwarded range and are acted on here.
	/// </summary>
	private enum Button {
		Null = -1,
		AuxA = 2,
		AuxB = 1,
		AuxC = 3,
		Select = 7,
		Start = 6,
		DpadUp = 14,
		DpadDown = 13,
		DpadLeft = 12,
		DpadRight = 11,
		Spin = 91,
		Reload = 92,
	}

	/// <summary>
	/// isDown and isUp are one-frame edges; isPressed is the held state, after invert is applied.
	/// </summary>
	class VirtualButton {
		public ActionTrigger trigger;
		public Button button;
		public bool invert;
		public bool isDown;
		public bool isUp;
		public bool isPressed;
	}

	/// <summary>
	/// One slot per ActionTrigger; entries stay null until RefreshVirtualButtons runs.
	/// </summary>
	private VirtualButton[] virtualButtons = new VirtualButton[3];

	/// <summary>
	/// Clears all three slots, including held state, so a gesture held at refresh time registers as
	/// a fresh press on the next frame. It then binds them from Settings. Grip: 0 Spin, 1 to 3
	/// AuxA/AuxB/AuxC, 4 Reload, and GunGripTrigger 1 inverts it. Pointing: 1 to 3 bind directly, 4
	/// to 6 bind the same buttons inverted, 7 Reload; any other value stays Null.
	/// </summary>
	private void RefreshVirtualButtons() {
		for (int i = 0; i < 3; i++) {
			if (virtualButtons[i] == null) {
				virtualButtons[i] = new VirtualButton();
			}
			virtualButtons[i].trigger = (ActionTrigger)i;
			virtualButtons[i].button = Button.Null;
			virtualButtons[i].invert = false;
			virtualButtons[i].isDown = false;
			virtualButtons[i].isUp = false;
			virtualButtons[i].isPressed = false;
		}

		int action = (int)ActionTrigger.Grip;
		virtualButtons[action].invert = Settings.GunGripTrigger == 1;
		switch (Settings.GunGripAction) {
			case 0:
				virtualButtons[action].button = Button.Spin;
				break;
			case 1:
				virtualButtons[action].button = Button.AuxA;
				break;
			case 2:
				virtualButtons[action].button = Button.AuxB;
				break;
			case 3:
				virtualButtons[action].button = Button.AuxC;
				break;
			case 4:
				virtualButtons[action].button = Button.Reload;
				break;
		}

		action = (int)ActionTrigger.PointUp;
		switch (Settings.GunPointUp) {
			case 1:
				virtualButtons[action].button = Button.AuxA;
				break;
			case 2:
				virtualButtons[action].button = Button.AuxB;
				break;
			case 3:
				virtualButtons[action].button = Button.AuxC;
				break;
			case 4:
				virtualButtons[action].button = Button.AuxA;
				virtualButtons[action].invert = true;
				break;
			case 5:
				virtualButtons[action].button = Button.AuxB;
				virtualButtons[action].invert = true;
				break;
			case 6:
				virtualButtons[action].button = Button.AuxC;
				virtualButtons[action].invert = true;
				break;
			case 7:
				virtualButtons[action].button = Button.Reload;
				break;
		}

		action = (int)ActionTrigger.PointDown;
		switch (Settings.GunPointDown) {
			case 1:
				virtualButtons[action].button = Button.AuxA;
				break;
			case 2:
				virtualButtons[action].button = Button.AuxB;
				break;
			case 3:
				virtualButtons[action].button = Button.AuxC;
				break;
			case 4:
				virtualButtons[action].button = Button.AuxA;
				virtualButtons[action].invert = true;
				break;
			case 5:
				virtualButtons[action].button = Button.AuxB;
				virtualButtons[action].invert = true;
				break;
			case 6:
				virtualButtons[action].button = Button.AuxC;
				virtualButtons[action].invert = true;
				break;
			case 7:
				virtualButtons[action].button = Button.Reload;
				break;
		}
	}

	/// <summary>
	/// Returns the flag for the first slot bound to the button: mode 0 is the down edge, 1 the up
	/// edge, 2 held. An unbound button or another mode gives false; if two gestures share a button,
	/// only the lower slot is read.
	/// </summary>
	private bool GetVirtualButton(Button button, int mode) {
		// Find virtual button
		bool result = false;
		VirtualButton virtualButton = null;
		for (int i = 0; i < 3; i++) {
			if (virtualButtons[i].button == button) {
				virtualButton = virtualButtons[i];
				break;
			}
		}
		if (virtualButton != null) {
			if (mode == 0) {
				// Button down
				result = virtualButton.isDown;
			} else if (mode == 1) {
				// Button up
				result = virtualButton.isUp;
			} else if (mode == 2) {
				// Button pressed
				result = virtualButton.isPressed;
			}
		}

		return result;
	}
}
