/*
 * A networked ceiling fan with a lamp and a hidden disco ball. Clients request changes through
 * server commands that skip authority checks. The server writes SyncVars, and their hooks update
 * the lights, lamp emission, shadow texture and switch sound on every client. Each frame, Update
 * eases the blade speed toward full speed or zero and grows or shrinks the disco ball. On the
 * server, a coroutine runs once a minute and may switch the light off, and switching the light on
 * rapidly enough enables the disco ball.
 */
using System.Collections;
using EmuVR;
using EmuVR.InputManager;
using Mirror;
using UnityEngine;

[SelectionBase]
public class FanController : NetworkBehaviour, ISelectableMessage
{
    public Transform blades;
    public Transform body;
    public Transform lamp;
    
    public Light lightPoint;
    public Light lightUp;
    public Light lightDown;
    public Projector shadowProjector;
    public Texture shadowOn;
    public Texture shadowOff;
    
    [System.NonSerialized] public LightSwitch lightSwitch;

    /// <summary>
    /// Degrees per second, because rotation adds speed times deltaTime. Starting at the maximum
    /// makes the blades spin at full speed from the first frame.
    /// </summary>
    private float bladesSpeed = 180f;
    private float bladesMaxSpeed = 180f;
    private float rotation;
    private Material lampMaterial;

    private WaitForSeconds slowUpdateWait = new WaitForSeconds(60.0f);
    
    [SyncVar(hook = "OnLightChanged")]
    private bool lightEnabled = false;
    public bool LightEnabled
    {
        get
        {
            return lightEnabled;
        }
        set
        {
            CmdSetLightEnabled(value);
        }
    }
    /// <summary>
    /// These are server-side state for CmdSetLightEnabled's rapid-toggle detection. They are not
    /// synced to clients.
    /// </summary>
    private float lastLightSwitchTime = 0.0f;
    private int lightSwitchCount;
    
    [SyncVar(hook = "OnDiscoBallChanged")]
    private bool discoBallEnabled = false;
    
    public GameObject discoBall;
    public GameObject discoBallPivot;
    public Light discoBallLight;

    [SyncVar(hook = "OnSpinningChanged")]
    public bool spinning = true;

    private void Awake()
    {
        // Renderer.material returns a per-instance copy, so emission changes light only this lamp.
        lampMaterial = lamp.GetComponentInChildren<Renderer>().material;
        // The projector material is cloned so that SetTexture in OnLightChanged does not alter the
        // shared asset.
        shadowProjector.material = new Material(shadowProjector.material);
    }
    
    public override void OnStartClient()
    {
        base.OnStartClient();

        // Asks the server to broadcast its rotation and speed so this client's blades line up with
        // everyone else's.
        CmdSyncBlades();

        // Only the server runs the blackout roll, so the light is switched off once for all
        // players.
        if (NetworkServer.active)
        {
            StartCoroutine("SlowUpdate");
        }
    }

    private void Update()
    {
        if (spinning && bladesSpeed < bladesMaxSpeed)
        {
            // The speed ramps at 60 degrees per second each second, so going from 0 to 180 takes 3
            // seconds.
            bladesSpeed = Mathf.MoveTowards(bladesSpeed, bladesMaxSpeed, (Time.deltaTime * 60f));
        }
        if (!spinning && bladesSpeed > 0f)
        {
            bladesSpeed = Mathf.MoveTowards(bladesSpeed, 0f, (Time.deltaTime * 60f));
        }

        if (bladesSpeed > 0f)
        {
            // The modulo keeps rotation in [0, 360). For example, 350 + 180 × 0.1 = 368, which
            // wraps to 8.
            rotation = (rotation + (bladesSpeed * Time.deltaTime)) % 360f;
        }
        
        blades.localRotation = Quaternion.Euler(0.0f, 0.0f, rotation);

        // The ball appears at a tenth of its size with its light off, and the branch below grows
        // it in.
        if (discoBallEnabled && !discoBall.activeSelf)
        {
            discoBallPivot.transform.localScale = Vector3.one * 0.1f;
            discoBallLight.intensity = 0.0f;
            discoBall.SetActive(true);
            
            Analytics.discoBall = true;
        }
        
        if (discoBall.activeSelf)
        {
            discoBallPivot.transform.Rotate(0.0f, -0.3f, 0.0f, Space.Self);
            discoBallLight.transform.Rotate(0.0f, -0.15f, 0.0f, Space.Self);

            if (discoBallEnabled)
            {
                if (discoBallPivot.transform.localScale.z < 1.0f)
                {
                    // Each frame closes 8% of the remaining gap, so the growth rate depends on
                    // frame rate. Past 0.99 the scale snaps to one and the reflection probe is
                    // re-rendered once. The light intensity is twice the scale, which reaches 2 at
                    // full size.
                    discoBallPivot.transform.localScale = Vector3.Lerp(discoBallPivot.transform.localScale, Vector3.one, 0.08f);

                    if (discoBallPivot.transform.localScale.z > 0.99f)
                    {
                        discoBallPivot.transform.localScale = Vector3.one;
                        
                        ReflectionProbeManager.RenderProbeDelayed(true, 0.1f);
                    }

                    discoBallLight.intensity = discoBallPivot.transform.localScale.z * 2f;
                }
            }
            else
            {
                // The ball shrinks 10% of the way toward 0.1 each frame and is hidden once its
                // scale drops below 0.15.
                discoBallPivot.transform.localScale = Vector3.Lerp(discoBallPivot.transform.localScale, Vector3.one * 0.1f, 0.1f);
                discoBallLight.intensity = discoBallPivot.transform.localScale.z * 2f;

                if (discoBallPivot.transform.localScale.z < 0.15f)
                {
                    discoBall.SetActive(false);
                    discoBallPivot.transform.localScale = Vector3.one * 0.1f;

                    ReflectionProbeManager.RenderProbeDelayed(true, 0.1f);
                }
            }
        }

        // The light hotkey works only while no game system is being controlled and the modifier
        // button is held.
        if (GameSystem.ControlledSystem == null && InputManager.GetButton(Button.UberModifier))
        {
            if (XInput.GetDown(XInput.Button.Y) || Input.GetKeyDown(KeyCode.Alpha1) || OVRInput.GetDown(OVRInput.Button.One) || SteamVRInput.GetDown(SteamVRInput.TouchButton.B) || SteamVRInput.GetDown(SteamVRInput.Button.RPadLeft))
            {
                LightEnabled = !LightEnabled;
            }
        }
    }

    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            yield return slowUpdateWait;

