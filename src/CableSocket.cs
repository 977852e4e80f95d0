/*
 * Each socket owns one plug object in plug, built from a prefab that is loaded once into a static
 * field. ResetPlug attaches it at the socket origin with the socket's type and names. A carried
 * plug released here replaces that plug through InsertPlug, and plugObject is shown only while the
 * owned plug has a cable.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class CableSocket : MonoBehaviour
{
	public enum SocketType
	{
		AV,
		Power,
		Peripheral,
		Controller
	}

	public static GameObject plugPrefab;

	public bool isSystem = true;

	public SocketType socketType;

	public GameObject plugObject;

	[NonSerialized]
	public string systemName;

	[NonSerialized]
	public GameSystem gameSystem;

	[NonSerialized]
	public ScreenController screenController;

	[NonSerialized]
	public GameObject ownerObject;

	[NonSerialized]
	public CablePlug plug;

	private string[] systemNames;

	private void Awake()
	{
		if (isSystem)
		{
			gameSystem = GetComponentInParent<GameSystem>();
			systemName = gameSystem.systemName;
			// Names separated by '|' let one system match several entries; "A|B" becomes two
			// names.
			systemNames = systemName.Split('|');
		}
		screenController = GetComponentInParent<ScreenController>();
		ownerObject = GetComponentInParent<Selectable>().gameObject;
		if (plugPrefab == null)
		{
			plugPrefab = Resources.Load<GameObject>("CablePlug");
		}
		CreateNewPlug();
	}

	private void Update()
	{
		if (plug != null && plugObject != null && plug.HasCable != plugObject.activeInHierarchy)
		{
			plugObject.SetActive(plug.HasCable);
		}
	}

	public CablePlug CreateNewPlug()
	{
		plug = UnityEngine.Object.Instantiate(plugPrefab).GetComponent<CablePlug>();
		ResetPlug();
		return plug;
	}

	public void RecreatePlug()
	{
		UnityEngine.Object.DestroyImmediate(plug.gameObject);
		plug = UnityEngine.Object.Instantiate(plugPrefab).GetComponent<CablePlug>();
		ResetPlug();
	}

	private void ResetPlug()
	{
		plug.transform.parent = transform;
		plug.transform.localPosition = Vector3.zero;
		plug.transform.localRotation = Quaternion.identity;
		plug.socket = this;
		plug.socketType = socketType;
		if (systemName != null)
		{
			// Each plug gets its own copy; only system sockets have names, so other sockets leave
			// systemNames on the plug unset.
			plug.systemNames = (string[])systemNames.Clone();
		}
	}

	public void InsertPlug(CablePlug newPlug)
	{
		// The current plug is destroyed at once so that the socket holds a single plug.
		UnityEngine.Object.DestroyImmediate(plug.gameObject);
		plug = newPlug;
		ResetPlug();
	}

	public void ManualConnect(CableSocket otherSocket)
	{
		plug.ManualConnect(otherSocket.plug);
	}
}
