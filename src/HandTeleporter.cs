using EmuVR.InputManager;
using UnityEngine;

// A VR hand's teleporter, in teleport mode (the default in VR). While the hand's stick is held forward
// it aims from the hand along its pointing direction at the floor: a ray that lands on a surface facing
// up. Held back, it aims the same way turned half round, behind the player. When the stick is let go,
// the player moves there (PlayerController.TeleportTarget: the head over the point, the height kept),
// and what the hands hold comes along without knocking things over on the way
// (HandGrabber.StartTeleportModeCollision). It does nothing while the hand points (the stick sets the
// volume then) or a system is controlled.
public class HandTeleporter : MonoBehaviour
{
    public HandType handType;
    public LayerMask mask = Physics.DefaultRaycastLayers;
    public float maxDistance = 10f;

    // The point aimed at while the stick is held, if there is one.
    Vector3? target;

    void Update()
    {
        bool left = handType == HandType.Left;
        if (!Settings.TeleportMode || GameSystem.ControlledSystem != null || (left ? HandPointer.LeftIsPointing : HandPointer.RightIsPointing))
        {
            target = null;
            return;
        }
        bool back = InputManager.GetButton(left ? Button.TeleportBackLeft : Button.TeleportBackRight);
        if (back || InputManager.GetButton(left ? Button.TeleportForwardLeft : Button.TeleportForwardRight))
        {
            Vector3 direction = back ? Quaternion.Euler(0f, 180f, 0f) * transform.forward : transform.forward;
            RaycastHit hit;
            target = Physics.Raycast(transform.position, direction, out hit, maxDistance, mask, QueryTriggerInteraction.Ignore) && hit.normal.y > 0.7f ? hit.point : (Vector3?)null;
        }
        else if (target != null)
        {
            PlayerController.TeleportTarget = target.Value;
            HandGrabber.StartTeleportModeCollision();
            target = null;
        }
    }
}
