/*
 * Static helpers for Unity types: angle math on quaternions, layer-mask bit tests, copying
 * post-processing layers, event-trigger and component lookups, delayed calls on a coroutine, and
 * list comparison. Each method stands alone.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static class ExtensionMethods
{
	/// <summary>
	/// Maps each Euler angle from 0..360 into (-180, 180], then optionally snaps it to a multiple
	/// of step. For example, 350 becomes -10, and with step 15 it rounds to -15. Mathf.RoundToInt
	/// sends halves to the even integer, so 7.5 with step 15 gives 0.
	/// </summary>
	public static Vector3 ToEulerAnglesLoop(this Quaternion quaternion, int step = 0)
	{
		Vector3 angles = quaternion.eulerAngles;
		for (int i = 0; i < 3; i++)
		{
			if (angles[i] > 180)
			{
				angles[i] -= 360;
			}
			if (step > 0)
			{
				int quantize = Mathf.RoundToInt(angles[i] / step);
				angles[i] = quantize * step;
			}
		}
		return angles;
	}

	public static Vector3 RotationDeltaTo(this Quaternion from, Quaternion to)
	{
		// Rotation that takes from to to when applied on the left.
		Quaternion deltaRotation = to * Quaternion.Inverse(from);
		deltaRotation.ToAngleAxis(out float angle, out Vector3 axis);
		// Angles past 180 become the shorter rotation the other way; e.g. 270 about up returns (0,
		// -90, 0).
		if (angle > 180)
		{
			angle -= 360;
		}
		// A non-finite axis is zeroed so the returned product stays finite.
		if (float.IsInfinity(axis.x) || float.IsInfinity(axis.y) || float.IsInfinity(axis.z))
		{
			axis = Vector3.zero;
		}
		return angle * axis;
	}

	public static bool Contains(this LayerMask layerMask, int layer)
	{
		// Bit test; layer 8 checks mask bit 256.
		return (layerMask & (1 << layer)) == (1 << layer);
	}

	public static PostProcessLayer CopyTo(this PostProcessLayer source, GameObject dest, bool destroySource = false)
	{
		PostProcessLayer newLayer = dest.AddComponent<PostProcessLayer>();
		// Initialised with the loaded resources before settings are copied; the new layer triggers
		// volumes from dest's own transform.
		newLayer.Init(Resources.Load<PostProcessResources>("PostProcess/PostProcessResources"));
		newLayer.volumeTrigger = dest.transform;
		newLayer.volumeLayer = source.volumeLayer;

		newLayer.antialiasingMode = source.antialiasingMode;
		newLayer.fastApproximateAntialiasing = source.fastApproximateAntialiasing;
		newLayer.subpixelMorphologicalAntialiasing = source.subpixelMorphologicalAntialiasing;
		newLayer.temporalAntialiasing = source.temporalAntialiasing;
		newLayer.fog = source.fog;
		newLayer.stopNaNPropagation = source.stopNaNPropagation;

		if (destroySource)
		{
			// Unity defers Destroy to the end of the frame, so source still exists when this
			// returns.
			UnityEngine.Object.Destroy(source);
		}
		return newLayer;
	}

	public static void AddListener(this GameObject gameObject, UnityEngine.EventSystems.EventTriggerType eventTriggerType, UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData> call)
	{
		UnityEngine.EventSystems.EventTrigger trigger = gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
		if (trigger == null)
		{
			trigger = gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
		}
		// Each call appends a new entry, so repeated calls with one event type register several
		// callbacks.
		UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
		entry.eventID = eventTriggerType;
		entry.callback.AddListener(call);
		trigger.triggers.Add(entry);
	}

	public static bool GetComponent<T>(this GameObject obj, out T component) where T : Component
	{
		component = obj.GetComponent<T>();
		return component != null;
	}

	public static bool GetComponent<T>(this Component obj, out T component) where T : Component
	{
		component = obj.GetComponent<T>();
		return component != null;
	}

	public static T FindComponentInParents<T>(this GameObject obj, bool includeSelf = true) where T : Component
	{
		T component = null;
		if (obj != null)
		{
			Transform t = includeSelf ? obj.transform : obj.transform.parent;
			if (t != null)
			{
				do
				{
					// Walks upward and stops at the first match; returns null for a null object or
					// when nothing matches.
					component = t.GetComponent(typeof(T)) as T;
					t = t.parent;
				} while (t != null && component == null);
			}
		}
		return component;
	}

	public static void Invoke(this MonoBehaviour owner, System.Action action, float time)
	{
		// The delayed call runs on owner's coroutine, so it never runs if owner is destroyed or
		// its GameObject deactivated first.
		owner.StartCoroutine(ExecuteAfterTime(action, time));
	}

	static System.Collections.IEnumerator ExecuteAfterTime(System.Action action, float delay)
	{
		yield return new WaitForSeconds(delay);
		action();
	}

	public static bool ListEquals(this List<string> list1, List<string> list2)
	{
		// Order-sensitive, element-by-element string comparison; both lists must be non-null.
		if (list1.Count != list2.Count)
		{
			return false;
		}
		for (int i = 0; i < list1.Count; i++)
		{
			if (list1[i] != list2[i])
			{
				return false;
			}
		}
		return true;
	}
}
