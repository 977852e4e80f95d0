using UnityEngine;
using Obi;

public class ObiCompoundCollider : MonoBehaviour
{
	public ObiCollisionMaterial material;

	public int phase;

	public float thickness;

	public bool useDistanceFields;

	private void Awake()
	{
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			AddCollider(collider, this);
		}
		// The settings are read only here, so the component removes itself afterwards.
		Object.Destroy(this);
	}

	public static void AddCollider(Collider collider, ObiCompoundCollider obiCompoundCollider)
	{
		AddCollider(collider, obiCompoundCollider.material, obiCompoundCollider.phase, obiCompoundCollider.thickness, obiCompoundCollider.useDistanceFields);
	}

	public static void AddCollider(Collider collider, ObiCollisionMaterial material = null, int phase = 0, float thickness = 0f, bool useDistanceFields = false)
	{
		// Triggers and layers outside CableCollision never get a rope collider.
		if (collider.isTrigger || !LayerDatabase.Instance.CableCollision.Contains(collider.gameObject.layer))
		{
			return;
		}
		ObiCollider obiCollider = System.Array.Find(collider.GetComponents<ObiCollider>(), wrapper => wrapper.SourceCollider == collider);
		// A collider is added when none of the object's wrappers wraps this collider.
		if (obiCollider == null)
		{
			// On an inactive object the new component stays disabled until reactivation, after all
			// its fields are set; the object is then put back in the state it had.
			bool active = collider.gameObject.activeSelf;
			collider.gameObject.SetActive(false);
			obiCollider = collider.gameObject.AddComponent<ObiCollider>();
			obiCollider.SetSourceCollider(collider);
			obiCollider.CollisionMaterial = material;
			obiCollider.Phase = phase;
			obiCollider.Thickness = thickness;
			obiCollider.UseDistanceFields = useDistanceFields;
			collider.gameObject.SetActive(active);
		}
	}
}
