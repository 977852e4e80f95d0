/*
 * Component whose Start and Update hooks contain no code.
 */
using UnityEngine;

public class DebugScripting : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
		
	}
}
