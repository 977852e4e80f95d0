using EmuVR.InputManager;
using UnityEngine;

// The laser of one VR hand. It is on while the hand's pointer button is held (and the hand holds
// nothing); the last hand to start pointing is the pointing hand, whose ray CameraPointer and
// VRInputModule use.
public class HandPointer : MonoBehaviour
{
    public HandType handType;
    // Optional beam, drawn from the hand to what it hits.
    public LineRenderer laser;
    public LayerMask mask = ~0;
    public float maxDistance = 20f;

    public static HandPointer LastPointingHand;
    public static HandPointer PointingHand;
    // The selectable object the pointing hand's ray is on, if any.
    public static GameObject PointerSelected;
    public static bool LeftIsPointing;
    public static bool RightIsPointing;

    static readonly HandPointer[] pointers = new HandPointer[2];

    bool isPointing;

    void Awake()
    {
        if (handType == HandType.Left || handType == HandType.Right)
            pointers[(int)handType] = this;
        // Never empty in VR: the right hand counts as the last pointing hand until one points.
        if (LastPointingHand == null || handType == HandType.Right)
            LastPointingHand = this;
        if (laser)
            laser.enabled = false;
    }

    void Update()
    {
        HandGrabber grabber = handType == HandType.Left || handType == HandType.Right ? HandGrabber.HandGrabbers[(int)handType] : null;
        bool pointing = PlayerVRSetup.VREnabled
            && ActiveInputManager.IsHandActive
            && GameSystem.ControlledSystem == null
            && InputManager.GetButton(handType == HandType.Left ? Button.HandPointerLeft : Button.HandPointerRight)
            && (grabber == null || grabber.GrabbedObject == null);
        SetPointing(pointing);

        if (PointingHand == this)
        {
            RaycastHit hit;
            Vector3 end;
            if (Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, mask))
            {
                Selectable selectable = hit.transform.GetComponent<Selectable>();
                PointerSelected = selectable ? selectable.gameObject : null;
                end = hit.point;
            }
            else
            {
                PointerSelected = null;
                end = transform.position + transform.forward * maxDistance;
            }
            if (laser)
            {
                laser.SetPosition(0, transform.position);
                laser.SetPosition(1, end);
            }
        }
        else if (PointingHand == null)
        {
            PointerSelected = null;
        }
    }

    void OnDisable()
    {
        SetPointing(false);
    }

    void OnDestroy()
    {
        if (handType == HandType.Left || handType == HandType.Right)
        {
            if (pointers[(int)handType] == this)
                pointers[(int)handType] = null;
            if (LastPointingHand == this)
                LastPointingHand = pointers[handType == HandType.Left ? 1 : 0];
        }
    }

    void SetPointing(bool pointing)
    {
        if (pointing == isPointing)
            return;
        isPointing = pointing;
        if (laser)
            laser.enabled = pointing;
        if (handType == HandType.Left)
            LeftIsPointing = pointing;
        else if (handType == HandType.Right)
            RightIsPointing = pointing;

        if (pointing)
        {
            PointingHand = this;
            LastPointingHand = this;
        }
        else if (PointingHand == this)
        {
            // The other hand keeps pointing if it still does.
            HandPointer other = handType == HandType.Left ? pointers[1] : pointers[0];
            PointingHand = other != null && other.isPointing ? other : null;
            if (PointingHand == null)
                PointerSelected = null;
        }
    }
}
