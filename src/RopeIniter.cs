/*
 * Removes the Rigidbody and hooks any ObiRope to the scene's ObiSolver or to one from a new
 * CableContainer; objects without a Rigidbody are destroyed.
 */
using UnityEngine;
using Obi;

public class RopeIniter : MonoBehaviour
{
	private void Awake()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body)
		{
			Object.Destroy(body);
		}
		else
		{
			Object.Destroy(gameObject);
			return;
		}
		ObiRope rope = GetComponent<ObiRope>();
		if (rope)
		{
			rope.Solver = Object.FindObjectOfType<ObiSolver>() ?? Object.Instantiate(Resources.Load<GameObject>("CableContainer")).GetComponent<ObiSolver>();
		}
	}
}
