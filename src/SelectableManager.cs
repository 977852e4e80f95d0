/*
 * Holds static selection state: one selected object, a list of hovered objects and a list of
 * socket objects. It draws outlines and highlights for them by rebuilding a camera command buffer
 * whenever any of them changes. Those rebuilds only happen once Start has set playerCamera, so
 * changes made earlier are drawn at the next change. Update turns presses of the EngageSystem and
 * ToggleTV buttons into Action1/Action2 messages to the current Selectable. In VR it also sends
 * Action1 to an object held in either hand when that hand's select button goes down.
 */
using EmuVR.InputManager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;

public class SelectableManager : MonoBehaviour
{
    private static Camera playerCamera;
    private static CommandBuffer commandBuffer;
    private static Material silhouetteMaterial;
    private static Material outlineMaterial;

    private static LongPressControl longPressControl;

    /// <summary>
    /// The highlight pass is attached at this camera event, after forward transparent rendering.
    /// </summary>
    private static CameraEvent cameraEvent = CameraEvent.AfterForwardAlpha;

    /// <summary>
    /// Shared scratch lists, refilled for every renderer walked in UpdateHighlightCommandBuffer.
    /// </summary>
    private static List<Renderer> childRenderers = new List<Renderer>();
    private static List<Material> childMaterials = new List<Material>();

    /// <summary>
    /// These public fields hold the values behind the properties below; writing a field directly
    /// does not update the outline material.
    /// </summary>
    public static float _highlightIntensity = 5;
    public static Color _outlineColor = Color.white;
    public static Color _highlightColor = new Color(0.5f, 1, 0.5f);
    public static Color _socketColor = new Color(1f, 0.3f, 1f);

    private static List<GameObject> _hoveredObjects = new List<GameObject>();

    private static List<GameObject> _socketObjects = new List<GameObject>();

    /// <summary>
    /// The Selectable that receives action messages. While an object is carried it can stay set
    /// even when SelectedObject is null.
    /// </summary>
    private static Selectable currentSelectable;

    /// <summary>
    /// The property setters store the value and, once the material exists, push it to the matching
    /// outline shader property.
    /// </summary>
    public static float HighlightIntensity {
        get {
            return _highlightIntensity;
        }
        set {
            _highlightIntensity = value;
            if (outlineMaterial) {
                outlineMaterial.SetFloat("intensity", value);
            }
        }
    }

    public static Color OutlineColor {
        get {
            return _outlineColor;
        }
        set {
            _outlineColor = value;
            if (outlineMaterial) {
                outlineMaterial.SetColor("outlineColor", value);
            }
        }
    }

    public static Color HighlightColor {
        get {
            return _highlightColor;
        }
        set {
            _highlightColor = value;
            if (outlineMaterial) {
                outlineMaterial.SetColor("highlightColor", value);
            }
        }
    }

    public static Color SocketColor {
        get {
            return _socketColor;
        }
        set {
            _socketColor = value;
            if (outlineMaterial) {
                outlineMaterial.SetColor("socketColor", value);
            }
        }
    }

    private static GameObject _selectedObject;
    
    public static GameObject SelectedObject {
        get {
            return _selectedObject;
        }
        // With no new object while something is carried, the previous selection's Selectable is
        // kept (or, with none left, the one already kept), so Update still sends it actions.
        set {
            // Uses Unity's object truthiness, so a destroyed object is handled like null.
            if (value) {
                currentSelectable = value.GetComponent<Selectable>();
            } else if (ObjectGrabber.carriedObject) {
                currentSelectable = _selectedObject ? _selectedObject.GetComponent<Selectable>() : currentSelectable;
            } else {
                currentSelectable = null;
            }

            _selectedObject = value;
            if (playerCamera) {
                UpdateHighlightCommandBuffer();
            }
        }
    }

    /// <summary>
    /// False when there is no current Selectable.
    /// </summary>
    public static bool SelectedIsGrabbable {
        get {
            return currentSelectable && currentSelectable.CanGrab;
        }
    }

    /// <summary>
    /// Duplicates are ignored, and the buffer is rebuilt only when the list really changes;
    /// RemoveHovered, AddSocket and RemoveSocket follow the same rule.
    /// </summary>
    public static void AddHovered(GameObject hovered) {
        if (!_hoveredObjects.Contains(hovered)) {
            _hoveredObjects.Add(hovered);
            if (playerCamera) {
                UpdateHighlightCommandBuffer();
            }
        }  
    }

