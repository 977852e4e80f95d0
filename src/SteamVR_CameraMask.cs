/*
 * Removes this component as soon as it wakes, logging that it is deprecated.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SteamVR_CameraMask : MonoBehaviour
{
	void Awake()
    {
		Debug.Log("SteamVR_CameraMask is deprecated in Unity 5.4 - REMOVING");
		DestroyImmediate( this );
	}
}
