/*
 * On the server, destroys every networked child of this object when its start spawn is turned off
 * or a saved level will load instead.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class StartSpawnController : NetworkBehaviour
{
	public enum Mode
	{
		TV,
		Objects
	}
	public StartSpawnController.Mode mode;
	/// <summary>
	/// Static buffer reused by every instance; GetComponentsInChildren refills it, and passing true
	/// includes inactive children.
	/// </summary>
	private static List<NetworkIdentity> children = new List<NetworkIdentity>();
	public override void OnStartServer()
	{
		// TV mode needs StartSpawn of at least 1, and Objects mode needs the StartSpawnObjects
		// flag.
		if (LevelSerializer.WillLoadLevel() || ((this.mode == StartSpawnController.Mode.TV && Settings.StartSpawn < 1) || (this.mode == StartSpawnController.Mode.Objects && !Settings.StartSpawnObjects)))
		{
			GetComponentsInChildren<NetworkIdentity>(true, StartSpawnController.children);
			foreach (NetworkIdentity current in StartSpawnController.children)
			{
				// The list also holds this object's own identity, which must survive.
				if (current.gameObject != gameObject)
				{
					UnityEngine.Object.Destroy(current.gameObject);
				}
			}
		}
	}
}
