/*
 * Lets male and female sockets plug into each other when a grabbed object's socket enters a
 * compatible female socket's trigger. Each frame a female socket picks its newest matching
 * collider, checks grab state, system availability and per-axis rotation, and marks that pair as
 * ready while showing a ghost copy of the male object at the snapped pose. Releasing the male
 * object asks NetworkPlayer to attach, and grabbing an attached male asks it to detach. Attach
 * snaps and parents the male object under the female socket, and Detach reverses it. Ready and
 * attached links are kept on both sockets through the property setters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

[RequireComponent(typeof(Rigidbody))]
public class Socket : MonoBehaviour
{
    /// <summary>
    /// Per-axis limit compared against each component of the rotation delta in Update, except on
    /// axes marked free.
    /// </summary>
    private const float ROTATION_TOLERANCE = 18f;

    // This static boolean allows us to send only one transfer message if there are multiple objects with sockets in the same hierarchy.
    private static bool stopBroadcast = false;

    public enum SocketType
    {
        Media,
        Power,
        AV,
        Controller,
        Custom
    }

    public enum Direction
    {
        X,
        Y,
        Z,
        NegativeX,
        NegativeY,
        NegativeZ
    }

    public SocketType socketType;
    public Direction direction = Direction.NegativeY;
    public string typeData;
    public bool isFemale;

    public bool freeRotationX;
    public bool freeRotationY;
    public bool freeRotationZ;

    public GameSystem gameSystem;
    public GameMedium gameMedium;

    private bool animateAttachment = true;

    // Private cached variables ----------------------------------------------------
    private int freeRotationMask = 0;
    private Socket readySocket;
    private List<Collider> matchingColliders = new List<Collider>();
    private List<Collider> attachedColliders = new List<Collider>();
    private Transform attachedColliderCopy;
    private Transform ghost;
    private GameObject _ownerObject;

    /// <summary>
    /// Filled lazily: the game system's object if there is one, otherwise the medium's. Unity's
    /// overloaded `!` makes a destroyed cached object count as empty, so it is looked up again.
    /// </summary>
    GameObject OwnerObject
    {
        get
        {
            if (!_ownerObject)
                _ownerObject = gameSystem?.gameObject ?? gameMedium?.gameObject;

            return _ownerObject;
        }
    }

    // Tracked by colliders.
    private Selectable lastSelectable;
    private Collider _lastMatchingCollider;
    /// <summary>
    /// Setting this also caches the Selectable above the collider, so Update can test grab state
    /// without searching again.
    /// </summary>
    private Collider LastMatchingCollider
    {
        get { return _lastMatchingCollider; }
        set
        {
            _lastMatchingCollider = value;

            if (_lastMatchingCollider != null)
            {
                lastSelectable = LastMatchingCollider.GetComponentInParent<Selectable>();
            }
            else
            {
                lastSelectable = null;
            }
        }
    }

    // Tracked by attachment
    private Selectable attachedSelectable;
    private Socket _attachedSocket;
    private Socket AttachedSocket
    {
        // On a female socket, a non-null value also points the male socket back at this one,
        // records the male's Selectable and triggers the system's insert state. Clearing it
        // unlinks the male first. Setting any value drops the ready pairing.
        set
        {
            if (value != null)
            {
                if (isFemale)
                {
                    value.AttachedSocket = this; // Set the parent of this connection to the male socket.

                    attachedSelectable = value.OwnerObject.GetComponent<Selectable>();

                    if (gameSystem != null && gameSystem.GetComponent(out GameSystemState state))
                        state.Insert(animateAttachment);
                }

                ReadyCollider = null;
            }
            else
            {
                if (isFemale && _attachedSocket != null)
                {
                    _attachedSocket.AttachedSocket = null;

                    attachedSelectable = null;
                }
            }

            _attachedSocket = value;
        }
        get { return _attachedSocket; }
    }
    // Use this to determine whether a male socket in this system is plugged in.
    public bool IsAvailable { get { return AttachedSocket == null; } }

    // Tracked by readying for a connection
    private Collider readyCollider;
    /// <summary>
    /// Only acts when the value changes. The previous partner's back-link is always cleared, so at
    /// most one pair is ready at a time. Clearing removes the ghost from SelectableManager and
    /// strips it. Setting a new collider links both sockets and rebuilds the ghost, but only when
    /// the collider's transform differs from the old one.
    /// </summary>
    public Collider ReadyCollider
    {
        set
        {
            if (value != readyCollider)
            {
                if (readySocket != null)
                {
                    // Unready the other socket.
                    readySocket.readySocket = null;
                }

                if (value == null)
                {
                    // Make sure the ready collider isn't ignoring its ghost from earlier

                    if (readyCollider != null)
                    {
                        SelectableManager.RemoveSocket(ghost.gameObject);
                    }

                    readySocket = null;

                    ClearGhost();
                }
                else
                {
                    readySocket = value.GetComponentInParent<Socket>();
                    readySocket.readySocket = this;
                    
                    // Make sure the ready collider ignores its ghost

                    if (readyCollider == null || readyCollider.transform != value.transform)
                    {
                        SetGhost();
                        SelectableManager.AddSocket(ghost.gameObject);
                    }
                }

                readyCollider = value;
            }
        }
        get { return readyCollider; }
    }

    private void Awake()
    {
        // Male sockets take their medium from a parent GameMedium, and Start reads its media
        // string through it.
        if (!isFemale)
            gameMedium = GetComponentInParent<GameMedium>();
    }

    /// <summary>
    /// Runs as a coroutine so a male socket can wait for its medium type to be set before it is
    /// used for matching.
    /// </summary>
    private IEnumerator Start()
    {
        SetSocketLayer();

        if (freeRotationX) freeRotationMask |= 1 << 0;
        if (freeRotationY) freeRotationMask |= 1 << 1;
        if (freeRotationZ) freeRotationMask |= 1 << 2;
        
        // Initialize available connection hint

        if (isFemale)
        {
            // The hint object starts inactive. It hangs under the nearest Rigidbody above this
            // socket's parent, so it moves with the female body.
            ghost = new GameObject("ghost_socket_hint").transform;
            ghost.gameObject.SetActive(false);
            ghost.parent = transform.parent.GetComponentInParent<Rigidbody>().transform;
            ghost.localPosition = Vector3.zero;
            ghost.localRotation = Quaternion.identity;
            ghost.localScale = Vector3.one;
        }
        else
        {
            // Get the socket's medium type
            typeData = gameMedium.game.media;
            // Waits one frame at a time while the media string is empty or "Generic".
            // OnTriggerEnter compares typeData, so a male socket can't match until this loop ends.
            while (string.IsNullOrEmpty(typeData) || typeData == "Generic")
            {
                yield return null;
                typeData = gameMedium.game.media;
            }
        }
    }

    private void Update()
    {
        // Only female sockets drive readiness. Male sockets only hold their link state.
        if (isFemale)
        {
            if (matchingColliders.Count > 0)
            {
                // Colliders destroyed while inside the trigger never raise OnTriggerExit, so they
                // are purged here and the newest remaining one is used.
                matchingColliders.RemoveAll(item => item == null);

                if (matchingColliders.Count > 0 && LastMatchingCollider == null)
                {
                    LastMatchingCollider = matchingColliders[^1];
                }
            }

            // Stays true unless every readiness check below passes, in which case the ready
            // pairing is cleared at the end.
            bool trackAvailableSockets = true;
            if (IsAvailable && LastMatchingCollider != null)
            {
                // If the cached closest trigger is currently being grabbed
                if (lastSelectable.gameObject == ObjectGrabber.carriedObject || HandGrabber.IsGrabbed(lastSelectable.gameObject))
                {
                    // Socket is available if it is standalone, or is within a system that has a free socket.
                    if (gameSystem == null || gameSystem.IsSocketAvailable)
                    {
                        // The rotation difference is expressed in this socket's local frame, so
                        // its components line up with the freeRotation axes.
                        Vector3 deltaRotation = Quaternion.Inverse(transform.rotation) * Utils.RotationDelta(LastMatchingCollider.transform.rotation, transform.rotation);
                        bool attachable = true;
                        for (int i = 0; i < 3; i++)
                        {
                            // An object carried by ObjectGrabber skips the angle check, because
                            // its rotation is overridden to match this socket below.
                            if (lastSelectable.gameObject != ObjectGrabber.carriedObject
                                && ((freeRotationMask & (1 << i)) == 0)
                                && Mathf.Abs(deltaRotation[i]) > ROTATION_TOLERANCE)
                            {
                                attachable = false;
                            }
                        }

                        if (attachable)
                        {
                            trackAvailableSockets = false;

                            ReadyCollider = LastMatchingCollider;

                            if (lastSelectable.gameObject == ObjectGrabber.carriedObject)
                            {
                                // Turns the carried object so its male socket lines up with this
                                // socket's rotation.
                                ObjectGrabber.SetRotationOverrideOffset(transform.rotation * Quaternion.Inverse(readySocket.transform.rotation));
                            }
                        }
                    }
                }
            }

            if (trackAvailableSockets)
            {
                ReadyCollider = null;
            }

            // While an attached male sits in a system with no free socket, it can't be grabbed.
            if (attachedSelectable != null && gameSystem != null)
                attachedSelectable.CanGrab = gameSystem.IsSocketAvailable;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Male sockets only record matches while they are attached.
        if (!isFemale && IsAvailable)
            return;

        Socket otherSocket = other.GetComponentInParent<Socket>();
        // Sockets match only when both the socket type and the typeData string are equal.
        if (otherSocket != null && otherSocket.socketType == socketType && otherSocket.typeData.Equals(typeData))
        {
            if (!matchingColliders.Contains(other))
            {
                matchingColliders.Add(other);
                LastMatchingCollider = other;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Only female sockets keep their match list up to date as colliders leave.
        if (!isFemale)
            return;

        if (matchingColliders.Contains(other))
        {
            matchingColliders.Remove(other);

            if (matchingColliders.Count > 0)
            {
                LastMatchingCollider = matchingColliders[^1];
            }
            else
            {
                LastMatchingCollider = null;
            }
        }
    }

    /// <summary>
    /// Called through BroadcastMessage, so StopBroadcast lets only the first socket in the grabbed
    /// hierarchy act.
    /// </summary>
    public void OnReleased_Message(HandType handType)
    {
        if (StopBroadcast())
            return;

        if (!isFemale && readySocket != null)
        {
            // A male socket that is ready at release asks the network to attach its owner to the
            // female owner.
            NetworkPlayer.AttachMedium(readySocket.OwnerObject, OwnerObject, true);
        }
    }

    public void OnGrabbed_Message(HandType handType)
    {
        if (StopBroadcast())
            return;

        // Grabbing an attached male socket asks the network to detach it from the female owner.
        if (!isFemale && !IsAvailable)
        {
            NetworkPlayer.AttachMedium(AttachedSocket.OwnerObject, null, false);
        }
    }

    /// <summary>
    /// Needs readySocket to be set first, either by the ReadyCollider pairing or by ManualAttach.
    /// </summary>
    private void Attach()
    {
        Transform maleSelectable = readySocket.GetComponentInParent<Selectable>().transform;

        // Snap male socket object to female socket object and move it back.

        maleSelectable.GetComponent<Rigidbody>().isKinematic = true;
        if (maleSelectable.GetComponent(out FlexNetworkTransform flexNetworkTransform))
            flexNetworkTransform.enabled = false;

        // A temporary anchor at the male socket's pose carries the male object. Moving the anchor
        // onto this socket puts the male socket exactly on the female socket while keeping the
        // object's offset from its own socket.
        Transform anchor = new GameObject("anchor").transform;
        anchor.position = readySocket.transform.position;
        anchor.rotation = readySocket.transform.rotation;

        maleSelectable.parent = anchor;

        anchor.position = transform.position;
        anchor.rotation = transform.rotation;

        maleSelectable.parent = transform;

        Destroy(anchor.gameObject);

        // Attach the male socket's colliders to the parent as colliders

        attachedColliderCopy = new GameObject("attached_colliders").transform;
        attachedColliderCopy.localScale = maleSelectable.lossyScale;
        attachedColliderCopy.parent = transform.parent;
        attachedColliderCopy.position = maleSelectable.position;
        attachedColliderCopy.rotation = maleSelectable.rotation;

        Utils.CloneComponentHierarchy<Collider>(maleSelectable.transform, attachedColliderCopy);

        foreach (Transform tr in attachedColliderCopy.GetComponentsInChildren<Transform>(true))
            tr.gameObject.layer = LayerDatabase.Instance.GhostSocketColliders;

        attachedColliders.Clear();
        // Only colliders that were enabled and solid are turned into triggers and remembered, so
        // Detach restores exactly those.
        foreach (var coll in maleSelectable.gameObject.GetComponentsInChildren<Collider>())
            if (coll.enabled && !coll.isTrigger)
            {
                coll.isTrigger = true;
                attachedColliders.Add(coll);
            }

        // Runs after the colliders are set up. The setter links both sockets and starts the insert
        // state using animateAttachment.
        AttachedSocket = readySocket;

        // Hand the attached medium to the game system, if the socket belongs to one

        if (gameSystem != null)
            gameSystem.GameMedium = AttachedSocket.gameMedium;
        
        HandGrabbable handGrabbable = GetComponentInParent<HandGrabbable>();
        if (handGrabbable != null)
        {
            if (handGrabbable.IsGrabbed)
            {
                // If the female object is held while it attaches, the hand stops colliding with
                // it.
                handGrabbable.IgnoreHandCollision(true);
            }
        }
    }

    /// <summary>
    /// Attaches without the readiness checks. The animate flag only affects this attach and goes
    /// back to true afterwards.
    /// </summary>
    public void ManualAttach(Socket otherSocket, bool animate = false)
    {
        readySocket = otherSocket;
        animateAttachment = animate;
        Attach();
        animateAttachment = true;
    }

    public void Detach()
    {
        GameObject maleObject = AttachedSocket.GetComponentInParent<Selectable>().gameObject;

        // Revert the male object the same way it was attached

        // For the rigid body amongst other things, I need the ability to enable this object for only me on the isServer side.
        if ((Settings.AltHandPhysics || !HandGrabber.IsGrabbed(maleObject)) && NetworkServer.active)
        {
            maleObject.GetComponent<Rigidbody>().isKinematic = false;
        }
        
        if (maleObject.GetComponent(out FlexNetworkTransform flexNetworkTransform))
            flexNetworkTransform.enabled = true;
        maleObject.transform.parent = null;

        if (attachedColliderCopy != null)
        {
            Destroy(attachedColliderCopy.gameObject);
            attachedColliderCopy = null;
        }

        foreach (var coll in attachedColliders)
            coll.isTrigger = false;
        attachedColliders.Clear();

        // Clears the male's link before this one's, since this setter needs _attachedSocket to
        // find the male.
        AttachedSocket.AttachedSocket = null;
        AttachedSocket = null;

        // Remove the game system if the male plug was removed.

        if (gameSystem != null)
        {
            // Stops the system's spindle and removes its state before the medium reference is
            // dropped.
            gameSystem.SystemState.CancelSpindle();
            gameSystem.SystemState.Remove();

            gameSystem.GameMedium = null;
        }
    }

    /// <summary>
    /// Uses the same anchor steps as Attach, on the ghost instead of the male object, then returns
    /// the ghost to its parent with its snapped world pose. Renderers and mesh filters are then
    /// copied from the male object.
    /// </summary>
    private void SetGhost()
    {
        // Find detached object transform

        Transform ghostChild = readySocket.GetComponentInParent<Selectable>().transform;

        // Copy the properties and transform of the child to the ghost object

        Transform ghostParent = ghost.parent;

        Transform anchor = new GameObject("anchor_child").transform;
        anchor.position = readySocket.transform.position;
        anchor.rotation = readySocket.transform.rotation;

        ghost.parent = null;
        // The ghost is detached from its parent first so it can take the male object's world scale
        // and pose directly.
        ghost.localScale = ghostChild.lossyScale;
        ghost.position = ghostChild.position;
        ghost.rotation = ghostChild.rotation;
        ghost.parent = anchor;

        anchor.position = transform.position;
        anchor.rotation = transform.rotation;

        ghost.parent = ghostParent;

        Destroy(anchor.gameObject);
        
        Utils.CloneComponentHierarchy<Renderer>(ghostChild, ghost);
        Utils.CloneComponentHierarchy<MeshFilter>(ghostChild, ghost);
    }
    
    /// <summary>
    /// Destroy is deferred until the end of the frame, so child indices stay valid while this loop
    /// runs.
    /// </summary>
    private void ClearGhost()
    {
        // Destroy all objects and components copied to the ghost in addition to transforms
        
        for (int i = 0; i < ghost.childCount; i++)
            Destroy(ghost.GetChild(i).gameObject);
        
        foreach (var thisComponent in ghost.GetComponents<Component>())
        {
            if (thisComponent is Transform)
                continue;

            Destroy(thisComponent);
        }
    }

    private void SetSocketLayer()
    {
        // A female socket sets only its own object's layer. A male socket sets its whole
        // hierarchy, including inactive children.
        int normalLayer = isFemale ? LayerDatabase.Instance.SocketFemale : LayerDatabase.Instance.SocketMale;

        if (isFemale)
        {
            gameObject.layer = normalLayer;
        }
        else
        {
            foreach (var tr in GetComponentsInChildren<Transform>(true))
                tr.gameObject.layer = normalLayer;
        }
    }

    /// <summary>
    /// Resets the one-shot flag before broadcasting, so the first socket handler to run gets
    /// through.
    /// </summary>
    public static void OnGrabbedMessage(GameObject gameObject, HandType handType = HandType.UNDEFINED)
    {
        stopBroadcast = false;
        gameObject.BroadcastMessage("OnGrabbed_Message", handType, SendMessageOptions.DontRequireReceiver);
    }

    public static void OnReleasedMessage(GameObject gameObject, HandType handType = HandType.UNDEFINED)
    {
        stopBroadcast = false;
        gameObject.BroadcastMessage("OnReleased_Message", handType, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Returns the previous flag and then sets it. The first call after a reset returns false and
    /// later calls return true.
    /// </summary>
    public static bool StopBroadcast()
    {
        bool val = stopBroadcast;
        stopBroadcast = true;
        return val;
    }
}
