using UnityEngine;
using Obi;

public class RopeIniter : MonoBehaviour
{
	private void Awake()
	{
		Rigidbody component = GetComponent<Rigidbody>();
		// Objects with no Rigidbody are destroyed. Otherwise only the Rigidbody is removed.
		if ((bool)component)
		{
			Object.Destroy(component);
		}
		else
		{
			Object.Destroy(base.gameObject);
			return;
		}
		ObiRope component2 = GetComponent<ObiRope>();
		if ((bool)component2)
		{
			// Reuses the first solver in the scene, or spawns one from CableContainer.
			component2.Solver = Object.FindObjectOfType<ObiSolver>() ?? Object.Instantiate(Resources.Load<GameObject>("CableContainer")).GetComponent<ObiSolver>();
		}
	}
}
