using UnityEngine;

// Sends a VR hand's finger gestures to the things it touches ("OnGestureMessage" with a
// FingerGestureMessage). The rules:
// - Only while the hand points with its index finger (its pointer is on, as the hand model shows).
// - The fingertip touching a selectable thing (any of its colliders) starts a gesture. Once the tip has
//   moved GestureDistance from where it touched, the direction of that move in the thing's own axes
//   names the gesture, which is sent to the thing once; the tip leaves the thing before the next one.
//     up or down (the thing's y):   PowerOn, forward when up (a switch flicked on or off);
//     right or left (x):            Open, forward when right (a lid slid open or shut), then
//                                   VolumeUp (a volume slid up or down);
//     in or out (z), a push:        Reset (a console's button), then TogglePower (a TV's button).
//   "Then": sent only when the first did not succeed (the thing takes none, or could not do it).
// - The hand buzzes when the gesture succeeds.
// Insert and Remove are not sent: a console's socket plays them as a medium goes in or out.
public class FingerGestureSender : MonoBehaviour
{
    const float GestureDistance = 0.03f;

    public HandType handType;
    // The tip of the index finger, as the hand model holds it.
    public Transform fingertip;
    public float radius = 0.01f;

    GameObject touched;
    Vector3 touchPoint;
    bool sent;

    void Update()
    {
        GameObject thing = (handType == HandType.Left ? HandPointer.LeftIsPointing : HandPointer.RightIsPointing) ? Touched() : null;
        if (thing != touched)
        {
            touched = thing;
            touchPoint = fingertip.position;
            sent = false;
        }
        if (touched == null || sent)
            return;

        Vector3 move = Quaternion.Inverse(touched.transform.rotation) * (fingertip.position - touchPoint);
        if (move.magnitude < GestureDistance)
            return;
        sent = true;
        float x = Mathf.Abs(move.x), y = Mathf.Abs(move.y), z = Mathf.Abs(move.z);
        GestureActionType[] actions;
        bool forward;
        if (y >= x && y >= z)
        {
            actions = new[] { GestureActionType.PowerOn };
            forward = move.y > 0f;
        }
        else if (x >= z)
        {
            actions = new[] { GestureActionType.Open, GestureActionType.VolumeUp };
            forward = move.x > 0f;
        }
        else
        {
            actions = new[] { GestureActionType.Reset, GestureActionType.TogglePower };
            forward = true;
        }
        foreach (GestureActionType action in actions)
        {
            var message = new FingerGestureMessage(action, forward);
            touched.SendMessage("OnGestureMessage", message, SendMessageOptions.DontRequireReceiver);
            if (message.success)
            {
                VibrationManager.Vibrate(handType, 0.5f, 50);
                break;
            }
        }
    }

    // The selectable thing that the fingertip touches, if any.
    GameObject Touched()
    {
        foreach (Collider collider in Physics.OverlapSphere(fingertip.position, radius, ~0, QueryTriggerInteraction.Collide))
        {
            Selectable thing = collider.GetComponentInParent<Selectable>();
            if (thing)
                return thing.gameObject;
        }
        return null;
    }
}
