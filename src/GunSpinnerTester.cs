/*
 * Alternates a gun mesh between a free-spinning hinge and a fixed rest pose. Awake caches the
 * hinge body, records the mesh's parent and local rotation, and starts a coroutine. Every
 * real-time second while update is set, the coroutine flips the state. Spinning frees the hinge
 * limits, carries the mesh on the hinge, and amplifies the current spin. Resting restores the mesh
 * pose, snaps the hinge back and re-limits it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class GunSpinnerTester : MonoBehaviour
{
	public HingeJoint spinHinge;
	[FormerlySerializedAs("body")] public Transform gunMesh;

	Rigidbody spinHingeRigidbody;
	Transform spinParent;
	Quaternion spinInitialRotation;
	bool spinning = false;
	
	private void Awake()
	{
		spinHingeRigidbody = spinHinge.GetComponent<Rigidbody>();
		// Removes the angular speed cap so the amplified spin is not clamped.
		spinHingeRigidbody.maxAngularVelocity = float.PositiveInfinity;
		
		spinParent = gunMesh.parent;
		spinInitialRotation = gunMesh.localRotation;
		
		StartCoroutine(ToggleSpin());
	}

	public bool update = true;
	IEnumerator ToggleSpin()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(1);
			if (update)
			{
				spinning = !spinning;
				if (spinning)
				{
					spinHinge.useLimits = false;
					gunMesh.SetParent(spinHinge.transform, true);
					float hingeSpinAxisRelativeVelocity = spinHingeRigidbody.transform.InverseTransformVector(spinHingeRigidbody.angularVelocity).x;
					float torqueScaleFac = 20f;
					// VelocityChange adds 20 times the hinge's local x spin, ignoring mass: 0.5
					// rad/s gains 10 rad/s, and no spin gains nothing.
					spinHingeRigidbody.AddRelativeTorque(hingeSpinAxisRelativeVelocity * torqueScaleFac, 0f, 0f, ForceMode.VelocityChange);
				}
				else
				{
					gunMesh.SetParent(spinParent);
					gunMesh.transform.localPosition = Vector3.zero;
					gunMesh.transform.localRotation = spinInitialRotation;
					gunMesh.transform.localScale = Vector3.one;
					spinHinge.transform.position = spinHinge.connectedBody.transform.position;
					spinHinge.transform.rotation = spinHinge.connectedBody.transform.rotation;
					spinHinge.useLimits = true;
				}
			}
		}
	}

	void Update()
	{
		
	}
}
