using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Makes an object grabbable by the VR hands (added by Selectable to grabbable objects). HandGrabber
// moves it while held; this keeps the grab state and sets the rigidbody up for the grab and the throw.
public class HandGrabbable : MonoBehaviour
{
    public bool AllowOffhandGrab = true;
    // Snap the object to the hand's grip point instead of keeping its pose relative to the hand.
    public bool SnapPosition;
    public bool SnapOrientation;
    public Transform SnapOffset;

    public event EventHandler OnGrabbed;
    public event EventHandler OnReleased;

    Collider[] grabPoints;
    Rigidbody grabbedRigidbody;
    HandGrabber grabbedBy;
    Collider grabbedCollider;
    bool wasKinematic;
    readonly List<HandGrabber> hoveringHands = new List<HandGrabber>();

    public Selectable Selectable { get; set; }

    public bool IsGrabbed
    {
        get { return grabbedBy != null; }
    }

    public bool IsHovered
    {
        get { return hoveringHands.Count > 0; }
    }

    public HandGrabber GrabbedBy
    {
        get { return grabbedBy; }
    }

    public Rigidbody GrabbedRigidbody
    {
        get
        {
            if (grabbedRigidbody == null)
                grabbedRigidbody = GetComponent<Rigidbody>();
            return grabbedRigidbody;
        }
    }

    // The solid colliders that move with this object's rigidbody; the hand grabs at the nearest.
    public Collider[] GrabPoints
    {
        get
        {
            if (grabPoints == null)
                grabPoints = FindGrabPoints();
            return grabPoints;
        }
    }

    void Awake()
    {
        grabbedRigidbody = GetComponent<Rigidbody>();
    }

    void Start()
    {
        grabPoints = FindGrabPoints();
    }

    Collider[] FindGrabPoints()
    {
        var points = new List<Collider>();
        foreach (Collider collider in GetComponentsInChildren<Collider>())
        {
            if (!collider.isTrigger && collider.attachedRigidbody == GrabbedRigidbody)
                points.Add(collider);
        }
        return points.ToArray();
    }

    public void HoverBegin(HandGrabber hand)
    {
        if (!hoveringHands.Contains(hand))
            hoveringHands.Add(hand);
    }

    public void HoverEnd(HandGrabber hand)
    {
        hoveringHands.Remove(hand);
    }

    public void GrabBegin(HandGrabber hand, Collider grabPoint)
    {
        grabbedBy = hand;
        grabbedCollider = grabPoint;
        OnGrabbed?.Invoke(this, EventArgs.Empty);

        // Held objects follow the hand kinematically, unless alternate hand physics drives them by
        // velocity; the state before the grab comes back on release.
        Rigidbody rb = GrabbedRigidbody;
        if (rb)
        {
            wasKinematic = rb.isKinematic;
            rb.isKinematic = !Settings.AltHandPhysics;
            rb.useGravity = false;
        }
        IgnoreHandCollision(!Settings.AltHandPhysics);
        Socket.OnGrabbedMessage(gameObject, hand.HandType);
    }

    public void GrabEnd(Vector3 linearVelocity, Vector3 angularVelocity)
    {
        HandType handType = grabbedBy != null ? grabbedBy.HandType : HandType.UNDEFINED;
        Rigidbody rb = GrabbedRigidbody;
        if (rb)
        {
            rb.isKinematic = wasKinematic;
            rb.useGravity = Selectable == null || !Selectable.zeroGravity;
            rb.velocity = linearVelocity;
            rb.angularVelocity = angularVelocity;
        }
        IgnoreHandCollision(false);
        grabbedBy = null;
        grabbedCollider = null;
        OnReleased?.Invoke(this, EventArgs.Empty);
        Socket.OnReleasedMessage(gameObject, handType);
    }

    // After a teleport the held object jumps with the hand: it collides with nothing for a few
    // physics steps so it does not knock things over on the way.
    public IEnumerator StartTeleportModeCollision()
    {
        Rigidbody rb = GrabbedRigidbody;
        if (rb == null)
            yield break;
        rb.detectCollisions = false;
        for (int i = 0; i < 3; i++)
            yield return new WaitForFixedUpdate();
        if (rb)
            rb.detectCollisions = true;
    }

    // Stops (or lets again) this object's colliders collide with the hands' colliders.
    public void IgnoreHandCollision(bool ignore)
    {
        Collider[] own = GetComponentsInChildren<Collider>();
        foreach (HandController hand in HandController.HandControllers)
        {
            if (hand == null || hand.colliders == null)
                continue;
            foreach (Collider handCollider in hand.colliders)
            {
                if (handCollider == null)
                    continue;
                foreach (Collider collider in own)
                    Physics.IgnoreCollision(handCollider, collider, ignore);
            }
        }
    }

    void OnDestroy()
    {
        if (grabbedBy != null)
            grabbedBy.ForceGrabEnd(this);
        HandGrabber.ClearGrabCandidate(this);
    }
}
