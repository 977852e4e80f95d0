/*
 * Drives a clock whose minute and hour hands show the time kept by TimeManager, while the second
 * hand follows the real clock. While the clock is selected, left or right input from gamepad,
 * keyboard or hand pointer winds time backward or forward and shows two animated arrows.
 * EngageSystem through Action1 switches TimeManager.RealTime. The face and hands glow more as the
 * sky darkens.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using EmuVR.InputManager;

public class Clock : MonoBehaviour, ISelectableMessage
{
	public GameObject face;

	public GameObject pointerSeconds;

	public GameObject pointerMinutes;

	public GameObject pointerHours;

	public GameObject left;

	public GameObject right;

	private float hour;

	private float minute;

	private float second;

	// Held in the last frame: the turned time is kept once the arrows are let go.
	private bool turning;

	public SkyManager skyManager;

	public FanController fanController;

	private float emissionIntensity = -1f;

	private Material faceMaterial;

	private Material pointersMaterial;

	private void Start()
	{
		// The arrows share the face's material instance and all hands share one pointer instance,
		// so UpdateGlow sets emission once per material.
		faceMaterial = face.GetComponent<MeshRenderer>().material;
		left.GetComponent<MeshRenderer>().sharedMaterial = faceMaterial;
		right.GetComponent<MeshRenderer>().sharedMaterial = faceMaterial;
		pointersMaterial = pointerSeconds.GetComponent<MeshRenderer>().material;
		pointerMinutes.GetComponent<MeshRenderer>().material = pointersMaterial;
		pointerHours.GetComponent<MeshRenderer>().material = pointersMaterial;
	}

	private void Update()
	{
		float direction = 0f;
		if (SelectableManager.SelectedObject == gameObject && (XInput.Get(XInput.Button.DpadLeft) || Input.GetKey(KeyCode.LeftArrow) || (InputManager.GetButton(Button.HandPointerLeft) && InputManager.GetButton(Button.LLeft)) || (InputManager.GetButton(Button.HandPointerRight) && InputManager.GetButton(Button.RLeft))))
		{
			direction = -1f;
		}
		else if (SelectableManager.SelectedObject == gameObject && (XInput.Get(XInput.Button.DpadRight) || Input.GetKey(KeyCode.RightArrow) || (InputManager.GetButton(Button.HandPointerLeft) && InputManager.GetButton(Button.LRight)) || (InputManager.GetButton(Button.HandPointerRight) && InputManager.GetButton(Button.RRight))))
		{
			direction = 1f;
		}
		if (direction != 0f)
		{
			TimeManager.FlowTime(direction);
		}
		else if (turning)
		{
			TimeManager.Store();
		}
		turning = direction != 0f;
		second = DateTime.Now.Second;
		// Minutes carry the seconds as a fraction: 10 min 30 s gives 10.5 and a 63° minute hand.
		minute = TimeManager.TimeSpan.Minutes + TimeManager.TimeSpan.Seconds / 60f;
		hour = TimeManager.TimeSpan.Hours;
		float secondAngle = 6f * second;
		float minuteAngle = 6f * minute;
		// Each hour is 30° and the hour hand creeps on with the minutes: 3:30 gives 90 + 180/12 =
		// 105°.
		float hourAngle = 30f * hour + minuteAngle / 12f;
		pointerSeconds.transform.localEulerAngles = new Vector3(0f, 0f, secondAngle);
		pointerMinutes.transform.localEulerAngles = new Vector3(0f, 0f, minuteAngle);
		pointerHours.transform.localEulerAngles = new Vector3(0f, 0f, hourAngle);
		if (SelectableManager.SelectedObject == gameObject)
		{
			if (!left.activeSelf)
			{
				left.SetActive(true);
				right.SetActive(true);
				// The highlight is rebuilt once when the arrows appear.
				SelectableManager.UpdateHighlightCommandBuffer();
			}
			if (direction == 0f)
			{
				// Idle arrows swing apart between 0 and 0.025; while winding, the arrow on the
				// pressed side is pushed out by 0.04.
				float x = (Mathf.Sin(Time.realtimeSinceStartup * 8f) * 0.5f + 0.5f) * 0.025f;
				left.transform.localPosition = new Vector3(x, 0f, 0f);
				right.transform.localPosition = new Vector3(-x, 0f, 0f);
			}
			else if (direction == -1f)
			{
				left.transform.localPosition = new Vector3(0.04f, 0f, 0f);
				right.transform.localPosition = Vector3.zero;
			}
			else if (direction == 1f)
			{
				left.transform.localPosition = Vector3.zero;
				right.transform.localPosition = new Vector3(-0.04f, 0f, 0f);
			}
		}
		else if (left.activeSelf)
		{
			left.SetActive(false);
			right.SetActive(false);
		}
		UpdateGlow();
	}

	private void UpdateGlow()
	{
		// Glow is the inverse of sky luminosity and is cut to 30% with the fan's light on:
		// luminosity 0.2 gives 0.8, or 0.24 with the light on. The -1 start value makes the first
		// call always write.
		float glow = 1f - skyManager.luminosity.Evaluate(skyManager.time);
		if (fanController.LightEnabled)
		{
			glow *= 0.3f;
		}
		if (glow != emissionIntensity)
		{
			emissionIntensity = glow;
			faceMaterial.SetColor("_EmissionColor", Color.white * emissionIntensity);
			pointersMaterial.SetColor("_EmissionColor", Color.white * emissionIntensity);
			Shader.SetGlobalFloat("_GlobalEmission", emissionIntensity);
		}
	}

	public void Action1()
	{
		if (InputManager.GetButtonDown(Button.EngageSystem))
		{
			TimeManager.RealTime = !TimeManager.RealTime;
		}
	}
}
