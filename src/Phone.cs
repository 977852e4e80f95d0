/*
 * Networked telephone whose handset hangs from the base on an Obi rope and whose hook state is
 * owned by the server through SyncVars. Init builds the cable once, whether Start or OnStartClient
 * reaches it first, by pinning the rope ends to the base and handset while the handset sits at its
 * docked pose. Each frame Update compares local grab and hover state with what it saw before and
 * sends CmdAttach to dock or lift the handset. While off hook, the server counts playTime to
 * choose between dial tone and off-hook tone, and every peer plays that sound only when the
 * handset is near the player's head.
 */
using Mirror;
using Obi;
using UnityEngine;

public class Phone : NetworkBehaviour
{
    public GameObject phone;
    public GameObject handset;
    public GameObject socketHint;
    public ObiRope cable;
    public BoxCollider socket;
    public AudioSource audioSource;
    public AudioSource handsetAudioSource;
    public AudioClip dialTone;
    public AudioClip offHookTone;
    public AudioClip insert;
    public AudioClip remove;

    Rigidbody handsetRigidbody;

    bool inited;
    bool lateDestroy;

    /// <summary>
    /// Grab state from the last frame; Update only acts when it changes.
    /// </summary>
    bool isHoldingHandset;
    /// <summary>
    /// True while the handset's rigidbody is inside the base's trigger.
    /// </summary>
    bool isHovering;
    /// <summary>
    /// Held and hovering together; it drives the socket highlight and docks the handset when it is
    /// released.
    /// </summary>
    bool canAttach;

    /// <summary>
    /// Seconds since the handset was lifted; it only advances on the server.
    /// </summary>
    float playTime;
    /// <summary>
    /// Only set on client-only peers: the FlexNetworkTransform that moves the base.
    /// </summary>
    FlexNetworkTransform phoneFlex;

    /// <summary>
    /// Written by CmdAttach on the server, or locally in Init when the base has no rigidbody.
    /// </summary>
    [SyncVar]
    bool onHook;

    [SyncVar]
    bool useDialTone = true;

    void Start()
    {
        Init();
    }

    void Init()
    {
        // Start and OnStartClient both call Init, so this guard runs the setup just once.
        if (inited)
            return;
        inited = true;

        // Without a rigidbody on the base no cable is built; the phone counts as on hook and
        // OnStartClient removes this component.
        if (phone.GetComponent<Rigidbody>() == null)
        {
            lateDestroy = true;
            onHook = true;
            return;
        }

        handsetRigidbody = handset.GetComponent<Rigidbody>();

        Vector3 pos = handset.transform.position;
        Quaternion rot = handset.transform.rotation;

        // The handset is moved to the socket hint while the handles capture particle positions,
        // then its real pose is restored below.
        handset.transform.position = socketHint.transform.position;
        handset.transform.rotation = socketHint.transform.rotation;

        cable.gameObject.SetActive(true);
        // Reuses any solver already in the scene, otherwise instantiates the CableContainer prefab
        // from Resources.
        cable.Solver = FindObjectOfType<ObiSolver>() ?? Instantiate(Resources.Load<GameObject>("CableContainer")).GetComponent<ObiSolver>();

        var phoneHandle = phone.AddComponent<ObiParticleHandle>();
        var handsetHandle = handset.AddComponent<ObiParticleHandle>();

        phoneHandle.Actor = cable;
        handsetHandle.Actor = cable;
        phoneHandle.fixOrientations = true;
        handsetHandle.fixOrientations = true;

        // Two particles are pinned at each end: 0 and 1 to the base, and the last two (29 and 28
        // when 30 are used) to the handset.
        phoneHandle.AddParticle(0, cable.GetParticlePosition(0), Quaternion.identity, cable.invMasses[0]);
        phoneHandle.AddParticle(1, cable.GetParticlePosition(1), Quaternion.identity, cable.invMasses[1]);
        handsetHandle.AddParticle(cable.UsedParticles - 1, cable.GetParticlePosition(cable.UsedParticles - 1), Quaternion.identity, cable.invMasses[cable.UsedParticles - 1]);
        handsetHandle.AddParticle(cable.UsedParticles - 2, cable.GetParticlePosition(cable.UsedParticles - 2), Quaternion.identity, cable.invMasses[cable.UsedParticles - 2]);

        handset.transform.position = pos;
        handset.transform.rotation = rot;

        // Moves the cable up to its grandparent so it no longer inherits its current parent's
        // transform.
        cable.transform.SetParent(cable.transform.parent.parent);

        var phoneTrigger = phone.AddComponent<OnTriggerListener>();
        phoneTrigger.onTriggerEnterDelegate += OnTriggerEnter;
        phoneTrigger.onTriggerExitDelegate += OnTriggerExit;

        // Client-only peers remember the base's FlexNetworkTransform so Update can clear its grab
        // flag once the phone is docked.
        if (isClientOnly)
        {
            foreach (var flex in GetComponents<FlexNetworkTransform>())
            {
                if (flex.TargetTransform == phone.transform)
                    phoneFlex = flex;
            }
        }
    }