    public static void RemoveHovered(GameObject hovered) {
        if (_hoveredObjects.Contains(hovered)) {
            _hoveredObjects.Remove(hovered);
            if (playerCamera) {
                UpdateHighlightCommandBuffer();
            }
        }
    }

    public static void AddSocket(GameObject socket) {
        if (!_socketObjects.Contains(socket)) {
            _socketObjects.Add(socket);
            if (playerCamera) {
                UpdateHighlightCommandBuffer();
            }
        }
    }

    public static void RemoveSocket(GameObject socket) {
        if (_socketObjects.Contains(socket)) {
            _socketObjects.Remove(socket);
            if (playerCamera) {
                UpdateHighlightCommandBuffer();
            }
        }
    }

    /// <summary>
    /// The command buffer is created here, before Start sets playerCamera, so any rebuild guarded
    /// by playerCamera finds a buffer.
    /// </summary>
    private void Awake() {
        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Highlight Command Buffer";
    }

    private void Start() {
        longPressControl = new LongPressControl(this);
        playerCamera = PlayerVRSetup.PlayerCameraRenderer;
        silhouetteMaterial = new Material(Shader.Find("Highlight/Silhouette"));
        outlineMaterial = new Material(Shader.Find("Highlight/Outline"));
        // Self-assignments run the setters against the new material, applying any values stored
        // before Start.
        HighlightIntensity = HighlightIntensity;
        HighlightColor = HighlightColor;
        SocketColor = SocketColor;
        OutlineColor = OutlineColor;
    }

