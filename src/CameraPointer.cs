/*
 * Each frame this casts a ray from the player camera, or from the pointing hand, to find which
 * Selectable object and which AV cable plug the player is aiming at. It publishes the result
 * through SelectableManager.SelectedObject and the static CablePlug pointed and matching fields.
 * Three flags start out as "clear" and only the branches that set a value turn them off, so any
 * target not confirmed again this frame is reset at the end of Update. It also moves and scales
 * the VR crosshair to the hit point and shows or hides both crosshairs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraPointer : MonoBehaviour
{
    [System.NonSerialized]
    public float distance;

    [SerializeField]
    private GameObject crosshair2D;
    [SerializeField]
    private GameObject crosshair3D;

    /// <summary>
    /// Layers for the normal interaction rays. triggerMask is used only by a separate camera ray
    /// that also hits trigger colliders.
    /// </summary>
    [SerializeField]
    private LayerMask mask;
    [SerializeField]
    private LayerMask triggerMask;

    /// <summary>
    /// Shared result of whichever Raycast in Update's condition succeeds first; the || chain stops
    /// casting at the first hit.
    /// </summary>
    private RaycastHit hit;

    /// <summary>
    /// Cache of the last hit object, so the Selectable and plug lookups below run only when the
    /// aimed-at object changes.
    /// </summary>
    private GameObject lastHit;
    private Selectable lastSelected;
    private CablePlug lastPointedMatchingPlug;

    /// <summary>
    /// Reused as the output buffer of GetComponentsInChildren.
    /// </summary>
    private List<CablePlug> childCablePlugs = new List<CablePlug>();

    private Transform playerCameraTransform;

    private void Start() {
        playerCameraTransform = PlayerVRSetup.PlayerCamera.transform;
        // The 3D crosshair's sprite is only visible in VR; outside VR the object can still be
        // active but draws nothing.
        crosshair3D.GetComponentInChildren<SpriteRenderer>().enabled = PlayerVRSetup.VREnabled;
    }

    private void Update() {
        // Each flag stays true unless a branch below confirms its target this frame, and a true
        // flag clears that target after the raycast block.
        bool shouldClearSelection = true;
        bool shouldClearPointedPlug = true;
        bool shouldClearMatchingPlug = true;

        // The first alternative requires no controlled system, no carried object and no VR UI
        // selection, then tries the camera ray (30 units, hand inactive) or the pointing-hand ray
        // (20 units). If it fails, the camera ray is retried against triggerMask with triggers
        // included, which only needs the hand to be inactive, so it can still hit while carrying
        // or controlling a system.
        if (
            !GameSystem.ControlledSystem && !ObjectGrabber.carriedObject && VRInputModule.Selected == null && (
                (!ActiveInputManager.IsHandActive && Physics.Raycast(playerCameraTransform.position, playerCameraTransform.TransformDirection(Vector3.forward), out hit, 30f, mask)) || (
                    HandPointer.PointingHand != null && Physics.Raycast(HandPointer.PointingHand.transform.position, HandPointer.PointingHand.transform.TransformDirection(Vector3.forward), out hit, 20f, mask)
                )
            ) || (
                !ActiveInputManager.IsHandActive &&
                Physics.Raycast(playerCameraTransform.position, playerCameraTransform.TransformDirection(Vector3.forward), out hit, 30f, triggerMask, QueryTriggerInteraction.Collide)
            )
        ) {
            if (PlayerVRSetup.VREnabled) {
                // Scale grows with distance so the crosshair keeps the same apparent size; e.g. a
                // hit 5 units away with PlayerScale 1 gives local z 5 and scale 0.05.
                crosshair3D.transform.localPosition = new Vector3(0f, 0f, hit.distance / PlayerVRSetup.PlayerScale);
                crosshair3D.transform.localScale = Vector3.one * hit.distance * 0.01f / PlayerVRSetup.PlayerScale;
            }

            // Components are looked up only when the hit object changes; the first AV plug
            // among its children becomes the pointed plug.
            if (lastHit != hit.transform.gameObject) {
                lastHit = hit.transform.gameObject;
                lastSelected = hit.transform.gameObject.GetComponent<Selectable>();
                // Reset first so that an object without an AV plug leaves no stale pointed plug
                // from the previous object.
                CablePlug.currentPointedPlug = null;

                hit.transform.gameObject.GetComponentsInChildren(childCablePlugs);
                foreach (CablePlug childCablePlug in childCablePlugs) {
                    if (childCablePlug.socketType == CableSocket.SocketType.AV) {
                        CablePlug.currentPointedPlug = childCablePlug;
                        break;
                    }
                }
            }

            // Hits beyond the Selectable's grabbableDistance leave all three flags true, so
            // selection and plug state are cleared.
            if (lastSelected && hit.distance <= lastSelected.grabbableDistance) {
                // While a plug is manually selected, the camera does not take over the selection.
                if (CablePlug.ManualSelectedPlug == null) {
                    shouldClearSelection = false;
                    if (SelectableManager.SelectedObject != lastSelected.gameObject) {
                        SelectableManager.SelectedObject = lastSelected.gameObject;
                    }
                }

                if (CablePlug.currentPointedPlug != null) {
                    if (CablePlug.ManualSelectedPlug != null) {
                        // Since && binds tighter than ||, the plugs match when they are under 2.3
                        // units apart and either exactly one of their sockets is a system socket,
                        // or the pointed plug is a different plug and the selected one has a
                        // cable.
                        if (Vector3.Distance(CablePlug.ManualSelectedPlug.transform.position, CablePlug.currentPointedPlug.transform.position) < 2.3f && (CablePlug.ManualSelectedPlug.socket.isSystem != CablePlug.currentPointedPlug.socket.isSystem || CablePlug.ManualSelectedPlug != CablePlug.currentPointedPlug && CablePlug.ManualSelectedPlug.HasCable)) {
                            shouldClearMatchingPlug = false;
                            if (CablePlug.ManualMatchingPlug != CablePlug.currentPointedPlug) {
                                CablePlug.ManualMatchingPlug = CablePlug.currentPointedPlug;
                            }
                        }
                    } else {
                        shouldClearPointedPlug = false;
                        if (CablePlug.manualPointedPlug != CablePlug.currentPointedPlug) {
                            CablePlug.manualPointedPlug = CablePlug.currentPointedPlug;
                        }
                    }
                }
            }
        }

        // A selection held by the hand pointer is not cleared just because this ray found nothing.
        if (shouldClearSelection && SelectableManager.SelectedObject != null && HandPointer.PointerSelected == null) {
            SelectableManager.SelectedObject = null;
        }

        if (shouldClearPointedPlug && CablePlug.manualPointedPlug != null) {
            CablePlug.manualPointedPlug = null;
        }

        if (shouldClearMatchingPlug && CablePlug.ManualMatchingPlug != null) {
            CablePlug.ManualMatchingPlug = null;
        }

        // Both crosshairs are hidden while anything is selected, carried or controlled, while a
        // hand is active, or while the HUD is hidden. SetActive is only called when the state
        // actually changes.
        if (SelectableManager.SelectedObject || GameSystem.ControlledSystem || ObjectGrabber.carriedObject || ActiveInputManager.IsHandActive || Settings.HideHUD) {
            if (crosshair3D.activeSelf) {
                crosshair3D.SetActive(false);
            }
            if (crosshair2D.activeSelf) {
                crosshair2D.SetActive(false);
            }
        } else {
            if (!crosshair3D.activeSelf) {
                crosshair3D.SetActive(true);
            }
            if (!crosshair2D.activeSelf) {
                crosshair2D.SetActive(true);
            }
        }
    }
}
