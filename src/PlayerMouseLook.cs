using UnityEngine;

/// <summary>
/// MouseLook rotates the transform based on the mouse delta.
/// Minimum and Maximum values can be used to constrain the possible rotation
/// </summary>
[AddComponentMenu("EmuVR/Mouse Look")]
public class PlayerMouseLook : MonoBehaviour {
	public enum RotationAxes { MouseXAndY, MouseX, MouseY };
	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float sensitivityX = 3F;
	public float sensitivityY = 3F;
	
	public float minimumX = -360F;
	public float maximumX = 360F;

	public float minimumY = -89F;
	public float maximumY = 89F;

	private float rotationY = 0F;

	void Start ()
	{
		// Make the rigidbody not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;

		// Set rotationY to the object's current pitch, signed (in case we start with the object rotated)
		rotationY = -Mathf.DeltaAngle(0f, transform.localEulerAngles.x);
	}

	// State of cursor lock
	private bool isCursorLocked = false;

	void Update ()
	{

		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			isCursorLocked = !isCursorLocked;
			SetLockedCursor(isCursorLocked);
		}

		// Unless toggled with the back-quote key, looking works only while the right mouse button
		// is held, with the cursor locked for that time.
		if (!isCursorLocked)
		{
			if (Input.GetMouseButtonDown(1))
				SetLockedCursor(true);
			else if (Input.GetMouseButtonUp(1))
				SetLockedCursor(false);
		
			if (!Input.GetMouseButton(1))
				return;
		}

		// Holding Left Control pauses looking.
		if (Input.GetKey(KeyCode.LeftControl))
			return;

		// Rotation calculations
		if (axes == RotationAxes.MouseXAndY)
		{
			float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
			
			rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);

			// Pitch is negated because a positive Euler x tilts the view down, so moving the mouse
			// up looks up.
			transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
		}
		else if (axes == RotationAxes.MouseX)
		{
			transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
		}
		else
		{
			rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
			
			transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
		}

		if (GameSystem.ControlledSystem)
		{
			Vector3 heading = GameSystem.ControlledSystem.GetScreenMeshObject().transform.position - transform.position;
			// Looking more than 130° away from the controlled system's screen releases control.
			if (Vector3.Angle(transform.forward, heading) > 130)
			{
				GameSystem.ControlledSystem = null;
			}
		}
	}

	private void SetLockedCursor(bool locked)
	{
					Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
			Cursor.visible = !locked;
	}
}
