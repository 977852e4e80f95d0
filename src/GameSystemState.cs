/*
 * Drives a console model's power, lid, reset and media-insertion animations through one Animator
 * and mirrors the power and lid changes over the network with Mirror commands and RPCs. Awake
 * swaps placeholder clips for the configured ones and caches parameter hashes. Every frame, Update
 * reads each layer's current state to derive the on, open, opening, closing and inserted flags,
 * and the trigger methods use those flags as guards. Power and Open requests go from any client
 * through a Command to the server, which broadcasts an RPC. Powering on closes the lid and spins
 * the disc spindle up; powering off eases it down.
 */
using System.Collections;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class GameSystemState : NetworkBehaviour
{

    /// <summary>
    /// Top spin speed, applied as degrees of rotation per frame rather than per second.
    /// </summary>
    private const float SPINDLE_MAX_VELOCITY = 40f;

    // Animation Clips
    [SerializeField]
    public AnimationClip onAnimation, offAnimation, resetAnimation, openAnimation, closeAnimation, insertAnimation, removeAnimation;

    // LEDs
    [Space]
    [SerializeField]
    public GameObject powerIndicatorObject;
    public Renderer powerEmissiveRenderer;

    // Components
    [System.NonSerialized]
    public GameSystem gameSystem;

    private Animator animator;

    private GameSystemSFX gameSystemSFX;

    // Disc Spindle
    [Space]
    [SerializeField]
    public GameObject discSpindle;
    private Vector3 spindleAxis = Vector3.forward;

    /// <summary>
    /// When set, the lid refuses to close without media.
    /// </summary>
    [Space]
    public bool needsMediatoClose = false;
    /// <summary>
    /// Also plays the eject-button sound when the lid closes, not only when it opens.
    /// </summary>
    public bool buttonSoundOnClose = false;

    /// <summary>
    /// True only while media is fully inserted and the lid fully open; Update recomputes it.
    /// </summary>
    public bool IsSocketAvailable
    {
        get => _isSocketAvailable;
        private set => _isSocketAvailable = value;
    }

    // State
    private bool wasOn;
    private bool isOn;
    /// <summary>
    /// These initial values hold until the first Update recomputes them; starting open means no
    /// skip trigger fires on the first frame if the lid is already open.
    /// </summary>
    private bool isOpen = true;
    private bool isOpening;
    private bool isClosing;
    private bool isInserted = true;

    /// <summary>
    /// Runs between 0 and 1 while the spindle eases; 1 means stopped and 0 means full speed.
    /// </summary>
    private float spindleEasing;
    /// <summary>
    /// Sign sets the easing direction: positive spins up, negative spins down, and 0 means idle.
    /// </summary>
    private int spindleAcceleration = 0;
    private float spindleVelocity = 0;
    private Quaternion initialSpindleRotation;

    private bool _isSocketAvailable;

    AnimatorStateInfo powerState, lidState, insertionState;

    /// <summary>
    /// Animator parameter hashes, one per State name. Indexing by Layer also reaches State names:
    /// Layer.Power (0) gives "On" and Layer.Lid (3) gives "Open".
    /// </summary>
    int[] animatorIDs;

    public bool IsOn => isOn;
    public bool HasMedia => gameSystem.GameMedium != null;


    #region Animator States
    /// <summary>
    /// Values are animator layer indices passed to GetCurrentAnimatorStateInfo.
    /// </summary>
    private enum Layer
    {
        Power = 0,
        Reset = 1,
        Remove = 2,
        Lid = 3,
        Insertion = 4
    };

    /// <summary>
    /// Names must match the animator's state and parameter names, because their hashes are compared
    /// and set.
    /// </summary>
    private enum State
    {
        On = 0,
        Off = 1,
        Reset = 2,
        Open = 3,
        Remove = 4,
        Insert = 5,
        RemoveSkip = 6,
        InsertSkip = 7,
        Idle = 8
    };
    #endregion

    void Awake()
    {
        // Grab AnimatorController and create override for overriding animations.
        animator = GetComponentInChildren<Animator>() ?? gameObject.AddComponent<Animator>();

        // The base controller's placeholder clips are replaced by this object's serialized clips
        // through an override controller.
        AnimatorOverrideController aoc = new AnimatorOverrideController(Resources.Load<RuntimeAnimatorController>("Animations/GameSystemState/GameSystemAnimator"));
        aoc.name = "Override";

        aoc["On_Empty"] = onAnimation;
        aoc["Off_Empty"] = offAnimation;
        aoc["Reset_Empty"] = resetAnimation;
        aoc["Remove_Empty"] = removeAnimation;
        aoc["Open_Empty"] = openAnimation;
        aoc["Close_Empty"] = closeAnimation;
        aoc["Insert_Empty"] = insertAnimation;

        animator.runtimeAnimatorController = aoc;

        // The loop reads names by value 0..n-1, so State values must stay contiguous from 0.
        animatorIDs = new int[System.Enum.GetValues(typeof(State)).Length];

        for (int i = 0; i < animatorIDs.Length; i++)
        {            
            animatorIDs[i] = Animator.StringToHash(System.Enum.GetName(typeof(State), i));
        }

        // Kept so that CancelSpindle can restore the spindle's rest pose.
        if (discSpindle)
        {
            // disc holder
            initialSpindleRotation = discSpindle.transform.localRotation;
        }

        gameSystemSFX = GetComponent<GameSystemSFX>() ?? gameObject.AddComponent<GameSystemSFX>();
        
        // If the animator is enabled by default, it will pop the animator into place. This means we need to start it disabled (before NetworkIdentity is applied to the parent) so that it interpolates from its start position.
        gameObject.SetActive(false);
        gameObject.AddComponent<NetworkAnimator>().animator = animator;
        // Refreshes the identity's behaviour cache so it includes the NetworkAnimator added just
        // above.
        netIdentity.CreateNetworkBehavioursCache();
        gameObject.SetActive(true);
    }

    void Start()
    {
        SetPowerLight(isOn);
        wasOn = isOn;

        // On the server, a lid that needs media but has none is opened. isOpen is cleared first so
        // the next Update sees the lid open up and fires RemoveSkip.
        if (isServer && needsMediatoClose && !HasMedia)
        {
            isOpen = false;
            animator.SetBool(animatorIDs[(int)Layer.Lid], true);
        }
    }


    void Update()
    {
        powerState = animator.GetCurrentAnimatorStateInfo((int)Layer.Power);
        lidState = animator.GetCurrentAnimatorStateInfo((int)Layer.Lid);
        insertionState = animator.GetCurrentAnimatorStateInfo((int)Layer.Insertion);

        // Power is read back from the Power layer's current state, not from the calls that
        // requested it.
        isOn = powerState.shortNameHash == animatorIDs[(int)State.On];
        if (isOn != wasOn)
        {
            SetPowerLight(isOn);

            wasOn = isOn;
        }

        bool wasOpen = isOpen;

        isOpen = false;
        isOpening = false;
        isClosing = false;
        // Without lid clips, the lid counts as always open. In the Open state it is opening until
        // normalizedTime reaches 1; in any other state it is closing while the close clip runs.
        // For example, Open at 0.4 is opening, not open.
        if (openAnimation != null || closeAnimation != null)
        {
            if (lidState.shortNameHash == animatorIDs[(int)State.Open])
            {
                if (lidState.normalizedTime < 1f && openAnimation != null)
                {
                    isOpening = true;
                }
                else
                {
                    isOpen = true;
                }
            }
            else
            {
                if (lidState.normalizedTime < 1f && closeAnimation != null)
                {
                    isClosing = true;
                }
            }
        }
        else
        {
            isOpen = true;
        }

        // When the lid has just finished opening, the insertion layer jumps to the end state that
        // matches whether media is present.
        if (isOpen && !wasOpen)
        {
            animator.SetTrigger(animatorIDs[HasMedia ? (int)State.InsertSkip : (int)State.RemoveSkip]);
        }

        // Insertion is complete when there is no insert clip, or once the insertion layer has
        // played through once.
        isInserted = (insertAnimation == null) || insertionState.normalizedTime >= 1;

        // Handle spindle spin up/down
        if (spindleAcceleration != 0)
        {
            // Spin-up (acceleration 10) lowers easing by 4.5 per second, reaching full speed in
            // about 0.22 s. Spin-down (-1) raises it by 0.45 per second, stopping in about 2.2 s.
            // Velocity is Lerp(40, 0, sin(easing·π/2)).
            spindleEasing += Time.deltaTime * spindleAcceleration * -0.45f;

            spindleVelocity = Mathf.Lerp(SPINDLE_MAX_VELOCITY, 0, Mathf.Sin(spindleEasing * Mathf.PI * 0.5f));

            // At either end, velocity snaps to its final value and easing stops.
            if (spindleEasing <= 0 || spindleEasing >= 1)
            {
                spindleVelocity = spindleAcceleration > 0 ? SPINDLE_MAX_VELOCITY : 0;
                spindleAcceleration = 0;
            }
        }

        // Handle disc spin
        if (discSpindle && spindleVelocity > 0 && HasMedia && isInserted)
        {
            discSpindle.transform.Rotate(Vector3.forward, spindleVelocity, Space.Self);
        }

        // The socket state only changes on a transition. In VR, the medium loses its hovered
        // status when the socket closes.
        if (IsSocketAvailable != (isInserted && isOpen))
        {
            IsSocketAvailable = isInserted && isOpen;

            if (!IsSocketAvailable && PlayerVRSetup.VREnabled && gameSystem.GameMedium)
            {
                SelectableManager.RemoveHovered(gameSystem.GameMedium.gameObject);
            }
        }
    }

    #region Animations
    /// <summary>
    /// The emission colour goes through a property block, so the shared material is not modified.
    /// </summary>
    public void SetPowerLight(bool enabled)
    {
        if (powerIndicatorObject != null)
        {
            powerIndicatorObject.SetActive(enabled);
        }
        if (powerEmissiveRenderer != null)
        {
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            powerEmissiveRenderer.GetPropertyBlock(mpb);
            mpb.SetColor("_EmissionColor", enabled ? Color.white : Color.black);
            powerEmissiveRenderer.SetPropertyBlock(mpb);
        }
    }

    /// <summary>
    /// Starting from easing 1 means velocity rises from 0.
    /// </summary>
    void StartSpindle()
    {
        if (!discSpindle)
        {
            return;
        }

        spindleAcceleration = 10;
        spindleEasing = 1;
    }

    public void StopSpindle()
    {
        if (!discSpindle)
        {
            return;
        }

        spindleAcceleration = -1;
        spindleEasing = 0;
    }

    /// <summary>
    /// Stops at once with no easing and restores the recorded rest rotation.
    /// </summary>
    public void CancelSpindle()
    {
        if (!discSpindle)
        {
            return;
        }

        spindleAcceleration = 0;
        spindleVelocity = 0;
        discSpindle.transform.localRotation = initialSpindleRotation;
    }
#endregion Animations

    #region Messaging

    /// <summary>
    /// Dispatches to the first matching action. PowerOn and Open take message.forward as the target
    /// state, and Reset, Remove and Insert leave message.success unchanged.
    /// </summary>
    public void OnGestureMessage(FingerGestureMessage message)
    {

        if (message.Validate(GestureActionType.TogglePower))
        {
            message.success = TogglePower();
        }
        else if (message.Validate(GestureActionType.PowerOn))
        {
            message.success = Power(message.forward);
        }
        else if (message.Validate(GestureActionType.PowerOff))
        {
            message.success = Power(false);
        }
        else if (message.Validate(GestureActionType.Reset))
        {
            ResetSystem();
        }
        else if (message.Validate(GestureActionType.ToggleOpen))
        {
            message.success = ToggleOpen();
        }
        else if (message.Validate(GestureActionType.Open))
        {
            message.success = Open(message.forward);
        }
        else if (message.Validate(GestureActionType.Close))
        {
            message.success = Open(false);
        }
        else if (message.Validate(GestureActionType.Remove))
        {
            Remove();
        }
        else if (message.Validate(GestureActionType.Insert))
        {
            Insert();
        }
    }

#endregion Messaging

    #region Triggers

    public bool TogglePower()
    {
        return Power(!isOn);
    }

    /// <summary>
    /// With forceClient on a client-only peer, the network is skipped and the system powers
    /// locally. Otherwise the return value is only a prediction: true when the requested state
    /// differs from the local isOn, even though the command applies later.
    /// </summary>
    public bool Power(bool on, bool forceClient = false)
    {
        if (isClientOnly && forceClient)
        {
            gameSystem.Power(on);

            return true;
        }

        // Wait for tray to come up before turning on
        if (on)
        {
            if (isOpening || isClosing)
            {
                return false;
            }
        }

        CmdPower(on);

        return on != isOn;
    }

    /// <summary>
    /// ignoreAuthority lets any client call this. On power-on, the server picks a port first so
    /// that the RPC can carry portIndex to the clients.
    /// </summary>
    [Command(ignoreAuthority = true)]
    void CmdPower(bool on)
    {
        if (on)
        {
            gameSystem.GetAvailablePort();
        }

        RpcPower(on, gameSystem.portIndex);

        InternalPower(on);
    }

    [ClientRpc]
    private void RpcPower(bool on, int portIndex)
    {
        // A host already ran InternalPower in CmdPower, so only client-only peers apply it here,
        // adopting the server's port on power-on.
        if (isClientOnly)
        {
            if (on)
            {
                gameSystem.portIndex = portIndex;
            }

            InternalPower(on);
        }
    }


    /// <summary>
    /// Acts only on a real change. Turning on also needs a connection; either direction needs
    /// inserted media and a successful gameSystem.Power. Power-on force-closes the lid past its
    /// timing check.
    /// </summary>
    void InternalPower(bool on)
    {
        if (on != isOn)
        {
            if (!on || gameSystem.IsConnected)
            {
                if (isInserted)
                {
                    if (gameSystem.Power(on))
                    {

                        if (on)
                        {
                            Open(false, true);
                            StartSpindle();
                        }
                        else
                        {
                            StopSpindle();
                        }

                        gameSystemSFX.PlaySound(GameSystemSFX.Sounds.powerButton);

                        animator.SetBool(animatorIDs[(int)Layer.Power], on);
                    }
                }
            }
        }
    }

    public IEnumerator RestartDelayed()
    {
        Power(false);
        // Real-time wait, so the one-second gap is unaffected by timeScale.
        yield return new WaitForSecondsRealtime(1);
        Power(true);
    }

    /// <summary>
    /// Runs locally only, with no Command or RPC.
    /// </summary>
    public void ResetSystem()
    {
        animator.SetTrigger(animatorIDs[(int)State.Reset]);
        gameSystem.ResetSystem();

        gameSystemSFX.PlaySound(GameSystemSFX.Sounds.resetButton);
    }

    public bool ToggleOpen()
    {
        return Open(!isOpen);
    }

    /// <summary>
    /// Refuses while the lid moves, during insertion, without lid clips, on no change, or when
    /// closing without required media. Closing also waits until the lid state's normalizedTime
    /// reaches 1.2; ignoreLidState skips only that timing check.
    /// </summary>
    public bool Open(bool open, bool ignoreLidState = false)
    {
        if (isOpening
            || isClosing
            || ((insertAnimation != null) && !isInserted)
            || ((openAnimation == null) && (closeAnimation == null))
            || (open == isOpen)
            || (needsMediatoClose && !open && !HasMedia)
            || (openAnimation != null && !open && !ignoreLidState && lidState.normalizedTime < 1.2f)) // Can't close until open animation is done
        {
            return false;
        }

        if (open)
        {
            // Ensure we're powered off before opening.
            if (isOn)
            {
                Power(false);
            }
        }

        // Returns a predicted change, since the lid moves only when the RPC arrives.
        CmdOpen(open);

        return open != isOpen;
    }

    [Command(ignoreAuthority = true)]
    private void CmdOpen(bool open)
    {
        RpcOpen(open);
    }

    /// <summary>
    /// Runs on every client, host included: sets the "Open" bool, fires Idle and plays the lid
    /// sounds.
    /// </summary>
    [ClientRpc]
    private void RpcOpen(bool open)
    {
        animator.SetBool(animatorIDs[(int)Layer.Lid], open);
        animator.SetTrigger(animatorIDs[(int)State.Idle]);

        if (open)
        {
            gameSystemSFX.PlaySound(GameSystemSFX.Sounds.open);
        }
        else
        {
            gameSystemSFX.PlaySound(GameSystemSFX.Sounds.close);
        }

        if (open || buttonSoundOnClose)
        {
            gameSystemSFX.PlaySound(GameSystemSFX.Sounds.ejectButton);
        }
    }

    public void Remove()
    {
        animator.SetTrigger(animatorIDs[(int)State.Remove]);
        gameSystemSFX.PlaySound(GameSystemSFX.Sounds.remove);
    }

    /// <summary>
    /// animate false jumps straight to the end state matching whether media is present, with no
    /// sound.
    /// </summary>
    public void Insert(bool animate = true)
    {
        if (animate)
        {
            animator.SetTrigger(animatorIDs[(int)State.Insert]);
            gameSystemSFX.PlaySound(GameSystemSFX.Sounds.insert);
        }
        else
        {
            animator.SetTrigger(animatorIDs[HasMedia ? (int)State.InsertSkip : (int)State.RemoveSkip]);
        }
    }
    #endregion Triggers
}
