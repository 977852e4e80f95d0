/*
 * Keeps one reflection probe current, either by letting Unity refresh it every frame or by
 * rendering it on request. With real-time reflections off, the static methods set a shared flag or
 * a deadline. Update turns a passed deadline into the flag, and the player camera's post-render
 * callback consumes it. Screens and lights are hidden for the render and restored at the player
 * camera's next pre-cull.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class ReflectionProbeManager : MonoBehaviour
{
	// only for singleton
	private static ReflectionProbeManager instance = null;
	/// <summary>
	/// Static, so it is shared by every instance; requests set it and PlayerCameraPostRender clears
	/// it.
	/// </summary>
	private static bool shouldRenderProbe = false;
	private float triggerTime = -1;

	[SerializeField] private ReflectionProbe reflectionProbe = null;

	private void Awake()
	{
		// Set before the play-mode check, so the static methods also reach this object in the
		// editor; the last object to wake becomes the target.
		instance = this;
		if (!Application.isPlaying)
			return;

		if (Settings.RealTimeReflections > 0)
		{
			reflectionProbe.refreshMode = ReflectionProbeRefreshMode.EveryFrame;
			reflectionProbe.resolution = 128;
		}
		if (Settings.RealTimeReflections == 1)
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;
		if (Settings.RealTimeReflections == 2)
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
		if (Settings.RealTimeReflections == 3)
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;
	}

	private void Update()
	{
		// In real-time mode the probe refreshes itself, so requested renders and the key are
		// ignored.
		if (Settings.RealTimeReflections > 0) return;

		if (instance && triggerTime > 0 && Time.time >= triggerTime)
		{
			instance.triggerTime = -1;
			shouldRenderProbe = true;
		}

		if (Input.GetKeyDown(KeyCode.Alpha2))
			shouldRenderProbe = true;
	}

	public static void ForceReflectionUpdate()
	{
		instance.StopAllCoroutines();
		instance.StartCoroutine(ForceReflectionUpdateCoroutine());
	}

	/// <summary>
	/// Requests an immediate render four times, one second apart; delay 0 skips the deadline branch
	/// of RenderProbeDelayed.
	/// </summary>
	private static IEnumerator ForceReflectionUpdateCoroutine()
	{
		WaitForSeconds wait = new WaitForSeconds(1f);
		for (int i = 0; i < 4; i++)
		{
			yield return wait;
			RenderProbeDelayed(immediate: true, delay: 0f);
		}
	}

	public static void RenderProbeDelayed(bool immediate=false, float delay=0.1f)
	{
		if(instance)
		{
			if (immediate)
			{
				shouldRenderProbe = true;
			}

			if (delay > 0)
			{
				// A deadline is already pending, so render now too, and the deadline moves to the
				// later time. Example: pending at 10.1, a call at 10.05 with delay 0.1 renders now
				// and moves it to 10.15.
				if (instance.triggerTime > -1)
				{
					shouldRenderProbe = true;
				}
				instance.triggerTime = Mathf.Max(Time.time + delay, instance.triggerTime);
			}
		}
	}

	public static void RenderProbe()
	{
		if (Application.isPlaying)
		{
			ScreenController.SaveAndDisableScreens();
			LightEmitter.SaveAndDisableLights();
		}

		if (instance && instance.reflectionProbe)
		{
			instance.reflectionProbe.RenderProbe();
		}
	}

	public void PlayerCameraPostRender(Camera camera)
	{
		if (Application.isPlaying && shouldRenderProbe && camera == PlayerVRSetup.PlayerCameraRenderer)
		{
			shouldRenderProbe = false;
			RenderProbe();
		}
	}

	public void PlayerCameraPreCull(Camera camera)
	{
		if (Application.isPlaying && camera == PlayerVRSetup.PlayerCameraRenderer)
		{
			ScreenController.RestoreScreens();
			LightEmitter.RestoreLights();
		}
	}

	public void OnEnable()
	{
		if (Application.isPlaying)
		{
			Camera.onPreCull += PlayerCameraPreCull;

			Camera.onPostRender += PlayerCameraPostRender;
		}
	}

	public void OnDisable()
	{
		// Removing a handler that was never added does nothing, so this is harmless in edit mode.
		Camera.onPreCull -= PlayerCameraPreCull;

		Camera.onPostRender -= PlayerCameraPostRender;
	}
}