    private void Update() {
        // Actions also run while carrying with nothing selected, using the kept currentSelectable,
        // but not while a system is controlled.
        if (SelectedObject || ObjectGrabber.carriedObject) {
            if (!GameSystem.ControlledSystem && currentSelectable != null) {
                // Each button is polled in three modes with a 1-second threshold.
                // BeginAndStartTimer sends the plain action, Canceled sends the Short variant and
                // Triggered sends the Long variant.
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.BeginAndStartTimer, 1f)) {
                    currentSelectable.Message("Action1");
                }

                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Canceled, 1f)) {
                    currentSelectable.Message("Action1Short");
                }

                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Triggered, 1f)) {
                    currentSelectable.Message("Action1Long");
                }

                if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.BeginAndStartTimer, 1f)) {
                    currentSelectable.Message("Action2");
                }

                if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.Canceled, 1f)) {
                    currentSelectable.Message("Action2Short");
                }

                if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.Triggered, 1f)) {
                    currentSelectable.Message("Action2Long");
                }
            }
        }

        if (PlayerVRSetup.VREnabled) {
            // Index 0 is the left hand grabber and index 1 is the right.
            for (int i = 0; i < 2; i++) {
                if (HandGrabber.HandGrabbers[i].GrabbedObject) {
                    if (InputManager.GetButtonDown(i == 0 ? Button.LeftSelect : Button.RightSelect)) {
                        HandGrabber.HandGrabbers[i].GrabbedObject.GetComponent<Selectable>().Message("Action1");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The lists are emptied before SelectedObject is set, so the setter does a single rebuild that
    /// finds nothing to draw.
    /// </summary>
    public static void Clear() {
        _socketObjects.Clear();
        _hoveredObjects.Clear();
        SelectedObject = null;
    }

    public static void UpdateHighlightCommandBuffer() {
        // The buffer is detached first so it is never attached twice, and so it stays detached
        // when the early return below is taken.
        if (playerCamera) {
            playerCamera.RemoveCommandBuffer(cameraEvent, commandBuffer);
        }

        // With the HUD hidden, no camera, or nothing selected, hovered or marked, no highlight is
        // drawn at all.
        if (Settings.HideHUD || playerCamera == null || ((SelectedObject == null) && (_hoveredObjects.Count == 0) && (_socketObjects.Count == 0))) {
            return;
        }

        commandBuffer.Clear();
        // Keywords are reset, then enabled per category: OUTLINE_MODE for a selection or sockets,
        // HIGHLIGHT_MODE for hovered objects, and VR_OUTLINE_MODE in VR.
        commandBuffer.DisableShaderKeyword("OUTLINE_MODE");
        commandBuffer.DisableShaderKeyword("HIGHLIGHT_MODE");
        commandBuffer.DisableShaderKeyword("VR_OUTLINE_MODE");
        if (PlayerVRSetup.VREnabled) {
            commandBuffer.EnableShaderKeyword("VR_OUTLINE_MODE");
        }

        // A copy of the camera image. In XR it matches the eye texture size; otherwise -1 means
        // the camera's pixel size.
        int copyScreenID = Shader.PropertyToID("_CopyScreen");
        if (XRSettings.enabled) {
            commandBuffer.GetTemporaryRT(copyScreenID, XRSettings.eyeTextureDesc.width, XRSettings.eyeTextureDesc.height, 0, FilterMode.Point, XRSettings.eyeTextureDesc.colorFormat);
        } else {
            commandBuffer.GetTemporaryRT(copyScreenID, -1, -1, 0, FilterMode.Point, RenderTextureFormat.DefaultHDR);
        }

        commandBuffer.SetRenderTarget(copyScreenID);
        commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, copyScreenID);

        // A mask target cleared to black, into which silhouettes are drawn with shader pass 0 for
        // the selection, 1 for hovered objects and 2 for sockets.
        var grayscaleRTID = Shader.PropertyToID("_Test");
        commandBuffer.GetTemporaryRT(grayscaleRTID, -1, -1, 0, FilterMode.Bilinear);
        commandBuffer.SetRenderTarget(grayscaleRTID);
        commandBuffer.ClearRenderTarget(false, true, Color.black);

        if (SelectedObject != null) {
            SelectedObject.GetComponentsInChildren(childRenderers);
            foreach (Renderer r in childRenderers) {
                // LineRenderers are skipped and never outlined.
                if (r is LineRenderer) {
                    continue;
                }
                // One draw per submesh, with the submesh count taken from the shared material
                // count.
                r.GetSharedMaterials(childMaterials);
                for (int i = 0; i < childMaterials.Count; i++) {
                    commandBuffer.DrawRenderer(r, silhouetteMaterial, i, 0);
                }
            }

            commandBuffer.EnableShaderKeyword("OUTLINE_MODE");
        }

        if (_hoveredObjects.Count > 0) {
            foreach (var hoveredObject in _hoveredObjects) {
                hoveredObject.GetComponentsInChildren(childRenderers);
                foreach (Renderer r in childRenderers) {
                    if (r is LineRenderer) {
                        continue;
                    }
                    r.GetSharedMaterials(childMaterials);
                    for (int i = 0; i < childMaterials.Count; i++) {
                        commandBuffer.DrawRenderer(r, silhouetteMaterial, i, 1);
                    }
                }
            }
            commandBuffer.EnableShaderKeyword("HIGHLIGHT_MODE");
        }

        if (_socketObjects.Count > 0) {
            // Iterates a copy so destroyed sockets, which compare equal to null in Unity, can be
            // removed from the list during the loop.
            foreach (var socketObject in _socketObjects.ToArray()) {
                if (socketObject == null) {
                    _socketObjects.Remove(socketObject);
                    continue;
                }
                socketObject.GetComponentsInChildren(childRenderers);
                foreach (Renderer r in childRenderers) {
                    if (r is LineRenderer) {
                        continue;
                    }
                    r.GetSharedMaterials(childMaterials);
                    for (int i = 0; i < childMaterials.Count; i++) {
                        commandBuffer.DrawRenderer(r, silhouetteMaterial, i, 2);
                    }
                }
            }
            commandBuffer.EnableShaderKeyword("OUTLINE_MODE");
        }

        // The scene copy is exposed as _SceneTex, and the mask is blitted through the outline
        // material onto the camera target to combine them.
        commandBuffer.SetGlobalTexture("_SceneTex", copyScreenID);
        commandBuffer.Blit(grayscaleRTID, BuiltinRenderTextureType.CameraTarget, outlineMaterial);

        // Both temporary targets are released at the end of each execution of the buffer.
        commandBuffer.ReleaseTemporaryRT(copyScreenID);
        commandBuffer.ReleaseTemporaryRT(grayscaleRTID);

        // Re-attached only after a full rebuild; the early return above leaves the camera without
        // it.
        playerCamera.AddCommandBuffer(cameraEvent, commandBuffer);
    }
}
