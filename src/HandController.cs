using UnityEngine;

// A VR hand's pose and body: drives the hand animator from the grip and trigger, and turns the hand's
// solid colliders on while it makes a fist holding nothing, so it can push things.
public class HandController : MonoBehaviour
{
    // Indexed by hand type: 0 left, 1 right.
    public static HandController[] HandControllers = new HandController[2];

    const float FistFlex = 0.55f;

    [SerializeField]
    private HandType handType = HandType.Left;
    [SerializeField]
    private Animator animator;
    // The hand's solid colliders; when empty, the non-trigger colliders under the hand.
    public Collider[] colliders;

    bool delayColliders;
    bool isColliding = true;

    public HandType HandType
    {
        get { return handType; }
    }

    public Animator Animator
    {
        get { return animator; }
    }

    public bool IsColliding
    {
        get { return isColliding; }
    }

    void Awake()
    {
        HandControllers[(int)handType] = this;
        if (animator == null)
            animator = GetComponentInChildren<Animator>(true);
        if (colliders == null || colliders.Length == 0)
        {
            var found = new System.Collections.Generic.List<Collider>();
            foreach (Collider collider in GetComponentsInChildren<Collider>(true))
            {
                if (!collider.isTrigger)
                    found.Add(collider);
            }
            colliders = found.ToArray();
        }
        SetColliding(false);
    }

    void Update()
    {
        float flex = ReadGrip();
        float pinch = ReadTrigger();

        if (animator)
        {
            animator.SetFloat("Flex", flex);
            animator.SetFloat("Pinch", pinch);
            animator.SetBool("Point", handType == HandType.Left ? HandPointer.LeftIsPointing : HandPointer.RightIsPointing);
        }

        // A delay lasts until the grip is let go and closed again.
        if (delayColliders && flex < FistFlex)
            delayColliders = false;

        HandGrabber grabber = HandGrabber.HandGrabbers[(int)handType];
        bool holding = grabber != null && grabber.GrabbedObject != null;
        SetColliding(ActiveInputManager.IsHandActive && !holding && !delayColliders && flex >= FistFlex);
    }

    // Keeps the colliders off until the next flex, so an object just let go is not pushed away.
    public void DelayCollidersToNextFlex(bool delay)
    {
        delayColliders = delay;
        if (delay)
            SetColliding(false);
    }

    void SetColliding(bool colliding)
    {
        if (colliding == isColliding)
            return;
        isColliding = colliding;
        foreach (Collider collider in colliders)
        {
            if (collider)
                collider.enabled = colliding;
        }
    }

    float ReadGrip()
    {
        switch (PlayerVRSetup.VRMode)
        {
            case PlayerVRSetup.VRSDK.Oculus:
                return OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, handType == HandType.Left ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch);
            case PlayerVRSetup.VRSDK.OpenVR:
                // Wands grab with the trigger, as HandGrabber reads them.
                if (SteamVRInput.TouchMode)
                    return SteamVRInput.GetAxis(SteamVRInput.TouchAxis.Grip, handType);
                return SteamVRInput.GetTriggerValue(handType);
        }
        return 0f;
    }

    float ReadTrigger()
    {
        switch (PlayerVRSetup.VRMode)
        {
            case PlayerVRSetup.VRSDK.Oculus:
                return OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, handType == HandType.Left ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch);
            case PlayerVRSetup.VRSDK.OpenVR:
                return SteamVRInput.GetTriggerValue(handType);
        }
        return 0f;
    }
}
