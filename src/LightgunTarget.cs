/*
 * Builds a child named screen_collider on the Bezel layer at start, with a kinematic, gravity-free
 * rigidbody and a non-convex mesh collider that shares this object's mesh, so physics queries hit
 * the screen's exact shape. The retroarch property reaches the emulator through the assigned
 * screen controller.
 */
using UnityEngine;

public class LightgunTarget : MonoBehaviour
{
    [System.NonSerialized]
    public ScreenController screenController;

    /// <summary>
    /// Returns null when either the screen controller or its retroarch is missing, so callers need
    /// only one null check.
    /// </summary>
    public Retroarch retroarch
    {
        get
        {
            if (screenController != null && screenController.retroarch != null)
                return screenController.retroarch;
            return null;
        }
    }

    [System.NonSerialized]
    public Vector2 lastShot = Vector2.zero;

    void Start()
    {
        // The identity local transform keeps the collider lined up with the rendered mesh; the
        // mesh lookup needs a MeshFilter on this object.
        Transform collider = new GameObject("screen_collider").transform;
        collider.parent = transform;
        collider.localPosition = Vector3.zero;
        collider.localRotation = Quaternion.identity;
        collider.localScale = Vector3.one;
        collider.gameObject.layer = LayerMask.NameToLayer("Bezel");

        Rigidbody rigidbody = collider.gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        rigidbody.mass = 0.0001f;
        rigidbody.useGravity = false;

        MeshCollider meshCollider = collider.gameObject.AddComponent<MeshCollider>();
        // Unity only allows a non-convex mesh collider on a kinematic body, which is why
        // isKinematic is set above.
        meshCollider.convex = false;
        meshCollider.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
    }
}
