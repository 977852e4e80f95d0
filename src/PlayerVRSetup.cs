using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.XR;

// Sits on the player's root (with PlayerController). Picks the VR SDK the XR settings have loaded,
// turns on the matching rig and hands its parts to the game through the statics. Without VR the
// desktop rig is used, and built (a camera under the height container) when the scene has none.
public class PlayerVRSetup : MonoBehaviour
{
    public enum VRSDK
    {
        None,
        Oculus,
        OpenVR
    }

    public static PlayerVRSetup Instance;

    // The tracking-space rig in VR; the player's root on the desktop.
    public static Transform PlayerRig;
    // Moved up and down by PlayerController to set the view's height.
    public static Transform HeightContainer;
    public static GameObject PlayerCamera;
    public static Camera PlayerCameraRenderer;
    // True when the Oculus runtime runs through Virtual Desktop's injected driver.
    public static bool virtualDesktopInjected;
    // Follows the application's focus; input is not sent to the emulators without it.
    public static bool HasInputFocus = true;
    public static float PlayerHue = -1f;

    static float playerScale = 1f;

    // Set through the XR settings (and the -vrmode option) before any scene loads.
    public static VRSDK VRMode
    {
        get
        {
            if (!XRSettings.enabled)
                return VRSDK.None;
            switch (XRSettings.loadedDeviceName)
            {
                case "Oculus":
                    return VRSDK.Oculus;
                case "OpenVR":
                    return VRSDK.OpenVR;
                default:
                    return VRSDK.None;
            }
        }
    }

    public static bool VREnabled
    {
        get { return VRMode != VRSDK.None; }
    }

    // The player's scale in VR. Setting it asks PlayerController to rescale around the head.
    public static float PlayerScale
    {
        get { return playerScale; }
        set
        {
            playerScale = value;
            PlayerController.ScaleTarget = value;
        }
    }

    // Filled in the scene: the height container, and one rig per mode, each holding its camera.
    public Transform heightContainer;
    public GameObject desktopRig;
    public GameObject oculusRig;
    public GameObject openVRRig;

    void Awake()
    {
        Instance = this;

        if (heightContainer == null)
        {
            heightContainer = new GameObject("HeightContainer").transform;
            heightContainer.SetParent(transform, false);
        }
        HeightContainer = heightContainer;

        VRSDK mode = VRMode;
        GameObject rig = mode == VRSDK.Oculus ? oculusRig : mode == VRSDK.OpenVR ? openVRRig : desktopRig;
        foreach (GameObject other in new[] { desktopRig, oculusRig, openVRRig })
        {
            if (other != null && other != rig)
                other.SetActive(false);
        }
        if (rig == null)
            rig = BuildRig(mode);
        rig.SetActive(true);

        PlayerCameraRenderer = rig.GetComponentInChildren<Camera>(true);
        PlayerCamera = PlayerCameraRenderer.gameObject;
        PlayerRig = mode != VRSDK.None ? rig.transform : transform;

        PlayerHue = Settings.PlayerHue;
        playerScale = 1f;
        if (mode != VRSDK.None)
        {
            // The applied scale is 0.8 times the saved setting.
            playerScale = Settings.PlayerScale * 0.8f;
            transform.localScale = Vector3.one * playerScale;
        }

        virtualDesktopInjected = mode == VRSDK.Oculus && VirtualDesktopLoaded();
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    void OnApplicationFocus(bool focus)
    {
        HasInputFocus = focus;
    }

    // A rig for a scene that has none: an object under the height container with the main camera.
    GameObject BuildRig(VRSDK mode)
    {
        GameObject rig = new GameObject(mode == VRSDK.None ? "DesktopRig" : mode + "Rig");
        rig.transform.SetParent(heightContainer, false);
        GameObject cameraObject = new GameObject("PlayerCamera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.SetParent(rig.transform, false);
        cameraObject.AddComponent<Camera>();
        if (mode == VRSDK.None)
            desktopRig = rig;
        return rig;
    }

    static bool VirtualDesktopLoaded()
    {
        try
        {
            foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            {
                if (module.ModuleName.StartsWith("VirtualDesktop", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }
        catch (Exception)
        {
        }
        return false;
    }
}