            if (Settings.RandomEvents >= Settings.RandomEventsOption.Low)
            {
                if (LightEnabled && (TimeManager.Time < 0.17f || TimeManager.Time > 0.8f))
                {
                    // Each check that passes this gate has a 0.24% chance of cutting the light.
                    if (Random.Range(0.0f, 1.0f) <= 0.0024f)
                    {
                        LightEnabled = false;

                        Analytics.blackout = true;
                    }
                }
            }
        }
    }

    [Command(ignoreAuthority = true)]
    private void CmdSetLightEnabled(bool lightEnabled)
    {
        // Only "on" requests are counted. An "on" arriving within 1.5 s of the previous one adds
        // one to the count, and a slower one resets it to 0. After the first "on", six more quick
        // ones bring the count to 6.
        if (lightEnabled && lightSwitchCount < 6)
        {
            if ((Time.realtimeSinceStartup - lastLightSwitchTime) > 1.5f)
            {
                lightSwitchCount = 0;
            }
            else
            {
                lightSwitchCount++;
            }

            lastLightSwitchTime = Time.realtimeSinceStartup;
        }

        if (lightSwitchCount >= 6)
        {
            // lastLightSwitchTime stops updating here, so every request within 4 s of the
            // triggering "on" keeps the disco ball on and leaves the light unchanged. The first
            // request at 4 s or later disables the ball and resets the count, and that request
            // still does not toggle the light.
            discoBallEnabled = (Time.realtimeSinceStartup - lastLightSwitchTime) < 4f;
            
            if (!discoBallEnabled)
            {
                lightSwitchCount = 0;
            }
        }
        else
        {
            this.lightEnabled = lightEnabled;
        }
    }

    private void OnLightChanged(bool oldEnabled, bool newEnabled)
    {
        lightUp.enabled = LightEnabled;
        lightDown.enabled = LightEnabled;
        // With the light off, the point light stays on at a dim 0.02 rather than being disabled.
        lightPoint.intensity = LightEnabled ? 0.2f : 0.02f;
        
        if (LightEnabled)
        {
            lampMaterial.EnableKeyword("_EMISSION");
        }
        else
        {
            lampMaterial.DisableKeyword("_EMISSION");
        }
        lampMaterial.SetColor("_EmissionColor", LightEnabled ? Color.white : Color.black);
        
        shadowProjector.material.SetTexture("_ShadowTex", LightEnabled ? shadowOn : shadowOff);
        
        // The reflection probe is re-rendered so reflections match the new lighting.
        ReflectionProbeManager.RenderProbeDelayed(true, 0.1f);
        lightSwitch.SetSwitchState(newEnabled);
        // Players who are still loading receive the initial state without hearing a click.
        if (NetworkPlayer.IsLoaded)
        {
            lightSwitch.PlaySwitchSound();
        }
    }

    private void OnSpinningChanged(bool oldSpinning, bool newSpinning)
    {
        if (isServer)
        {
            // The server rebroadcasts its blade state when spinning changes, so clients ease from
            // matching values.
            RpcSyncBlades(rotation, bladesSpeed);
        }
        
        if (NetworkPlayer.IsLoaded)
        {
            lightSwitch.PlaySwitchSound();
        }
    }

    [Command(ignoreAuthority = true)]
    private void CmdSetSpinning(bool spinning)
    {
        this.spinning = spinning;
    }

    [Command(ignoreAuthority = true)]
    private void CmdSyncBlades()
    {
        RpcSyncBlades(rotation, bladesSpeed);
    }

    [ClientRpc]
    private void RpcSyncBlades(float rotation, float bladesSpeed)
    {
        this.rotation = rotation;
        this.bladesSpeed = bladesSpeed;
    }

    private void OnDiscoBallChanged(bool oldEnabled, bool newEnabled)
    {
        lightSwitch.SetSwitchState(newEnabled);
        if (NetworkPlayer.IsLoaded)
        {
            lightSwitch.PlaySwitchSound();

            if (newEnabled)
            {
                GameManager.SecretFound();
            }
        }
        else
        {
            if (newEnabled)
            {
                // A joining player sees the ball already near full size. Update then snaps the
                // scale to one, since one lerp step from 0.99 exceeds 0.99.
                discoBallPivot.transform.localScale = Vector3.one * 0.99f;
                discoBallLight.intensity = 2f;
                discoBall.SetActive(true);
            }
        }
    }

    public void Action1(GameObject invoker)
    {
        // Clicking the lamp or the disco ball both pass through the rapid-toggle counting in
        // CmdSetLightEnabled. Any other invoker besides the body is ignored.
        if (invoker == lamp.gameObject || invoker == discoBallPivot)
        {
            LightEnabled = !LightEnabled;
        }
        else if (invoker == body.gameObject)
        {
            CmdSetSpinning(!spinning);
        }
    }
}
