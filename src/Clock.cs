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
		// .material gives an instance. The arrows share the face instance and all hands share one
		// pointer instance, so the glow reaches all of them.
		faceMaterial = face.GetComponent<MeshRenderer>().material;
		left.GetComponent<MeshRenderer>().sharedMaterial = faceMaterial;
		right.GetComponent<MeshRenderer>().sharedMaterial = faceMaterial;
		pointersMaterial = pointerSeconds.GetComponent<MeshRenderer>().material;
		pointerMinutes.GetComponent<MeshRenderer>().material = pointersMaterial;
		pointerHours.GetComponent<MeshRenderer>().material = pointersMaterial;
	}

	private void Update()
	{
		float num = 0f;
		// Left wins when both directions are held.
		if (SelectableManager.SelectedObject == base.gameObject && (XInput.Get(XInput.Button.DpadLeft) || Input.GetKey(KeyCode.LeftArrow) || (InputManager.GetButton(Button.HandPointerLeft) && InputManager.GetButton(Button.LLeft)) || (InputManager.GetButton(Button.HandPointerRight) && InputManager.GetButton(Button.RLeft))))
		{
			num = -1f;
		}
		else if (SelectableManager.SelectedObject == base.gameObject && (XInput.Get(XInput.Button.DpadRight) || Input.GetKey(KeyCode.RightArrow) || (InputManager.GetButton(Button.HandPointerLeft) && InputManager.GetButton(Button.LRight)) || (InputManager.GetButton(Button.HandPointerRight) && InputManager.GetButton(Button.RRight))))
		{
			num = 1f;
		}
		if (num != 0f)
		{
			TimeManager.FlowTime(num);
		}
		else if (turning)
		{
			TimeManager.Store();
		}
		turning = num != 0f;
		// The seconds hand follows the real clock. Minutes and hours follow TimeManager's shifted
		// time.
		second = DateTime.Now.Second;
		minute = TimeManager.TimeSpan.Minutes + TimeManager.TimeSpan.Seconds / 60f;
		hour = TimeManager.TimeSpan.Hours;
		// 6° per unit, so 60 units make a full turn. For example, 3:30 puts the hour hand at 90 +
		// 180/12 = 105°.
		float z = 6f * second;
		float z2 = 6f * minute;
		float z3 = 30f * hour + z2 / 12f;
		pointerSeconds.transform.localEulerAngles = new Vector3(0f, 0f, z);
		pointerMinutes.transform.localEulerAngles = new Vector3(0f, 0f, z2);
		pointerHours.transform.localEulerAngles = new Vector3(0f, 0f, z3);
		if (SelectableManager.SelectedObject == base.gameObject)
		{
			if (!left.activeSelf)
			{
				left.SetActive(value: true);
				right.SetActive(value: true);
				SelectableManager.UpdateHighlightCommandBuffer();
			}
			if (num == 0f)
			{
				// The arrows bob between 0 and 0.025 at 8 rad/s, a period of about 0.79 s.
				float x = (Mathf.Sin(Time.realtimeSinceStartup * 8f) * 0.5f + 0.5f) * 0.025f;
				left.transform.localPosition = new Vector3(x, 0f, 0f);
				right.transform.localPosition = new Vector3(0f - x, 0f, 0f);
			}
			else if (num == -1f)
			{
				left.transform.localPosition = new Vector3(0.04f, 0f, 0f);
				right.transform.localPosition = Vector3.zero;
			}
			else if (num == 1f)
			{
				left.transform.localPosition = Vector3.zero;
				right.transform.localPosition = new Vector3(-0.04f, 0f, 0f);
			}
		}
		else if (left.activeSelf)
		{
			left.SetActive(value: false);
			right.SetActive(value: false);
		}
		UpdateGlow();
	}

	private void UpdateGlow()
	{
		// The glow rises as the sky darkens and drops to 30% while the fan light is on. Values are
		// written only when they change. The global float passes the same level to other shaders.
		float num = 1f - skyManager.luminosity.Evaluate(skyManager.time);
		if (fanController.LightEnabled)
		{
			num *= 0.3f;
		}
		if (num != emissionIntensity)
		{
			emissionIntensity = num;
			faceMaterial.SetColor("_EmissionColor", Color.white * emissionIntensity);
			pointersMaterial.SetColor("_EmissionColor", Color.white * emissionIntensity);
			Shader.SetGlobalFloat("_GlobalEmission", emissionIntensity);
		}
	}

	/// <summary>
	/// Each EngageSystem press toggles between real time and shifted time.
	/// </summary>
	public void Action1()
	{
		if (InputManager.GetButtonDown(Button.EngageSystem))
		{
			TimeManager.RealTime = !TimeManager.RealTime;
		}
	}
}
