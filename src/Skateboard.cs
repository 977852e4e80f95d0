/*
 * Each frame, every wheel that a short downward ray finds on the ground gets a sideways velocity
 * damping at its contact point and spins its mesh in proportion to forward speed. Wheels off the
 * ground, or on a sleeping body, coast and slow down. The component removes itself when no
 * rigidbody is assigned.
 */
using UnityEngine;

public class Skateboard : MonoBehaviour
{
    public Rigidbody rigidbody;
    public Transform[] wheels;

    /// <summary>
    /// Per-wheel spin in degrees per frame, one slot per wheel index.
    /// </summary>
    private float[] velocities = new float[4];

    void Awake()
    {
        if (rigidbody == null)
        {
            Destroy(this);
        }
    }

    void Update()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            // The ray length scales with the board's Z scale: 0.022 units at scale 1.
            if (!rigidbody.IsSleeping() && Physics.Raycast(wheels[i].position, -rigidbody.transform.up, rigidbody.transform.localScale.z * 0.022f, -1, QueryTriggerInteraction.Ignore))
            {
                Debug.DrawRay(wheels[i].position, -rigidbody.transform.up * rigidbody.transform.localScale.z * 0.022f, Color.red);

                var worldVelocity = rigidbody.GetPointVelocity(wheels[i].position);
                var localVelocity = transform.InverseTransformDirection(worldVelocity);
                // Cancels 10% of the sideways velocity at the wheel each physics step, shared out
                // over the frames in that step by their length.
                var localStoppingForce = new Vector3(-localVelocity.x * 0.1f * Time.deltaTime / Time.fixedDeltaTime, 0, 0);
                var stopForce = transform.TransformDirection(localStoppingForce);
                // A forward local speed of 0.5 turns the wheel 7.5 degrees this frame.
                velocities[i] = localVelocity.z * 15f;

                // Skips the push when the wheel point is nearly still.
                if (worldVelocity.sqrMagnitude > 0.001f)
                    rigidbody.AddForceAtPosition(stopForce, wheels[i].position, ForceMode.VelocityChange);
            }
            else
            {
                // Loses 1% per frame; rotation stops once the value drops below 0.1.
                velocities[i] *= 0.99f;
            }

            if (Mathf.Abs(velocities[i]) > 0.1f)
            {
                wheels[i].Rotate(0, 0, velocities[i]);
            }
        }
    }
}