    public override void OnStartClient()
    {
        Init();

        if (lateDestroy)
        {
            DestroyImmediate(this);
            return;
        }

        // On the host, a handset already inside the socket box at start is docked silently.
        if (isServer)
        {
            foreach (var collider in Physics.OverlapBox(
                socket.bounds.center,
                socket.bounds.extents,
                socket.transform.rotation,
                1 << LayerDatabase.Instance.SocketMale,
                QueryTriggerInteraction.Collide
            ))
            {
                if (collider.attachedRigidbody.gameObject == handset)
                {
                    CmdAttach(true, false);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// ignoreAuthority lets any client call this. Docking snaps the handset to the hint and stops
    /// it. Lifting resets playTime only when it was on hook, so the dial tone restarts once for
    /// each pickup.
    /// </summary>
    [Command(ignoreAuthority = true)]
    void CmdAttach(bool attached, bool playSound)
    {
        if (attached)
        {
            onHook = true;
            handset.transform.position = socketHint.transform.position;
            handset.transform.rotation = socketHint.transform.rotation;

            handsetRigidbody.velocity = Vector3.zero;
            handsetRigidbody.angularVelocity = Vector3.zero;
        }
        else
        {
            if (onHook)
            {
                playTime = 0;
                onHook = false;
            }
        }

        if (playSound)
            RpcAttachedPlaySound(attached);
    }

    [ClientRpc]
    void RpcAttachedPlaySound(bool attached)
    {
        audioSource.PlayOneShot(attached ? insert : remove);
    }

    void Update()
    {
        if (handset == null)
            return;

        // Either grabber holding the handset counts as holding.
        bool holding = ObjectGrabber.carriedObject == handset || HandGrabber.IsGrabbed(handset);
        // Releasing over the socket docks with a sound; picking up while on hook lifts with a
        // sound.
        if (isHoldingHandset != holding)
        {
            isHoldingHandset = holding;
            if (!isHoldingHandset && canAttach)
                CmdAttach(true, true);
            else if (isHoldingHandset && onHook)
                CmdAttach(false, true);
        }

        bool canHover = isHovering && isHoldingHandset;
        // The socket hint is registered with SelectableManager only while a docking is possible.
        if (canAttach != canHover)
        {
            canAttach = canHover;
            if (canAttach)
                SelectableManager.AddSocket(socketHint);
            else
                SelectableManager.RemoveSocket(socketHint);
        }

        // Silences the handset as soon as it is docked.
        if (onHook && handsetAudioSource.isPlaying)
            handsetAudioSource.Stop();

        if (!onHook)
        {
            // use playTime on server to determine dial tone playing
            if (isServer)
            {
                // With a 3 s dial tone, useDialTone stays true for the first 3 s off hook, then
                // the looping off-hook tone takes over; clients read the synced flag.
                playTime += Time.deltaTime;
                useDialTone = (playTime < dialTone.length);
            }

            if (useDialTone)
            {
                if (handsetAudioSource.clip != dialTone)
                {
                    handsetAudioSource.clip = dialTone;
                    handsetAudioSource.loop = false;
                }
            }
            else
            {
                // play off hook tone
                if (handsetAudioSource.clip != offHookTone)
                {
                    handsetAudioSource.clip = offHookTone;
                    handsetAudioSource.loop = true;
                }
            }

            // Plays only within 0.345 units of the player camera, and pauses otherwise, so coming
            // back resumes the clip where it stopped.
            bool playDial = Vector3.Distance(handsetAudioSource.transform.position, PlayerVRSetup.PlayerCamera.transform.position) < 0.345f;
            if (handsetAudioSource.isPlaying != playDial)
            {
                if (playDial)
                    handsetAudioSource.Play();
                else
                    handsetAudioSource.Pause();
            }
        }
        else
        {
            // release the phone's flex transform once it is no longer held by hand
            if (isClientOnly)
            {
                if (phoneFlex && phoneFlex.isGrabbed)
                {
                    // Clears the flag only when no hand holds the base.
                    if (!HandGrabber.IsGrabbed(phone))
                        phoneFlex.isGrabbed = false;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null && other.attachedRigidbody.gameObject == handset)
            isHovering = true;
    }

    void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody != null && other.attachedRigidbody.gameObject == handset)
        {
            isHovering = false;

            // The server lifts the handset without sound when it leaves the trigger while docked.
            if (isServer)
            {
                if (onHook)
                    CmdAttach(false, false);
            }
        }
    }
}
