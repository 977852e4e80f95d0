/*
 * Syncs a candle's on/off flag over the network, and any client may flip it. The setter asks the
 * server to write the flag, and the flag's hook shows or hides the flame and swaps the emission
 * color. While lit, each physics step bends and stretches the flame toward a lagging point, so it
 * trails the candle's motion.
 */
using Mirror;
using UnityEngine;

public class Candle : LightEmitter, ISelectableMessage, ISwitchable
{
    static Color emissiveEnabled = Color.white * 1.3f;
    static Color emissiveDisabled = Color.black;

    [SerializeField]
    Transform flame;

    [SerializeField]
    AnimationCurve scaleCurve;

    new Renderer renderer;
    Vector3 direction, velocity;

    [SyncVar(hook = "SetSwitched")]
    bool switched;

    public bool Switched
    {
        get
        {
            return switched;
        }
        set
        {
            CmdSetSwitched(value);
        }
    }

    // Hides LightEmitter's Awake: the candle's light goes with its flame and is left out of probe
    // captures.
    void Awake()
    {
        renderer = GetComponent<Renderer>();
        direction = flame.position;
        SetSwitched(Switched, Switched);
    }

    void Update()
    {
        if (!PlayerVRSetup.VREnabled && Switched)
        {
            light.intensity = Random.Range(0.35f, 0.4f);
        }
    }

    void FixedUpdate()
    {
        if (Switched)
        {
            UpdateFlame();
        }
    }

    void UpdateFlame()
    {
        // The point eases toward the flame over about 0.3 s, so a moving candle leaves it behind
        // and the flame leans away from the motion.
        direction = Vector3.SmoothDamp(direction, flame.position, ref velocity, 0.3f);

        flame.rotation = Quaternion.LookRotation(direction - flame.position - new Vector3(0, -0.2f, 0));
        // Maps alignment with the candle's up from -1..1 to 0..1 to pick the curve value s for
        // length. Width sits halfway between 1 and s.
        var a = Vector3.Dot(flame.forward, transform.up) * 0.5f + 0.5f;
        var s = scaleCurve.Evaluate(a);
        var ss = (1 + s) * 0.5f;
        flame.localScale = new Vector3(ss, ss, s);
    }

    [Command(ignoreAuthority = true)]
    void CmdSetSwitched(bool newSwitched)
    {
        switched = newSwitched;
    }

    void SetSwitched(bool oldSwitched, bool newSwitched)
    {
        // On an upright candle this starts the flame along its forward axis (a = 0.5), then it
        // eases up to vertical.
        direction = flame.position - (transform.up - transform.forward) * 0.2f;
        UpdateFlame();
        flame.gameObject.SetActive(newSwitched);

        // A property block changes only this renderer's emission, leaving the shared material
        // untouched.
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        block.SetColor("_EmissionColor", newSwitched ? emissiveEnabled : emissiveDisabled);
        renderer.SetPropertyBlock(block);
    }

    public void Action1()
    {
        Switched = !Switched;
    }
}
