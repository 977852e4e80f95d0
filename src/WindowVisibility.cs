/*
 * Keeps a static flag in line with whether this object's renderer is visible to any camera.
 */
using UnityEngine;

public class WindowVisibility : MonoBehaviour
{
	public static bool isVisible;

	private void OnBecameVisible()
	{
		WindowVisibility.isVisible = true;
	}

	private void OnBecameInvisible()
	{
		WindowVisibility.isVisible = false;
	}
}
