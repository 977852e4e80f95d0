/*
 * Reads input in Update and applies it in FixedUpdate to move, turn, raise, rescale and teleport
 * the player rig. Update latches snap-turn presses into the snapTurn fields and stores the mouse
 * delta. FixedUpdate clears those values after use, so a press that lands between physics steps is
 * still applied once. FixedUpdate builds a rotation, height delta, velocity and teleport offset,
 * and SetPositions applies them to the rig. A ghost rigidbody chases the head along the floor, and
 * the body follows the ghost. Cursor lock state is static and is changed only through
 * SetLockedCursor.
 */
using EmuVR.InputManager;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Handles camera input and orientation, and movement input and motion.
/// </summary>
public partial class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Zero means no teleport is pending. When it is nonzero, FixedUpdate shifts the player
	/// horizontally so the head lands over this point, then resets it to zero.
	/// </summary>
	public static Vector3 TeleportTarget;
	[SerializeField]
	private Rigidbody ghost;
	[SerializeField]
	private Transform body;

	// Camera settings
	[SerializeField]
	private float sensitivity = 3f;
	[SerializeField]
	private float minimumY = -89f;
	[SerializeField]
	private float maximumY = 89f;

	// Movement settings
	[SerializeField]
	private float maxSpeed = 1f;
	[SerializeField]
	private float acceleration = 6f;
	[SerializeField]
	private LayerMask heightColliderMask;

	// private
	private Vector2 analogSensitivityMultiplier = new Vector2(0.8f, 0.6f);
	/// <summary>
	/// Overwritten each Update and cleared at the end of FixedUpdate.
	/// </summary>
	private Vector2 mouseRotation = Vector2.zero; // Raw mouse input adjusted for desktop controls
	/// <summary>
	/// Accumulated pitch in degrees, held within minimumY..maximumY.
	/// </summary>
	private float currentRotationY;
	private Vector3 direction = Vector3.zero; // Vector3 representing the director we want to move in, in local space
	private Vector3 velocity = Vector3.zero; // Current movement speed
	private Vector2 rotation = Vector2.zero; // Camera rotation
	private new Rigidbody rigidbody; // The Rigidbody attached to the same GameObject
	private Transform head;
	private Transform rotationTransform; // The transform we'll be rotating with the camera

	// Statics
	private static bool isCursorLocked = false; // Whether the cursor is locked or not
	private static bool isCursorTempLocked = false; // When holding down a mouse button, for example, the cursor will lock temporarily; this takes priority over isCursorLocked
	/// <summary>
	/// Set when an auto-locking call locks a cursor that was not already locked, so the matching
	/// auto-unlock releases only that lock.
	/// </summary>
	private static bool autoLocked = false;
	private static bool lockButton = false;
	/// <summary>
	/// Sentinel value. Because the field is static, only the first Start captures the height
	/// container's starting local y.
	/// </summary>
	private static float initialHeight = -999f;
	public static Rigidbody Rigidbody;
	/// <summary>
	/// Created only when VR is enabled.
	/// </summary>
	public static Transform preTransform;

	Vector3 newScale = Vector3.zero;
	Vector3 teleportOffset = Vector3.zero;
	/// <summary>
	/// A nonzero value requests a uniform scale. FixedUpdate consumes it and resets it to zero.
	/// </summary>
	public static float ScaleTarget;

	#region Height
	/// <summary>
	/// Limits on the height container's local y. Start replaces these with the VR values when VR is
	/// enabled.
	/// </summary>
	private float heightMin = 0.75f;
	private float heightMax = 2f;
	private float heightMinVR = -0.5f;
	private float heightMaxVR = 0.8f;
	/// <summary>
	/// Height change for the current physics step. It is reset to zero every FixedUpdate.
	/// </summary>
	private float heightDirection;
	/// <summary>
	/// Height input is ignored until 0.5 s after this time.
	/// </summary>
	private float heightResetTime;
	/// <summary>
	/// Target local position. SetPositions copies only its y into the height container.
	/// </summary>
	Vector3 heightContainerPosition = Vector3.zero;
	/// <summary>
	/// These three fields each hold -1, 0 or 1, latched in Update and cleared in FixedUpdate.
	/// </summary>
	int snapTurnHand;
	int snapTurnButton;
	int snapTurnKey;
	#endregion

	/// <summary>
	/// Sets everything up.
	/// </summary>
	void Start()
	{
		// Get the rigidbody
		rigidbody = GetComponent<Rigidbody>();
		// Exposes the rigidbody of the most recently started instance.
		Rigidbody = rigidbody;

		// Get the head
		head = PlayerVRSetup.PlayerCamera.transform;

		// Get the right transform for rotation - If the VR system is enabled, it's the player rig; if not, it's the player camera
		if (PlayerVRSetup.VREnabled)
		{
			rotationTransform = PlayerVRSetup.PlayerRig;
			// A hidden, unsaved copy of the rig's local pose under the same parent.
			preTransform = new GameObject().transform;
			preTransform.gameObject.hideFlags = HideFlags.HideAndDontSave;
			preTransform.parent = rotationTransform.parent;
			preTransform.localPosition = rotationTransform.localPosition;
			preTransform.localRotation = rotationTransform.localRotation;
			preTransform.localScale = rotationTransform.localScale;
		}
		else
		{
			rotationTransform = PlayerVRSetup.PlayerCamera.transform;
		}

		// Set cursor lock
		SetLockedCursor(Settings.StartMouseLocked || isCursorLocked);

		if (initialHeight == -999f)
			initialHeight = PlayerVRSetup.HeightContainer.localPosition.y;
		heightContainerPosition = PlayerVRSetup.HeightContainer.localPosition;

		if (PlayerVRSetup.VREnabled)
		{
			heightMin = heightMinVR;
			heightMax = heightMaxVR;
		}
	}

	private void Update()
	{
		// Toggling is ignored while the controlled system takes mouse input.
		if (InputManager.GetButtonDown(Button.ToggleLockCursor) && !GameSystem.ControlledHasMouseInput)
			SetLockedCursor(!isCursorLocked);
		if (!GameSystem.ControlledHasMouseInput)
		{
			// Holding LockCursor acts as a temporary lock. SetLockedCursor is called only when the
			// button state changes.
			bool newLockButton = InputManager.GetButton(Button.LockCursor);
			if (lockButton != newLockButton)
			{
				lockButton = newLockButton;
				SetLockedCursor(lockButton, true);
			}
		}

		// Because && binds tighter than ||, the TeleportMode check gates only the left-hand
		// clause. A stick press counts only when that hand is not pointing and neither of its
		// teleport buttons is held.
		if (Settings.TeleportMode && !HandPointer.LeftIsPointing && InputManager.GetButtonDown(Button.LLeft) && !InputManager.GetButton(Button.TeleportForwardLeft) && !InputManager.GetButton(Button.TeleportBackLeft)
			|| !HandPointer.RightIsPointing && InputManager.GetButtonDown(Button.RLeft) && !InputManager.GetButton(Button.TeleportForwardRight) && !InputManager.GetButton(Button.TeleportBackRight))
			snapTurnHand = -1;
		else if (Settings.TeleportMode && !HandPointer.LeftIsPointing && InputManager.GetButtonDown(Button.LRight) && !InputManager.GetButton(Button.TeleportForwardLeft) && !InputManager.GetButton(Button.TeleportBackLeft)
		|| !HandPointer.RightIsPointing && InputManager.GetButtonDown(Button.RRight) && !InputManager.GetButton(Button.TeleportForwardRight) && !InputManager.GetButton(Button.TeleportBackRight))
			snapTurnHand = 1;
		if (XInput.GetDown(XInput.Button.LShoulder))
			snapTurnButton = -1;
		else if (XInput.GetDown(XInput.Button.RShoulder))
			snapTurnButton = 1;
		if (Input.GetKeyDown(KeyCode.Q))
			snapTurnKey = -1;
		else if (Input.GetKeyDown(KeyCode.E))
			snapTurnKey = 1;

		// Get raw mouse input for camera rotation
		mouseRotation = InputManager.GetAnalog(Analog.RotateCameraMouse);
	}


	/// <summary>
	/// Called every Physics step.
	/// </summary>
	void FixedUpdate()
	{
		// On Oculus, SetPositions runs before this step's values are rebuilt, so it applies the
		// rotation, scale and teleport offset left from the previous step. Other runtimes call it
		// later in the same step.
		if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
			SetPositions();

		// Collect camera rotation input
		rotation = Vector2.zero;
		heightDirection = 0;
		if (!GameSystem.ControlledSystem)
		{
			// Each latched source adds SnapRotationValue degrees per press; with 45 and
			// snapTurnHand of -1, rotation.x becomes -45. The shoulder and key sources are skipped
			// while their modifiers are held, because the modifier turns them into height
			// controls.
			if (PlayerVRSetup.VREnabled && !Settings.SmoothRotation && !InputManager.GetButton(Button.RotateObjectModifierB))
			{
				rotation.x += snapTurnHand * Settings.SnapRotationValue;
				if (!InputManager.GetButton(Button.UberModifier))
					rotation.x += snapTurnButton * Settings.SnapRotationValue;
				if (!InputManager.GetButton(Button.HeightModifier))
					rotation.x += snapTurnKey * Settings.SnapRotationValue;
			}

			// Backdates the lockout so height input resumes 0.25 s after release instead of 0.5 s.
			if (InputManager.GetButtonUp(Button.RotateObjectModifierB))
				heightResetTime = Time.unscaledTime - 0.25f;

			if (Time.unscaledTime - heightResetTime > 0.5f)
			{
				if (PlayerVRSetup.VREnabled)
				{
					if (Settings.TeleportMode)
					{
						// In teleport mode, height moves in fixed steps of 0.1 per press.
						if ((InputManager.GetButtonDown(Button.RDown) || XInput.GetDown(XInput.Button.RThumbstickDown)) && InputManager.GetButton(Button.UberModifier)
						|| snapTurnButton < 0 && !InputManager.GetButton(Button.RotateObjectModifierB)
						|| snapTurnKey < 0 && InputManager.GetButton(Button.HeightModifier))
							heightDirection = -0.1f;
						else if ((InputManager.GetButtonDown(Button.RUp) || XInput.GetDown(XInput.Button.RThumbstickUp)) && InputManager.GetButton(Button.UberModifier)
						|| snapTurnButton > 0 && !InputManager.GetButton(Button.RotateObjectModifierB)
						|| snapTurnKey > 0 && InputManager.GetButton(Button.HeightModifier))
							heightDirection = 0.1f;
					}
					else
					{
						// Right thumbstick up/down adjusts height
						if (InputManager.GetButton(Button.UberModifier))
							heightDirection = InputManager.GetAnalog(Analog.RotateCameraVR).y * Time.deltaTime;
						// While held, these change height at one unit per second.
						if (!InputManager.GetButton(Button.RotateObjectModifierB) && InputManager.GetButton(Button.HeightModifier))
						{
							if (InputManager.GetButton(Button.SnapTurnLeft))
								heightDirection = -Time.deltaTime;
							else if (InputManager.GetButton(Button.SnapTurnRight))
								heightDirection = Time.deltaTime;
						}
					}
				}
				else if (!InputManager.GetButton(Button.RotateObjectModifierB))
				{
					if (InputManager.GetButton(Button.SnapTurnLeft))
						heightDirection = -Time.deltaTime;
					else if (InputManager.GetButton(Button.SnapTurnRight))
						heightDirection = Time.deltaTime;
				}
			}

			// Restores the starting height. Zeroing the direction skips UpdateHeight, and stamping
			// the time blocks height input for 0.5 s.
			if (InputManager.GetButton(Button.HeightReset))
			{
				Vector3 pos = PlayerVRSetup.HeightContainer.localPosition;
				pos.y = initialHeight;
				heightContainerPosition = pos;
				heightDirection = 0f;
				heightResetTime = Time.unscaledTime;
			}
		}

		// snapTurnKey is cleared later, at the end of the rotation block, because smooth rotation
		// also reads it.
		snapTurnHand = 0;
		snapTurnButton = 0;

		// Update the height
		if (heightDirection != 0f)
			UpdateHeight();

		// Only process camera rotation when not rotating a carried object
		if (!InputManager.GetButton(Button.RotateObjectModifierB) || !ObjectGrabber.carriedObject)
		{
			// The continuous rotation path runs on desktop, with smooth rotation turned on, or in
			// the editor.
			if (!PlayerVRSetup.VREnabled || Settings.SmoothRotation || Application.isEditor)
			{
				if (IsCursorLocked && !GameSystem.ControlledHasMouseInput && !PlayerVRSetup.VREnabled && !InputManager.GetButton(Button.RotateObjectModifierA))
					rotation += mouseRotation * sensitivity;
				if (!InputManager.GetButton(Button.UberModifier))
				{
					// Controller or keyboard input for camera rotation
					if (!PlayerVRSetup.VREnabled && (!GameSystem.ControlledSystem || GameSystem.ControlledHasLightgunInput))
					{
						rotation += Vector2.Scale(InputManager.GetAnalog(Analog.RotateCameraController) * sensitivity, analogSensitivityMultiplier);
					}
					if (PlayerVRSetup.VREnabled && Settings.SmoothRotation && !InputManager.GetButton(Button.RotateObjectModifierB) && !HandPointer.RightIsPointing)
					{
						if (!GameSystem.ControlledSystem)
						{
							// In smooth VR turning, only the stick's horizontal axis is used. It
							// is scaled by SmoothRotationSpeed/3 and by the 0.8 x multiplier.
							rotation += Vector2.Scale(new Vector2(InputManager.GetAnalog(Analog.RotateCameraVR).x, 0) * sensitivity * Settings.SmoothRotationSpeed / 3, analogSensitivityMultiplier);
						}
						if (IsCursorLocked && (!GameSystem.ControlledSystem || !GameSystem.ControlledHasMouseInput) && !InputManager.GetButton(Button.RotateObjectModifierA))
							rotation.x += mouseRotation.x * sensitivity;
						// Turns at 10 × sensitivity × SmoothRotationSpeed degrees per second; with
						// 3 and 1, that is 30°/s.
						if (!GameSystem.ControlledSystem && !InputManager.GetButton(Button.HeightModifier))
							rotation.x += Time.deltaTime * snapTurnKey * 10 * sensitivity * Settings.SmoothRotationSpeed;
					}
				}
			}
		}
		snapTurnKey = 0;

		// Check y rotation limits
		currentRotationY += rotation.y;
		// The whole pitch step is rejected instead of clamped. At 88 with a step of +2, the total
		// of 90 exceeds 89, so the pitch stays at 88 and rotation.y is set to 0.
		if (currentRotationY < minimumY || currentRotationY > maximumY)
		{
			currentRotationY -= rotation.y;
			rotation.y = 0f;
		}

		// Collect movement direction
		direction = Vector3.zero;
		if (!GameSystem.ControlledSystem)
		{
			// If both forward and backward are held, backward wins because it is assigned last.
			// Left takes priority over right.
			if(InputManager.GetButton(Button.WalkForward))
				direction.z = 1;
			if (InputManager.GetButton(Button.WalkBackward))
				direction.z = -1;
			if (InputManager.GetButton(Button.WalkLeft))
				direction.x = -1;
			else if (InputManager.GetButton(Button.WalkRight))
				direction.x = 1;

			// Controller or keyboard input for movement
			if (!Settings.TeleportMode && !InputManager.GetButton(Button.UberModifier) && !HandPointer.LeftIsPointing)
			{
				// Analog input adds to the digital input; each axis is clamped to -1..1 when
				// velocity is computed.
				Vector2 analog = InputManager.GetAnalog(Analog.Walk);
				direction.z += analog.y;
				direction.x += analog.x;
			}
			// Holding LeftAlt scales movement down to 1%.
			if (Input.GetKey(KeyCode.LeftAlt))
				direction *= 0.01f;
		}

		// If we need instant acceleration, do this. otherwise lerp to calculate acceleration
		if (Settings.InstantaneousAcceleration && PlayerVRSetup.VREnabled)
			velocity = direction;
		else
		{
			// Converts the world velocity into the head's yaw frame, then eases each axis toward
			// its target. The ease factor is acceleration × deltaTime, which is 6 × 0.02 = 0.12 at
			// 50 Hz. Because direction.y is always 0, vertical velocity also decays toward zero
			// here.
			velocity = Quaternion.Euler(0, -head.rotation.eulerAngles.y, 0) * rigidbody.velocity;
			for (int i = 0; i < 3; i++)
			{
				velocity[i] = Mathf.Lerp(velocity[i], Mathf.Clamp(direction[i], -1, 1) * maxSpeed, acceleration * Time.deltaTime);
				if (Mathf.Abs(velocity[i]) < 0.0001f)
					velocity[i] = 0f;
			}
		}

		// Cleared each step, so SetPositions applies a scale request only once.
		newScale = Vector3.zero;
		if (ScaleTarget != 0)
		{
			newScale = Vector3.one * ScaleTarget;
			ScaleTarget = 0;
			// Targets the current head position so the head stays in place horizontally after
			// rescaling.
			TeleportTarget = head.position;
			ScreenFader.ForceFade();
		}
		teleportOffset = Vector3.zero;
		if (TeleportTarget != Vector3.zero)
		{
			if (newScale != Vector3.zero)
			{
				// Applies the new scale briefly to find where the head would be, then restores the
				// old scale. SetPositions applies the real scale later.
				Vector3 lastScale = transform.localScale;
				transform.localScale = newScale;
				teleportOffset = TeleportTarget - head.position;
				transform.localScale = lastScale;
			}
			else
			{
				teleportOffset = TeleportTarget - head.position;
			}
			// Teleporting moves the player only horizontally.
			teleportOffset.y = 0f;
			TeleportTarget = Vector3.zero;
		}

		// Apply movement (accounting for facing direction)
		rigidbody.velocity = Quaternion.Euler(0, head.rotation.eulerAngles.y, 0) * velocity;
		
		if (PlayerVRSetup.VREnabled)
		{
			// Predicts the rig pose after this step's motion, teleport, rotation and height
			// change.
			preTransform.position = rotationTransform.position + rigidbody.velocity * Time.deltaTime + teleportOffset;
			preTransform.rotation = rotationTransform.rotation;
			preTransform.RotateAround(head.position, Vector3.up, rotation.x);
			preTransform.RotateAround(head.position, head.right, -rotation.y);
			// On Oculus, the height offset is measured from initialHeight; on other runtimes, from
			// the container's current height. Both are scaled by PlayerScale.
			if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
				preTransform.position += Vector3.up * (heightContainerPosition.y - initialHeight) * PlayerVRSetup.PlayerScale;
			else
				preTransform.position += Vector3.up * (heightContainerPosition.y - PlayerVRSetup.HeightContainer.localPosition.y) * PlayerVRSetup.PlayerScale;
		}

		if (PlayerVRSetup.VRMode != PlayerVRSetup.VRSDK.Oculus)
			SetPositions();

		// The ghost chases the head at floor height with velocity delta × 100. In VR it jumps
		// straight to the head when the squared distance exceeds 0.075, roughly 0.27 m.
		Vector3 goalPosition = new Vector3(head.position.x, 0.1f, head.position.z);
		Vector3 delta = goalPosition - ghost.position;
		ghost.rotation = Quaternion.identity;
		ghost.velocity = delta * 100;
		if (PlayerVRSetup.VREnabled && delta.sqrMagnitude > 0.075f)
		{
			ghost.velocity = Vector3.zero;
			ghost.position = goalPosition;
		}

		// The body copies the ghost's horizontal position and keeps no rotation.
		body.position = new Vector3(ghost.transform.position.x, 0.1f, ghost.transform.position.z);
		body.rotation = Quaternion.identity;

		// Lock cursor if trying to lock the cursor
		if (!Application.isEditor && PlayerVRSetup.VREnabled && IsCursorLocked && WindowManager.IsActive())
		{
			// Runs only in a built VR app whose window is active.
			WindowManager.RecenterCursor();
		}

		mouseRotation = Vector2.zero;
	}

	/// <summary>
	/// Applies the pending scale, the yaw and pitch rotated about the head so the head does not
	/// move, the teleport offset, and the target height. MainMenu.UpdateHeight runs only once the
	/// level has been loaded for more than 2 s.
	/// </summary>
	private void SetPositions()
	{
		if (newScale != Vector3.zero)
		{
			transform.localScale = newScale;
			if (Time.timeSinceLevelLoad > 2f)
				MainMenu.UpdateHeight();
		}
		rotationTransform.RotateAround(head.position, Vector3.up, rotation.x);
		rotationTransform.RotateAround(head.position, head.right, -rotation.y);
		if (teleportOffset != Vector3.zero)
		{
			rigidbody.position += teleportOffset;
		}

		Vector3 pos = PlayerVRSetup.HeightContainer.localPosition;
		pos.y = heightContainerPosition.y;
		PlayerVRSetup.HeightContainer.localPosition = pos;
	}

	/// <summary>
	/// Moves the target height by heightDirection. On desktop, a capsule of radius 0.1 is cast on
	/// heightColliderMask, and any hit blocks the move. An out-of-range result is clamped and
	/// assigned even if the move was blocked; for example, a desktop height of 1.95 + 0.1 = 2.05 is
	/// stored as 2.
	/// </summary>
	private void UpdateHeight()
	{
		Vector3 offset = Vector3.up * heightDirection;
		Vector3 p1 = PlayerVRSetup.HeightContainer.position + offset;
		Vector3 newPosition = PlayerVRSetup.HeightContainer.localPosition + offset;
		if (PlayerVRSetup.VREnabled || !Physics.CheckCapsule(PlayerVRSetup.HeightContainer.position, p1, 0.1f, heightColliderMask.value))
			heightContainerPosition = newPosition;
		if (newPosition.y < heightMin || newPosition.y > heightMax)
		{
			newPosition.y = Mathf.Clamp(newPosition.y, heightMin, heightMax);
			heightContainerPosition = newPosition;
		}
	}
	
	/// <summary>
	/// Check if the cursor is locked.
	/// </summary>
	/// <returns><c>true</c>, if cursor is locked, <c>false</c> otherwise.</returns>
	private static bool IsCursorLocked { get { return isCursorLocked || isCursorTempLocked; } }

	/// <summary>
	/// Sets the cursor to the locked mode, or reverts it to default.
	/// </summary>
	/// <param name="locked">If set to <c>true</c> lock the cursor.</param>
	public static void SetLockedCursor(bool locked, bool temp = false, bool autoLocking = false)
	{
		// An auto-lock takes ownership only if the cursor was unlocked. An auto-unlock leaves the
		// cursor locked unless the lock was made by the auto-lock. Any call that is not
		// auto-locking clears that ownership.
		if (autoLocking)
		{
			if (locked)
				autoLocked = !isCursorLocked;
			else
			{
				locked = !autoLocked;
				autoLocked = false;
			}
		}
		else
		{
			autoLocked = false;
		}
		// Temporary and persistent locks are stored separately. The cursor stays hidden while
		// either one is set.
		if (temp)
			isCursorTempLocked = locked;
		else
			isCursorLocked = locked;

		Cursor.visible = !IsCursorLocked;
		Cursor.lockState = !Cursor.visible ? CursorLockMode.Locked : CursorLockMode.None;
	}
}
