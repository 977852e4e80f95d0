/*
 * Drives one VR hand. Each physics step, or each anchor update of the Oculus camera rig, it reads
 * the controller pose, moves the hand rigidbody there and carries any held object along. It then
 * picks the nearest grabbable among the objects touching its trigger volumes and turns the grip
 * axis into grab and release events using two thresholds. The two instances register in a static
 * array by hand type and read each other's state, for example to share Oculus positions and to
 * take objects out of the other hand. Distance grabs pull an object toward the hand over several
 * steps before normal following takes over. Grabs and releases are mirrored to NetworkPlayer,
 * except for cable plugs.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public partial class HandGrabber : MonoBehaviour
{
    /// <summary>
    /// Awake sets the anchor offsets to the hand's starting local pose, and OffsetHands may replace
    /// them for known controller models. grabbedObjectPosOff is the held object's position in hand
    /// space, set by UpdateGrabOffset.
    /// </summary>
    protected Vector3 anchorOffsetPosition, lastPosition, oculusControllerPosition, grabbedObjectPosOff;
    /// <summary>
    /// Each hand's Awake stores it at index (int)handType. OtherHandGrabber and OffsetHands treat
    /// index 0 as the left hand and 1 as the right.
    /// </summary>
    public static HandGrabber[] HandGrabbers = new HandGrabber[2];

    /// <summary>
    /// Grab and release thresholds form a hysteresis band. A grab needs flex to rise to 0.55 or
    /// more, and a release needs it to fall to 0.35 or less, so a held grip that drifts to 0.5
    /// stays held.
    /// </summary>
    public float grabBegin = 0.55f;
    public float grabEnd = 0.35f;

    /// <summary>
    /// Used only under AltHandPhysics: a held object lagging more than 0.24 units behind its target
    /// for more than 0.2 seconds of accumulated fixed time is dropped.
    /// </summary>
    public const float STUCK_DISTANCE_TOLERANCE = 0.24f;
    public const float STUCK_TIME_TOLERANCE = 0.2f;

    /// <summary>
    /// Pull progress grows by unscaled delta time times 4, so a distance grab finishes after about
    /// 0.25 seconds unless the object arrives sooner.
    /// </summary>
    public const float DISTANCE_GRAB_SPEED = 4;

    [SerializeField]
    protected Transform gripTransform = null;
    [SerializeField]
    protected GameObject meshContainer = null;
    [SerializeField]
    protected LayerMask colliderLayerMask = 0;
    [SerializeField]
    protected Collider[] grabVolumes = null;
    [SerializeField]
    protected HandType handType = HandType.Left;

    /// <summary>
    /// Set to the player rig in Start. GrabEnd uses it to turn controller velocities from tracking
    /// space into world space.
    /// </summary>
    protected Transform parentTransform;
    protected OVRInput.Controller ovrController;

    protected Quaternion lastRotation;

	protected Quaternion anchorOffsetRotation;

    /// <summary>
    /// Last grip value, kept for edge detection in CheckForGrabOrRelease. Update also uses it to
    /// keep the grab volumes on only while it stays below grabBegin + 0.1.
    /// </summary>
    protected float prevFlex;

    protected HandGrabbable grabbedObject = null;
    public HandGrabbable GrabbedObject { get { return grabbedObject; } }

    protected Quaternion grabbedObjectRotOff;

    protected bool grabVolumeEnabled = true;
    protected Rigidbody handRigidbody;

    /// <summary>
    /// Counts how many colliders of each object currently overlap the grab volumes, so an object
    /// with several colliders stays a candidate until its last one exits.
    /// </summary>
    protected Dictionary<HandGrabbable, int> grabCandidates = new Dictionary<HandGrabbable, int>();
    protected HandGrabbable closestGrabbable = null;
    protected HandGrabbable prevClosestGrabbable = null;
    protected Collider closestGrabbableCollider;

    protected HandController handController = null;

	/// <summary>
	/// Stays true unless Awake subscribes to the Oculus rig's UpdatedAnchors event. While true,
	/// FixedUpdate drives the pose update itself.
	/// </summary>
	protected bool operatingWithoutOVRCameraRig = true;

    /// <summary>
    /// Together with lastReleasedFrame, this skips the hover vibration when the hand hovers the
    /// object it released within the last 4 frames.
    /// </summary>
    protected HandGrabbable lastGrabbedObject = null;

    public bool IsHoveringObject { get { return closestGrabbable != null; } }

    /// <summary>
    /// Set when the other hand takes this hand's object, and cleared in this hand's next Update.
    /// </summary>
    protected bool isOffhanding = false;
    public bool IsOffhanding {
        get { return isOffhanding; }
    }

    public HandType HandType
    {
        get { return handType; }
    }

    public HandGrabber OtherHandGrabber
    {
        get {
            if (HandType == HandType.Left)
            {
                return HandGrabbers[1];
            }
            else
            {
                return HandGrabbers[0];
            }
        }
    }

    /// <summary>
    /// Frame count at the most recent release, compared in SetClosestGrabbable.
    /// </summary>
    protected int lastReleasedFrame = 0;

    protected float stuckTimer;

    /// <summary>
    /// A progress of -1 means no pull is running. Values from 0 to 1 mean MoveGrabbedObject is
    /// interpolating the object toward the hand.
    /// </summary>
    protected DistanceGrabData distanceGrabData = new DistanceGrabData();
    public partial class DistanceGrabData
    {
        /// <summary>
        /// centerOffset is the offset from the renderer bounds center to the object pivot at unit
        /// scale. During a pull it is multiplied by the current scale.
        /// </summary>
        public Vector3 centerOffset, scaleBegin, scaleEnd;
        public float progress;
        public DistanceGrabData()
        {
            progress = -1;
            centerOffset = Vector3.zero;
            scaleBegin = Vector3.one;
            scaleEnd = Vector3.one;
        }
    }

    protected virtual void Awake()
    {
        // Registration happens in Awake, so both hands are in the array before any Start or
        // FixedUpdate reads OtherHandGrabber.
        HandGrabbers[(int)handType] = this;

        anchorOffsetPosition = transform.localPosition;

		anchorOffsetRotation = transform.localRotation;

		ovrController = handType == HandType.Right ? OVRInput.Controller.RTouch : OVRInput.Controller.LTouch;
        handRigidbody = GetComponent<Rigidbody>();
        handController = GetComponent<HandController>();
        // With an Oculus rig, pose updates follow the rig's anchor update instead of FixedUpdate.
        // The flag below stops FixedUpdate from running them a second time.
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus && PlayerVRSetup.PlayerRig != null)
        {
            PlayerVRSetup.PlayerRig.GetComponent<OVRCameraRig>().UpdatedAnchors += (r) => OnUpdatedAnchors();
            operatingWithoutOVRCameraRig = false;
        }
    }

    protected virtual void Start()
    {
        lastPosition = transform.position;
        lastRotation = transform.rotation;

        parentTransform = PlayerVRSetup.PlayerRig;
    }

    void Update()
    {
        // Copies the player setup's scale to the hand's parent whenever the y components differ,
        // so the hands follow player scaling.
        if (transform.parent.localScale.y != PlayerVRSetup.Instance.transform.localScale.y)
        {
            transform.parent.localScale = PlayerVRSetup.Instance.transform.localScale;
        }

        // The grab volumes stay on only while hand input is active, the hand is empty and the grip
        // is not near the grab threshold. Turning them off also clears the candidate list.
        bool grabVolumeShouldBeEnabled = ActiveInputManager.IsHandActive && grabbedObject == null && prevFlex < grabBegin + 0.1f;
        if (grabVolumeEnabled != grabVolumeShouldBeEnabled)
        {
            SetGrabVolumeEnabled(grabVolumeShouldBeEnabled);
        }

        // No distance grabs happen while a game system is being controlled. UpdateClosestGrabbable
        // also finds no hover target in that state.
        if (GameSystem.ControlledSystem == null)
        {
            // A distance grab needs no hover and an empty hand, and only the hand that last
            // pointed may use its own button.
            if (!IsHoveringObject && grabbedObject == null && SelectableManager.SelectedObject != null && SelectableManager.SelectedIsGrabbable)
            {
                if ((handType == HandType.Left && HandPointer.LastPointingHand.handType == HandType.Left && EmuVR.InputManager.InputManager.GetButtonDown(EmuVR.InputManager.Button.DistantGrabLeft)) ||
                    (handType == HandType.Right && HandPointer.LastPointingHand.handType == HandType.Right && EmuVR.InputManager.InputManager.GetButtonDown(EmuVR.InputManager.Button.DistantGrabRight)))
                {
                    // If the selected object has no HandGrabbable, the button press does nothing.
                    HandGrabbable grabbable = SelectableManager.SelectedObject.GetComponent<HandGrabbable>();
                    if (grabbable)
                    {
                        DistanceGrab(grabbable);
                    }
                }
            }
        }

        if (isOffhanding)
        {
            isOffhanding = false;
        }

        // When the hand is empty, mesh visibility follows ShouldHideHand. While an object is held,
        // GrabBegin hides the mesh and GrabbableRelease shows it again.
        if (meshContainer.activeSelf != !ActiveInputManager.ShouldHideHand && grabbedObject == null)
        {
            meshContainer.SetActive(!ActiveInputManager.ShouldHideHand);
        }
    }

    void FixedUpdate()
    {
        if (operatingWithoutOVRCameraRig)
        {
            // Runs the same pose, hover and grip update that the Oculus rig event would run.
            OnUpdatedAnchors();
        }
    }

    //OVRCameraRig.UpdatedAnchors
    void OnUpdatedAnchors() {
        // The pose stays at zero and identity unless an SDK supplies one. The check further down
        // then skips moving the hand.
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;

        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            if (handType == HandType.Right)
            {
                // Only the right hand reads both controllers, when either one is tracked, and
                // writes the positions into both instances. The left hand uses whatever value the
                // right hand last stored.
                if (OVRInput.GetControllerPositionTracked(ovrController) || OVRInput.GetControllerPositionTracked(OtherHandGrabber.ovrController))
                {
                    oculusControllerPosition = OVRInput.GetLocalControllerPosition(this.ovrController);
                    OtherHandGrabber.oculusControllerPosition = OVRInput.GetLocalControllerPosition(OtherHandGrabber.ovrController);
                }
            }

            // If both stored positions are equal, this hand's pose stays at zero and the hand is
            // not moved this update.
            if (oculusControllerPosition != OtherHandGrabber.oculusControllerPosition)
            {
                localPos = oculusControllerPosition;
                localRot = OVRInput.GetLocalControllerRotation(this.ovrController);
            }
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            var sysvr = SteamVR.instance;
            if (sysvr != null)
            {
                Valve.VR.TrackedDevicePose_t unused = new Valve.VR.TrackedDevicePose_t();
                var render = new Valve.VR.TrackedDevicePose_t();
                // Reads the compositor's last pose for this hand's device index, and uses it only
                // if the call reports no error.
                if (sysvr.compositor.GetLastPoseForTrackedDeviceIndex(SteamVRInput.GetController(handType).index, ref unused, ref render) == Valve.VR.EVRCompositorError.None)
                {
                    // copy pose
                    SteamVR_Utils.RigidTransform trans = new SteamVR_Utils.RigidTransform(render.mDeviceToAbsoluteTracking);

                    // position/rotation relative to playspace
                    localPos = trans.pos;
                    localRot = trans.rot;
                }
            }
        }

        // Gravity is switched off on the held object on every update, even if something else
        // turned it back on.
        if (grabbedObject && grabbedObject.GrabbedRigidbody.useGravity)
        {
            grabbedObject.GrabbedRigidbody.useGravity = false;
        }

        // Both parts must differ from their defaults, so a pose exactly at the origin or with
        // identity rotation counts as no data.
        if (localPos != Vector3.zero && localRot != Quaternion.identity)
        {
            // The target is the controller position in world space through preTransform, plus the
            // anchor offset rotated by the controller's world rotation. The rotation composes the
            // same way with anchorOffsetRotation.
            Vector3 dst = (PlayerController.preTransform.TransformPoint(localPos) + (PlayerController.preTransform.rotation * localRot) * anchorOffsetPosition);
            Quaternion dstRot = ((PlayerController.preTransform.rotation * localRot) * anchorOffsetRotation);
            handRigidbody.MovePosition(dst);
            handRigidbody.MoveRotation(dstRot);
            // The held object follows the same target pose before the last pose is recorded.
            MoveGrabbedObject(dst, dstRot);
            lastPosition = transform.position;
            lastRotation = transform.rotation;
        }

        // Hover candidates are scored after the hand has moved, so distances use the new grip
        // position.
        UpdateClosestGrabbable();

        // Oculus reads the hand trigger. SteamVR touch mode reads the grip axis, and other OpenVR
        // input reads the trigger. If no branch applies, flex stays 0, which releases a held
        // object.
        float flex = 0;

        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            flex = OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, this.ovrController);
        }
        else if (SteamVRInput.TouchMode)
        {
            flex = SteamVRInput.GetAxis(SteamVRInput.TouchAxis.Grip, handType);
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            flex = SteamVRInput.GetTriggerValue(handType);
        }

        CheckForGrabOrRelease(flex);
    }

	/// <summary>
	/// Picks left-hand anchor offsets by substring of the controller name. The "vive" match
	/// excludes the exact Cosmos name, and unknown names return early, keeping the Awake offsets.
	/// The right hand gets the mirrored values.
	/// </summary>
	public static void OffsetHands(string controller)
	{
		Vector3 leftOffPos = Vector3.zero;
		Vector3 leftOffRot = Vector3.zero;
		if (controller.Contains("vive")
            && controller != "vive_cosmos_controller")
		{
			leftOffPos = new Vector3(0.0120f, -0.0034f, -0.0452f);
			leftOffRot = new Vector3(37.751f, -3.141f, 96.925f);
		}
		else if (controller.Contains("holographic"))
		{
			leftOffPos = new Vector3(0.0116f, -0.033f, -0.0634f);
			leftOffRot = new Vector3(26.797f, -0.784f, 93.846f);
		}
		else if (controller.Contains("hpmotioncontroller"))
		{
			leftOffPos = new Vector3(0.0074f, 0.0065f, -0.0634f);
			leftOffRot = new Vector3(27.6258f, 1.1856f, 104.8225f);
		}
		else if (controller.Contains("knuckles"))
		{
			leftOffPos = new Vector3(0.0100f, -0.0036f, -0.0628f);
			leftOffRot = new Vector3(35.779f, 5.661f, 93.02f);
		}
		else
		{
			return;
		}

		HandGrabbers[0].anchorOffsetPosition = leftOffPos;
		HandGrabbers[0].anchorOffsetRotation = Quaternion.Euler(leftOffRot);

		// Mirrors across the hand's YZ plane by negating position x and Euler y and z. The Vive
		// left values (0.0120, -0.0034, -0.0452) and (37.751, -3.141, 96.925) become (-0.0120,
		// -0.0034, -0.0452) and (37.751, 3.141, -96.925).
		leftOffPos.Scale(new Vector3(-1, 1, 1));
		leftOffRot.Scale(new Vector3(1, -1, -1));

		HandGrabbers[1].anchorOffsetPosition = leftOffPos;
		HandGrabbers[1].anchorOffsetRotation = Quaternion.Euler(leftOffRot);
	}

    void OnDestroy()
    {
        // Releasing on destroy lets the object and the network side see the release.
        if (grabbedObject != null)
        {
            GrabEnd();
        }
    }

    /// <summary>
    /// Adds one count per entering collider of a grabbable whose layer is in colliderLayerMask.
    /// TryGetValue leaves count at 0 for a new object, so the first entry stores 1.
    /// </summary>
    void OnTriggerEnter(Collider otherCollider)
    {
        HandGrabbable grabbable = otherCollider.GetComponentInParent<HandGrabbable>();
        if (grabbable == null || !colliderLayerMask.Contains(otherCollider.gameObject.layer))
        {
            return;
        }

        int count = 0;
        grabCandidates.TryGetValue(grabbable, out count);

        grabCandidates[grabbable] = count + 1;
    }

    void OnTriggerExit(Collider otherCollider)
    {
        var grabbable = otherCollider.GetComponentInParent<HandGrabbable>();
        if (grabbable == null)
        {
            return;
        }

        RemoveGrabCandidate(grabbable);
    }

    /// <summary>
    /// Decrements the count, and removes the entry once it would reach zero. forceClearAll removes
    /// the entry whatever its count, and objects not in the dictionary are ignored.
    /// </summary>
    protected void RemoveGrabCandidate(HandGrabbable grabbable, bool forceClearAll = false)
    {
        int count = 0;
        if (!grabCandidates.TryGetValue(grabbable, out count))
        {
            return;
        }

        if (count > 1 && !forceClearAll)
        {
            grabCandidates[grabbable] = count - 1;
            return;
        }

        grabCandidates.Remove(grabbable);
    }

    /// <summary>
    /// Scores every grab point collider of the allowed candidates by squared distance from the grip
    /// to the collider's closest point, and hovers the nearest one. An empty candidate set, or a
    /// controlled game system, clears the hover.
    /// </summary>
    protected void UpdateClosestGrabbable()
    {
        if (grabCandidates.Count <= 0)
        {
            SetClosestGrabbable(null, null);
            return;
        }

        var closestMagSq = float.MaxValue;
        HandGrabbable closestGrabbable = null;
        Collider closestGrabbableCollider = null;

        if (GameSystem.ControlledSystem == null)
        {
            foreach (var grabbable in grabCandidates.Keys)
            {
                // Off hand grabs also allow returning to original grabbers
                if (grabbable.IsGrabbed && !grabbable.AllowOffhandGrab)
                {
                    continue;
                }


                if (grabbable.Selectable.CanGrab)
                {
                    // With one candidate, one grab point and that object already hovered, the
                    // result cannot change, so the scoring is skipped.
                    if (grabCandidates.Count == 1 && grabbable.GrabPoints.Length == 1 && grabbable == prevClosestGrabbable)
                    {
                        return;
                    }

                    for (int i = 0; i < grabbable.GrabPoints.Length; ++i)
                    {
                        var collider = grabbable.GrabPoints[i];
                        // handle disabled colliders
                        if (collider == null)
                        {
                            continue;
                        }

                        var closestPoint = collider.ClosestPoint(gripTransform.position);
                        var grabbableMag = (gripTransform.position - closestPoint).sqrMagnitude;
                        if (grabbableMag < closestMagSq)
                        {
                            closestMagSq = grabbableMag;
                            closestGrabbable = grabbable;
                            closestGrabbableCollider = collider;
                        }
                    }
                }
            }
        }

        SetClosestGrabbable(closestGrabbable, closestGrabbableCollider);
    }

    /// <summary>
    /// On a change of object, the old target gets HoverEnd and the new one gets HoverBegin and a
    /// short vibration. If the new target is the object released within the last 4 frames, the
    /// vibration is skipped and lastGrabbedObject is cleared, so this happens once. The collider is
    /// updated even when the object is unchanged.
    /// </summary>
    protected void SetClosestGrabbable(HandGrabbable grabbable, Collider grabbableCollider)
    {
        if (prevClosestGrabbable != grabbable)
        {
            if (prevClosestGrabbable != null)
            {
                prevClosestGrabbable.HoverEnd(this);
            }

            closestGrabbable = grabbable;
            prevClosestGrabbable = grabbable;

            if (closestGrabbable != null)
            {
                closestGrabbable.HoverBegin(this);
                if (closestGrabbable == lastGrabbedObject && (Time.frameCount - lastReleasedFrame) <= 4)
                {
                    lastGrabbedObject = null;
                }
                else
                {
                    VibrationManager.Vibrate(handType, 0.3f, 19);
                }
            }
        }

        if (closestGrabbableCollider != grabbableCollider)
        {
            closestGrabbableCollider = grabbableCollider;
        }
    }

    /// <summary>
    /// Reacts only to threshold crossings. For example, prev 0.4 to 0.6 grabs, prev 0.6 to 0.3
    /// releases, and 0.5 to 0.4 does nothing.
    /// </summary>
    protected void CheckForGrabOrRelease(float flex)
    {
        if (flex >= grabBegin && prevFlex < grabBegin)
        {
            GrabBegin();
        }
        else if (flex <= grabEnd && prevFlex > grabEnd)
        {
            GrabEnd();
        }

        prevFlex = flex;
    }

    /// <summary>
    /// Needs a hover target. An object held by the other hand is released there first through
    /// OffhandGrabbed, and one carried by ObjectGrabber is released too. Then the hand mesh hides
    /// and the object is bound to this hand with its offsets.
    /// </summary>
    protected virtual void GrabBegin()
    {
        if (closestGrabbable != null)
        {
            meshContainer.SetActive(false);

            if (closestGrabbable.IsGrabbed)
            {
                closestGrabbable.GrabbedBy.OffhandGrabbed(closestGrabbable.gameObject);
            }

            if (closestGrabbable.gameObject == ObjectGrabber.carriedObject)
                ObjectGrabber.Instance.Release();

            grabbedObject = closestGrabbable;
            grabbedObject.GrabBegin(this, closestGrabbableCollider);
            lastGrabbedObject = grabbedObject;

            VibrationManager.Vibrate(handType, 0.22f, 19);

            lastPosition = transform.position;
            lastRotation = transform.rotation;
            UpdateGrabOffset();
            // Snapping objects are teleported into the grip at once instead of being moved by
            // physics.
            if (grabbedObject.SnapPosition || grabbedObject.SnapOrientation)
            {
                MoveGrabbedObject(lastPosition, lastRotation, true);
            }

            // Cable plugs skip network sync. A client sends its grab with the hand index plus one,
            // and a host makes other players release the object.
            if (grabbedObject.GetComponent<CablePlug>() == null)
            {
                if (NetworkPlayer.IsClientOnly)
                {
                    NetworkPlayer.Grab((int)handType + 1, grabbedObject.gameObject);
                    NetworkPlayer.SetFlexGrabbed(grabbedObject.gameObject, true);
                }
                else
                {
                    NetworkPlayer.ForceOthersToRelease(grabbedObject.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// With snapping, the offset is the grip's local pose, combined with the SnapOffset pose (x
    /// mirrored for the left hand). Without snapping, the current relative pose is expressed in
    /// hand space, so the object keeps where it was grabbed.
    /// </summary>
    protected virtual void UpdateGrabOffset()
    {
        if (grabbedObject.SnapPosition)
        {
            grabbedObjectPosOff = gripTransform.localPosition;
            if (grabbedObject.SnapOffset)
            {
                Vector3 posOff = grabbedObject.SnapOffset.position;
                if (HandType == HandType.Left)
                {
                    posOff.x = -posOff.x;
                }
                grabbedObjectPosOff += posOff;
            }
        }
        else
        {
            var off = grabbedObject.transform.position - transform.position;
            off = Quaternion.Inverse(transform.rotation) * off;
            grabbedObjectPosOff = off;
        }

        if (grabbedObject.SnapOrientation)
        {
            grabbedObjectRotOff = gripTransform.localRotation;
            if (grabbedObject.SnapOffset)
            {
                grabbedObjectRotOff = grabbedObject.SnapOffset.rotation * grabbedObjectRotOff;
            }
        }
        else
        {
            var rotOff = Quaternion.Inverse(transform.rotation) * grabbedObject.transform.rotation;
            grabbedObjectRotOff = rotOff;
        }
    }

    /// <summary>
    /// Runs either a distance pull or normal following. A pull lerps from the current position
    /// toward the hand plus the scaled center offset, using progress as the factor, so every call
    /// closes that fraction of the remaining gap. At 0.02 s of unscaled time, progress rises by
    /// 0.08 per call.
    /// </summary>
    protected virtual void MoveGrabbedObject(Vector3 pos, Quaternion rot, bool forceTeleport = false)
    {
        if (grabbedObject == null)
        {
            return;
        }

        var grabbedRigidbody = grabbedObject.GrabbedRigidbody;
        if (distanceGrabData.progress >= 0)
        {
            distanceGrabData.progress = Mathf.Min(distanceGrabData.progress + Time.unscaledDeltaTime * DISTANCE_GRAB_SPEED, 1);
            var centerOff = Vector3.Lerp(Vector3.Scale(distanceGrabData.centerOffset, distanceGrabData.scaleBegin), Vector3.Scale(distanceGrabData.centerOffset, distanceGrabData.scaleEnd), distanceGrabData.progress);
            var grabPos = Vector3.Lerp(grabbedRigidbody.transform.position, pos + centerOff, distanceGrabData.progress);
            var scaleTo = Vector3.Lerp(distanceGrabData.scaleBegin, distanceGrabData.scaleEnd, distanceGrabData.progress);
            float dist = Vector3.Distance(grabbedRigidbody.transform.position, pos);
            // The pull ends at progress 1 or when the pivot is within 0.02 units of the hand. It
            // then snaps to the final offset and scale.
            if (distanceGrabData.progress >= 1 || dist < 0.02f)
            {
                distanceGrabData.progress = -1;
                grabPos = pos + Vector3.Scale(distanceGrabData.centerOffset, distanceGrabData.scaleEnd);
                scaleTo = distanceGrabData.scaleEnd;
                // When the pull finishes, the offset is captured again at the final position, and
                // the object then follows the hand in the normal way below.
                grabbedRigidbody.transform.position = grabPos;
                UpdateGrabOffset();
                if (distanceGrabData.scaleBegin != distanceGrabData.scaleEnd)
                {
                    // Recreate cable plugs in order to scale their lead color length
                    CableSocket[] sockets = grabbedRigidbody.GetComponentsInChildren<CableSocket>();
                    foreach (CableSocket socket in sockets)
                    {
                        socket.RecreatePlug();
                    }
                }
            }
            // These writes also apply the final values on the completing call.
            grabbedRigidbody.transform.position = grabPos;
            grabbedRigidbody.transform.localScale = scaleTo;
            if (NetworkPlayer.IsClientOnly)
            {
                NetworkPlayer.SetGrabData((int)handType + 1, grabbedRigidbody.transform.position, grabbedRigidbody.transform.rotation, false);
            }
        }
        else
        {
            // The target is the hand pose composed with the stored offsets. Forced moves and
            // client-only players teleport the object. Otherwise it moves kinematically, or under
            // AltHandPhysics it is driven by velocities so it can collide.
            Vector3 dstPos = pos + rot * grabbedObjectPosOff;
            Quaternion dstRot = rot * grabbedObjectRotOff;

            if (NetworkPlayer.IsClientOnly)
            {
                NetworkPlayer.SetGrabData((int)handType + 1, dstPos, dstRot, false);
            }

            if (forceTeleport || NetworkPlayer.IsClientOnly)
            {
                grabbedRigidbody.transform.position = dstPos;
                grabbedRigidbody.transform.rotation = dstRot;
            }
            else
            {
                if (!Settings.AltHandPhysics)
                {
                    grabbedRigidbody.MovePosition(dstPos);
                    grabbedRigidbody.MoveRotation(dstRot);
                }
                else
                {
                    Vector3 dPos = (dstPos - grabbedRigidbody.position);
                    // The velocity covers the whole gap in one step. For example, 0.05 units at a
                    // 0.02 s step gives 2.5 units per second.
                    grabbedRigidbody.velocity = dPos / Time.deltaTime;

                    var rotDelta = Utils.RotationDelta(grabbedRigidbody.rotation, dstRot);
                    grabbedRigidbody.angularVelocity = rotDelta;

                    float deltaStrength = dPos.magnitude;
                    // Vibration strength is the gap divided by 0.24 times 0.6, so a 0.12 gap gives
                    // 0.3. The timer resets only when the gap drops to 0.08 or less, so gaps
                    // between 0.08 and 0.24 neither add to it nor clear it.
                    if (deltaStrength > 0.08f)
                    {
                        VibrationManager.Vibrate(handType, deltaStrength / STUCK_DISTANCE_TOLERANCE * 0.6f, 19);
                        if (deltaStrength > STUCK_DISTANCE_TOLERANCE)
                        {
                            stuckTimer += Time.fixedDeltaTime;
                            if (stuckTimer > STUCK_TIME_TOLERANCE)
                            {
                                stuckTimer = 0;
                                if (handController)
                                {
                                    handController.DelayCollidersToNextFlex(true);
                                }
                                GrabbableRelease(Vector3.zero, Vector3.zero);
                            }
                        }
                    }
                    else if (stuckTimer > 0)
                    {
                        stuckTimer = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Throws with the controller's world velocity, with the linear part scaled by 1.5. The object
    /// is captured before the release because GrabbableRelease nulls grabbedObject, and it is then
    /// trashed if it is the object marked for trashing.
    /// </summary>
    protected void GrabEnd()
    {
        if (grabbedObject != null)
        {
            var dstLinVel = Vector3.zero;
            var dstAngVel = Vector3.zero;

            if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
            {
                dstLinVel = parentTransform.TransformVector(OVRInput.GetLocalControllerVelocity(this.ovrController));

                var rotation = OVRInput.GetLocalControllerRotation(this.ovrController);
                var angVel = OVRInput.GetLocalControllerAngularVelocity(this.ovrController);
                dstAngVel = parentTransform.TransformVector(rotation * angVel);
            }
            else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
            {
                var device = SteamVRInput.GetController(handType);
                dstLinVel = parentTransform.TransformVector(device.velocity);
                dstAngVel = parentTransform.TransformVector(device.angularVelocity);
            }

            var trashing = grabbedObject.gameObject;
            GrabbableRelease(dstLinVel * 1.5f, dstAngVel);
            if (trashing == TrashItemButton.TrashingObject)
            {
                TrashItemButton.Trash();
            }
        }
    }

    public void ForceGrabEnd(HandGrabbable grabbable)
    {
        if (grabbedObject != null && grabbedObject == grabbable)
        {
            GrabEnd();
        }
    }

    /// <summary>
    /// Needs a held object, and each caller here checks for one. The network release goes out
    /// before the object's GrabEnd. Haptic strength is max(|v| / 2.5, 0.21) and frequency is
    /// min(strength × 100, 100): |v| 1.5 gives 0.6 and 60, and |v| 5 gives 2 and 100.
    /// </summary>
    protected void GrabbableRelease(Vector3 linearVelocity, Vector3 angularVelocity)
    {
        if (!meshContainer.activeSelf)
        {
            meshContainer.SetActive(true);
        }

        if (distanceGrabData.progress > -1)
        {
            distanceGrabData.progress = -1;
        }

        if (NetworkPlayer.IsClientOnly && grabbedObject.GetComponent<CablePlug>() == null)
        {
            NetworkPlayer.Release((int)HandType + 1, linearVelocity, angularVelocity);
            NetworkPlayer.SetFlexGrabbed(grabbedObject.GrabbedRigidbody.gameObject, false);
        }

        grabbedObject.GrabEnd(linearVelocity, angularVelocity);

        grabbedObject = null;

        float hapticStrength = Mathf.Max(linearVelocity.magnitude / 2.5f, 0.21f);
        int hapticFreq = Mathf.Min((int)(hapticStrength * 100), 100);

        lastReleasedFrame = Time.frameCount;

        VibrationManager.Vibrate(handType, hapticStrength, hapticFreq);
    }

    /// <summary>
    /// Clearing the candidates on disable leaves no stale hover targets after the volumes turn back
    /// on.
    /// </summary>
    protected virtual void SetGrabVolumeEnabled(bool enabled)
    {
        if (grabVolumeEnabled == enabled)
        {
            return;
        }
        grabVolumeEnabled = enabled;
        for (int i = 0; i < grabVolumes.Length; i++)
        {
            grabVolumes[i].enabled = grabVolumeEnabled;
        }
        if (!grabVolumeEnabled)
        {
            grabCandidates.Clear();
        }
    }

    /// <summary>
    /// The other hand calls this from GrabBegin. This hand drops the object with zero velocity, and
    /// hand colliders stay delayed until the next flex so they don't hit the object as it leaves.
    /// </summary>
    public virtual void OffhandGrabbed(GameObject gameObject)
    {
        if (grabbedObject != null && grabbedObject.gameObject == gameObject)
        {
            if (handController)
            {
                handController.DelayCollidersToNextFlex(true);
            }
            isOffhanding = true;
            GrabbableRelease(Vector3.zero, Vector3.zero);
        }
    }

	/// <summary>
	/// handType indexes HandGrabbers directly and starts a pull that scales the item from fromScale
	/// to toScale.
	/// </summary>
	public static void InventoryGrab(int handType, GameObject item, Vector3 fromScale, Vector3 toScale, Vector3 assetOffset)
	{
        var grabbable = item.GetComponentInChildren<HandGrabbable>();
        HandGrabbers[handType].DistanceGrab(grabbable, assetOffset, fromScale, toScale);
    }

    public static void OffsetInventoryItem(GameObject item)
    {
        Selectable selectable = item.GetComponent<Selectable>();
        if (selectable.customUiRotation)
        {
			// Rotates the item by the UI rotation relative to the grab rotation, both given as
			// Euler angles.
			Quaternion offset = Quaternion.Euler(selectable.uiRotation) * Quaternion.Inverse(Quaternion.Euler(selectable.grabRotation));
            item.transform.Rotate(offset.eulerAngles, Space.Self);
        }
	}

    /// <summary>
    /// Measures renderer bounds at unit scale and then restores the scale. The pivot offset from
    /// the bounds center is later multiplied by the scale, so the bounds center ends at the hand.
    /// Begin and end scales are equal, so nothing is resized.
    /// </summary>
    public void DistanceGrab(HandGrabbable grabbable)
    {
        var origScale = grabbable.transform.localScale;
        grabbable.transform.localScale = Vector3.one;
        var b = Utils.GetRendererBounds(grabbable.gameObject);
        grabbable.transform.localScale = origScale;

        var offset = grabbable.transform.position - b.center;
        DistanceGrab(grabbable, offset, grabbable.transform.localScale, grabbable.transform.localScale);
    }

    /// <summary>
    /// Sets up the pull, applies the start scale and hovers the first collider attached to the
    /// object's rigidbody. LINQ First throws if there is none. GrabBegin then grabs that hover
    /// target.
    /// </summary>
    public void DistanceGrab(HandGrabbable grabbable, Vector3 centerOffset, Vector3 scaleBegin, Vector3 scaleEnd)
    {
        distanceGrabData = new DistanceGrabData()
        {
            progress = 0,
            centerOffset = centerOffset,
            scaleBegin = scaleBegin,
            scaleEnd = scaleEnd
        };

        grabbable.transform.localScale = scaleBegin;

        var rigidbody = grabbable.GetComponent<Rigidbody>();
        Collider collider = grabbable.GetComponentsInChildren<Collider>().First(item => item.attachedRigidbody == rigidbody);
        SetClosestGrabbable(grabbable, collider);

        // A client starting more than 0.1 units from the object asks the network side to disable
        // close collision, within four times the bounds extents.
        if (NetworkPlayer.IsClientOnly && Vector3.Distance(transform.position, grabbable.GetComponent<Rigidbody>().worldCenterOfMass) > 0.1f)
        {
            var bounds = Utils.GetColliderBounds(collider.attachedRigidbody);
            NetworkPlayer.DisableCloseCollision(grabbable.gameObject, bounds.center, bounds.extents.magnitude * 4);
        }

        GrabBegin();
    }

    public static bool IsGrabbed(GameObject gameObject)
    {
        // Always false when VR is disabled.
        return PlayerVRSetup.VREnabled && ((HandGrabbers[0].grabbedObject &&
            HandGrabbers[0].grabbedObject.gameObject == gameObject) ||
            (HandGrabbers[1].grabbedObject &&
            HandGrabbers[1].grabbedObject.gameObject == gameObject));
    }

    /// <summary>
    /// Removes the object from both hands' candidates whatever its collider count.
    /// </summary>
    public static void ClearGrabCandidate(HandGrabbable handGrabbable)
    {
        for (int i = 0; i < HandGrabbers.Length; i++)
        {
            if (HandGrabbers[i] != null)
            {
                HandGrabbers[i].RemoveGrabCandidate(handGrabbable, true);
            }
        }
    }

    public static void StartTeleportModeCollision()
    {
        for (int i = 0; i < 2; i++)
        {
            if (HandGrabbers[i] != null && HandGrabbers[i].GrabbedObject != null)
            {
                // The coroutine runs on the hand, so it is tied to the hand's lifetime.
                HandGrabbers[i].StartCoroutine(HandGrabbers[i].GrabbedObject.StartTeleportModeCollision());
            }
        }
    }

    /// <summary>
    /// Held objects are kinematic and ignore hand collision unless AltHandPhysics is on, which
    /// matches the physics mode MoveGrabbedObject uses.
    /// </summary>
    public static void RefreshHandPhysicsMode()
    {
        for (int i = 0; i < 2; i++)
        {
            if (HandGrabbers[i] != null && HandGrabbers[i].GrabbedObject != null)
            {
                HandGrabbers[i].GrabbedObject.GrabbedRigidbody.isKinematic = !Settings.AltHandPhysics;
                HandGrabbers[i].GrabbedObject.IgnoreHandCollision(!Settings.AltHandPhysics);
            }
        }
    }
}
