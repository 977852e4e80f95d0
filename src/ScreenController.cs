/*
 * Drives one networked TV screen. It finds the screen mesh, attaches receiver, UV, lightgun and
 * overlay helpers to it and creates its lights, then animates power switching, shows a noise or
 * off texture when nothing is shared, and fits shared frames to the screen. Power and volume
 * requests go to the server through commands; the server runs the toggle itself and relays it to
 * the other clients by RPC, while tvOn and volume are synced vars. The receiver calls
 * OnTextureShareStart, OnTextureShareChange and OnTextureShareStop as a share begins, resizes and
 * ends. A coroutine turns speaker positions relative to the player's head into PAN commands for
 * the running emulator, and static methods act on every enabled controller at once.
 */
using EmuVR.InputManager;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[SelectionBase]
public class ScreenController : NetworkBehaviour {

    /// <summary>
    /// Written true only on the server in TVToggleLocal, and set false on each instance when the
    /// turn-off animation ends, so it stays true while the picture is collapsing.
    /// </summary>
    [NonSerialized]
    [SyncVar]
    public bool tvOn = false;
    /// <summary>
    /// Clamped to 0..2 by CmdChangeVolume; clients react to changes through OnVolumeChanged.
    /// </summary>
    [SyncVar(hook = "OnVolumeChanged")]
    [NonSerialized]
    public float volume = 1.0f;
    /// <summary>
    /// Registry of enabled controllers, kept by OnEnable and OnDisable and walked by the static
    /// light helpers and GetMaxLightsIntensity.
    /// </summary>
    public static List<ScreenController> screenControllers = new List<ScreenController>();

    [NonSerialized] public bool receivingTexture;
    [NonSerialized] public Retroarch retroarch;
    [NonSerialized] public LightgunTarget lightgunTarget;
    /// <summary>
    /// Shared by all controllers so SaveAndDisableScreens and RestoreScreens act only as a pair; a
    /// second save before a restore does nothing.
    /// </summary>
    [NonSerialized] public static bool lightSaved;
    private Color savedEmissionColor;
    /// <summary>
    /// -1 marks a controller that has never been saved, which RestoreScreen skips.
    /// </summary>
    private float savedLightIntensity = -1f;

    private Renderer screenRenderer;
    private ScreenReceiver screenReceiver;
    private ScreenOverlayController overlayController;

    /// <summary>
    /// -1 until OnStartClient runs, which makes Update return early before the material and helpers
    /// exist; between 0 and 1 while a switch animation runs and 1 when idle.
    /// </summary>
    private float tvSwitchAnimationTime = -1;
    private Vector2 overscan = new Vector2(1.02f, 1.015f); //This adds a slight offset to the screen to account for non-uniform overscan.
    private Vector2 aspectRatioMultiplier = Vector2.one;
    private WaitForSecondsRealtime soundUpdateWait = new WaitForSecondsRealtime(0.05f);
    /// <summary>
    /// True for the default noise texture, whose emission offset is jittered each frame while the
    /// noise animates; false when a custom offTexture is assigned.
    /// </summary>
    private bool isStatic = true;
    private Color offColor = Color.gray;
    private float soundMaxVolume = 1.0f;
    private bool wasPoweredOn = true;

    public GameSystem connectedGameSystem;
    public Texture2D offTexture;
    public Pixel.PixelMode pixelMode = Pixel.PixelMode.TV_SlotMask;
    private bool _scanlines = true;
    private Color _lightColor = Color.black;
    private Vector2 screenStretch = Vector2.one;
    private TVCurves tvCurves;
    private TvState tvState = TvState.TurningOff;
    private bool animateNoiseTV = false;
    private bool tempDisabling = false;
    private Texture2D Texture;
    private Transform playerHead;
    private Transform[] speakers;
    /// <summary>
    /// Follows the light curve during switching, so the sound fades with the picture.
    /// </summary>
    private float volumePowerMultiplier = 1.0f;
    /// <summary>
    /// Last PAN command sent, used to avoid resending an unchanged one.
    /// </summary>
    private string lastSoundPanning;
    private Pixel _pixel;
    private float _lightIntensity;
    private string _sharingName;
    private GameObject screen;
    private Material screenMaterial;
    private ScreenUV screenUV;
    private Light screenLight;
    private Light bezelLight;
    private Light ambientLight;
    public GameObject powerIndicatorObject;
    public Renderer powerEmissiveRenderer;
    public AudioClip powerSwitchSound;
    private AudioSource audioSource;
    private Selectable selectable;

    private enum TvState {
        TurningOn,
        TurningOff,
    }

    /// <summary>
    /// The setter pushes the mask texture, tiling and subpixel keyword to the material only once
    /// screenMaterial exists; assignments made earlier are just stored.
    /// </summary>
    private Pixel Pixel {
        set {
            _pixel = value;
            if (screenMaterial) {
                screenMaterial.SetTexture("_PixelTex", value.Texture);
                screenMaterial.SetVector("_PixelTiling", value.GetTiling());
                screenMaterial.SetTexture("_DistanceMipTex", Pixel.DistanceMip);
                if (value.subpixelStretch)
                    screenMaterial.EnableKeyword("SUBPIXEL_STRETCH_MODE");
                else
                    screenMaterial.DisableKeyword("SUBPIXEL_STRETCH_MODE");
            }
        }
        get => _pixel;
    }

    public bool Scanlines {
        // Uses screenMaterial without a check, so it must not be set before OnStartClient has run.
        set {
            _scanlines = value;
            if (_scanlines)
                screenMaterial.EnableKeyword("SCANLINE_MODE");
            else
                screenMaterial.DisableKeyword("SCANLINE_MODE");
        }
        get => _scanlines;
    }

    public Color LightColor {
        set { 
            _lightColor = value;
            if (screenLight)
                screenLight.color = value;
            if (bezelLight)
                bezelLight.color = value;
            if (ambientLight)
                ambientLight.color = value;
        }
        get => _lightColor;
    }

    public float LightIntensity {
        // The screen light gets the value directly, the bezel light three times it and the ambient
        // light a tenth; for 2 that is 2, 6 and 0.2.
        set {
            _lightIntensity = value;
            if (screenLight)
                screenLight.intensity = value;
            if (bezelLight)
                bezelLight.intensity = value * 3f;
            if (ambientLight)
                ambientLight.intensity = value * 0.1f;
        }
        get => _lightIntensity;
    }

    /// <summary>
    /// True only while a share is active, the TV is on and the receiver reports receiving; the
    /// sound coroutine uses it to decide when a non-silent PAN may be sent.
    /// </summary>
    public bool IsRenderingLight
        => receivingTexture && tvOn && screenReceiver != null && screenReceiver.receiving;

    public string SharingName {
        // Also forwarded to the receiver once it exists; OnStartClient copies the stored value
        // over when it creates the receiver.
        set {
            _sharingName = value;
            if (screenReceiver)
                screenReceiver.SharingName = value;
        }
        get => _sharingName;
    }

    public Vector2 UVScale {
        // Squares the overscan: (1.02, 1.015) gives about (1.0404, 1.0302).
        get {
            var scale = overscan * overscan; //Areas outside the normal curve bounds should be cut off, and if overscan is somehow properly downsampled, it's a good way of doing that.
            return scale;
        }
    }

    public override void OnStartClient() {
        screen = DetectScreen();
        // Without a screen only this component is destroyed and the rest of setup is skipped.
        if (screen == null) {
            Debug.Log(transform.parent.name + " - No screen found!");
            Destroy(this);
            return;
        }
        screenRenderer = screen.GetComponent<Renderer>();
        // Unity's materials array returns instanced copies, so material changes here affect only
        // this TV.
        screenMaterial = screenRenderer.materials[0];
        screenReceiver = screen.AddComponent<ScreenReceiver>();
        screenReceiver.screenController = this;
        screenReceiver.SharingName = SharingName;

        // ScreenUV must be initialised before CreateScreenLights, which reads its screen center
        // and axes.
        screenUV = gameObject.AddComponent<ScreenUV>();
        screenUV.Init(screen, screenMaterial);

        lightgunTarget = screen.AddComponent<LightgunTarget>();
        lightgunTarget.screenController = this;

        overlayController = gameObject.AddComponent<ScreenOverlayController>();
        overlayController.Init(screenMaterial);

        CreateScreenLights();

        playerHead = PlayerVRSetup.PlayerCamera.transform;
        soundMaxVolume = PlayerVRSetup.VREnabled ? 0.2f : soundMaxVolume; //Sound is capped on VR to prevent earrape in VR due to sound apparently being LOUDER in VR...?
        speakers = new Transform[2];
        // A missing speaker child falls back to the screen itself, so both channels can end up at
        // the same position.
        speakers[0] = screen.transform.Find("left_speaker") ?? screen.transform;
        speakers[1] = screen.transform.Find("right_speaker") ?? screen.transform;
        StartCoroutine(UpdateSoundPosition());

        selectable = this.GetComponent<Selectable>() ?? GetComponentInChildren<Selectable>();
        screenStretch = Vector2.one;
        Pixel = Pixel.pixelFromMode(pixelMode);
        tvCurves = Resources.Load<TVCurves>("Curves/TVCurves");

        if (powerSwitchSound) {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
                audioSource = gameObject.AddComponent<AudioSource>();
        }

        // The indicator starts off; Update switches it whenever tvOn changes.
        SetPowerLight(false);
        if (offTexture) {
            isStatic = false;
            // Takes the first pixel of the last mip level, a single pixel for a full mip chain, as
            // the light color used while the off texture shows.
            offColor = offTexture.GetPixels32(offTexture.mipmapCount - 1)[0];
        } else
            offTexture = (Texture2D)Resources.Load<Texture>("Textures/tv_noise");
        screenReceiver.Texture = offTexture;
        screenReceiver.WrapMode = TextureWrapMode.Repeat;
        // Just below 1, so the first animation step ends at once and applies the end state of the
        // current tvState without a visible transition.
        tvSwitchAnimationTime = 0.9999f;

        // A client joining while the TV is already on runs the turn-on branch at once so the
        // screen opens at full size instead of taking the default turn-off step.
        if (isClientOnly && tvOn) {
            tvState = TvState.TurningOn;
            UpdateTVSwitchAnimation();
        }
    }

    /// <summary>
    /// ignoreAuthority lets any client request the toggle; the server applies it, then the RPC
    /// repeats it on the remaining clients.
    /// </summary>
    [Command(ignoreAuthority = true)]
    public void CmdTVToggle(bool turnOn) {
        TVToggleLocal(turnOn);
        RpcTVToggle(turnOn);
    }

    [ClientRpc]
    private void RpcTVToggle(bool turnOn) {
        // The host already ran TVToggleLocal inside the command, so it skips it here.
        if (!isServer) { //No point checking is the host.
            TVToggleLocal(turnOn);
        }
    }

    /// <summary>
    /// Holding a volume button calls this every frame with 0.01, so at 60 frames per second the
    /// volume moves about 0.6 per second until it stops at 0 or 2.
    /// </summary>
    [Command(ignoreAuthority = true)]
    private void CmdChangeVolume(float delta) => volume = Mathf.Clamp(volume + delta, 0f, 2f);
    void OnVolumeChanged(float oldVolume, float newVolume) {
        // Changes arriving in the first second after level load do not show the overlay.
        if (Time.timeSinceLevelLoad > 1f)
            overlayController?.SetVolume(volume + 0.001f);
    }

    [Command(ignoreAuthority = true)]
    public void CmdPlayButtonSound() => RpcPlayButtonSound();

    [ClientRpc]
    private void RpcPlayButtonSound() {
        PlayButtonSoundLocal();
    }

    private void OnEnable() {
        // The Contains check keeps each controller in the list at most once.
        if (!screenControllers.Contains(this))
            screenControllers.Add(this);
    }

    private void OnDisable() {
        if (screenControllers.Contains(this))
            screenControllers.Remove(this);
    }

    void Update() {
        if (tvSwitchAnimationTime < 0)
            return;

        // Input is read only while this TV is selected or carried.
        if (selectable.Selected || ObjectGrabber.carriedObject == gameObject) {
            // A press is ignored until tvSwitchAnimationTime reaches 1, i.e. until the running
            // switch animation has finished.
            if (InputManager.GetButtonDown(Button.ToggleTV) && tvSwitchAnimationTime >= 1f) //Only allow power toggling during the "on" animation as to not desync the toggle animation and the state badly.
                TVToggle(!tvOn);
            
            // Volume keys act only with the TV on, no game system under control and UberModifier
            // released.
            if (tvOn && GameSystem.ControlledSystem == null && !InputManager.GetButton(Button.UberModifier)) {
                if (InputManager.GetButton(Button.VolumeUp))
                    CmdChangeVolume(0.01f);
                else if (InputManager.GetButton(Button.VolumeDown))
                    CmdChangeVolume(-0.01f);
            }
        }

        if (tvSwitchAnimationTime < 1f)
            UpdateTVSwitchAnimation();

        // While no share is active and the noise is animating, the noise is jittered and the
        // lights take offColor every frame.
        if (animateNoiseTV && !receivingTexture) {
            if (isStatic) {
                Vector2 offset = new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                screenMaterial.SetTextureOffset("_EmissionMap", offset);
            }
            LightColor = offColor;
        }

        // Compared with the previous frame so the indicator is rewritten only when tvOn flips,
        // including flips that arrive by sync.
        if (tvOn != wasPoweredOn)
            SetPowerLight(tvOn);

        wasPoweredOn = tvOn;
    }

    /// <summary>
    /// Always goes through the server command, even on the host.
    /// </summary>
    public void TVToggle(bool turnOn) {
        CmdTVToggle(turnOn);
    }

    public void TVToggleLocal(bool turnOn) {
        // Restarting the timer at 0 replays the animation from its start whichever way the TV is
        // switched.
        tvSwitchAnimationTime = 0f;
        if (turnOn) {
            // Only the server writes the SyncVar; clients see tvOn become true through sync.
            if (isServer)
                tvOn = true;
            animateNoiseTV = true;
            tvState = TvState.TurningOn;
            // Emission starts from black so the brightness curve ramps up from nothing.
            screenMaterial.SetColor("_EmissionColor", Color.black);
        }
        else {
            // tvOn stays true here; UpdateTVSwitchAnimation clears it when the turn-off animation
            // ends.
            tvState = TvState.TurningOff;
        }
        PlayButtonSoundLocal();
    }

    public void PlayButtonSoundLocal() {
        // audioSource is created in OnStartClient only when a switch sound is assigned.
        if (powerSwitchSound)
            audioSource?.PlayOneShot(powerSwitchSound);
    }

    public void OnGestureMessage(FingerGestureMessage message) {
        // PowerOn switches to the state given by message.forward, so it can also turn the TV off.
        if (message.Validate(GestureActionType.PowerOn)) { 
            TVToggle(message.forward);
        } else if (message.Validate(GestureActionType.PowerOff)) {
            TVToggle(false);
        } else if (message.Validate(GestureActionType.TogglePower)) {
            TVToggle(!tvOn);
        } else if (message.Validate(GestureActionType.VolumeUp)) {
            // VolumeUp uses forward to pick +0.2 or -0.2, while VolumeDown always lowers by 0.2;
            // both also play the button sound on every client.
            CmdChangeVolume(message.forward ? 0.2f : -0.2f);
            CmdPlayButtonSound();
        } else if (message.Validate(GestureActionType.VolumeDown)) {
            CmdChangeVolume(-0.2f);
            CmdPlayButtonSound();
        }
    }

    private void UpdateTVSwitchAnimation() {
        if (tvState == TvState.TurningOn) {
            // Adds deltaTime / 0.55, so each animation lasts about 0.55 seconds; at 60 frames per
            // second that is about 0.03 per frame.
            tvSwitchAnimationTime += Time.deltaTime / 550f*1000f;
            if (tvSwitchAnimationTime >= 1f) {
                tvSwitchAnimationTime = 1f;
                // After turn-on the state is left as TurningOff at time 1; Update no longer calls
                // this, and TVToggleLocal sets the state again before the next animation.
                tvState = TvState.TurningOff;
            }
            // Curve values are scaled by 100 and by the overscan and aspect multipliers, so an
            // aspect change during the animation is picked up on the next frame.
            screenStretch.x = tvCurves.turnOnX.Evaluate(tvSwitchAnimationTime) * 100f * overscan.x * aspectRatioMultiplier.x;
            screenStretch.y = tvCurves.turnOnY.Evaluate(tvSwitchAnimationTime) * 100f * overscan.y * aspectRatioMultiplier.y;
            screenMaterial.SetVector("_ScreenStretch", screenStretch);
            screenMaterial.SetColor("_EmissionColor", Color.white * tvCurves.turnOnBrightness.Evaluate(tvSwitchAnimationTime));
            LightIntensity = tvCurves.turnOnLight.Evaluate(tvSwitchAnimationTime);
            volumePowerMultiplier = tvCurves.turnOnLight.Evaluate(tvSwitchAnimationTime);
        } else if (tvState == TvState.TurningOff) {
            tvSwitchAnimationTime += Time.deltaTime / 550f*1000f;
            if (tvSwitchAnimationTime >= 1f) {
                tvSwitchAnimationTime = 1f;
                tvState = TvState.TurningOff;
                // At the end of turn-off the TV is marked off on this instance and the noise
                // animation stops.
                tvOn = false;
                animateNoiseTV = false;
                screenMaterial.SetColor("_EmissionColor", Color.black);
            }
            else {
                screenStretch.x = tvCurves.turnOffX.Evaluate(tvSwitchAnimationTime) * 100f * overscan.x * aspectRatioMultiplier.x;
                screenStretch.y = tvCurves.turnOffY.Evaluate(tvSwitchAnimationTime) * 100f * overscan.y * aspectRatioMultiplier.y;
            }
            screenMaterial.SetVector("_ScreenStretch", screenStretch);
            LightIntensity = tvCurves.turnOffLight.Evaluate(tvSwitchAnimationTime);
            volumePowerMultiplier = tvCurves.turnOffLight.Evaluate(tvSwitchAnimationTime);
        }
    }


    public void OnTextureShareStart(Texture2D texture) {
        // Point filtering for pixel modes with subpixel stretch, trilinear otherwise.
        screenReceiver.FilterMode = Pixel.subpixelStretch ? FilterMode.Point : FilterMode.Trilinear;
        
        // Clearing tempDisabling cancels a pending off-texture switch from an earlier
        // OnTextureShareStop.
        tempDisabling = false;
        animateNoiseTV = false;
        receivingTexture = true;
        // Removes any offset left by the noise jitter.
        screenMaterial.SetTextureOffset("_EmissionMap", Vector2.zero);

        if (connectedGameSystem != null && connectedGameSystem.Game != null)
            Scanlines = connectedGameSystem.Game.scanlines;
    }

    public void OnTextureShareChange(Texture2D texture) {
        Texture = texture;
        // Examples, with 4:3 taken as 1: a game aspect of 0 with a 320x240 frame gives 1.333/1.333
        // = 1, so the multiplier is (1, 1); a game aspect of 16/9 gives 1.333, so (1, 1.333); a
        // game aspect of 1 gives 0.75, so (1.333, 1). A negative aspect, or no game, uses the
        // frame aspect only for the ffmpeg core at 1.5 or wider, e.g. 1920x1080 gives 1.333.
        float aspect = (float)texture.width / texture.height;
        float textureAspectMultiplier = 1f;
        // A null system or game makes the lifted comparison false and leads to the else branch.
        if (connectedGameSystem?.Game?.aspect >= 0f) { 
            float gameAspect = connectedGameSystem.Game.aspect;
            if (gameAspect == 0) {
                textureAspectMultiplier = aspect / (4f / 3f);
            } else {
                textureAspectMultiplier = (Mathf.Clamp(gameAspect, 0.2f, 10f) / (4f / 3f));
            }
        } else {
            textureAspectMultiplier = aspect >= 1.5f && connectedGameSystem?.Game?.core == "ffmpeg_libretro" ? aspect / (4f / 3f) : 1f;
        }
        // A multiplier below 1 widens x by its inverse; any other stretches y, so one axis always
        // stays 1.
        aspectRatioMultiplier.x = textureAspectMultiplier < 1f ? 1f / textureAspectMultiplier : 1f;
        aspectRatioMultiplier.y = textureAspectMultiplier < 1f ? 1f : textureAspectMultiplier;
        if (tvSwitchAnimationTime >= 1f) { //SPEED v Only update this during a change during the "active" state.
            // While animating, UpdateTVSwitchAnimation applies the new multiplier instead.
            screenStretch.x = overscan.x * aspectRatioMultiplier.x;
            screenStretch.y = overscan.y * aspectRatioMultiplier.y;
            screenMaterial.SetVector("_ScreenStretch", screenStretch);
        }
        // Resetting the cache means the next non-silent PAN is sent even if it equals the one sent
        // before the change.
        lastSoundPanning = "PAN 0 0 0 0";
    }

    public void OnTextureShareStop(Texture2D texture) {
        // Marks the share as ending; a new OnTextureShareStart in the meantime clears the mark.
        tempDisabling = true;
        StartCoroutine(DelayedEnableOffTexture());
    }

    IEnumerator DelayedEnableOffTexture() {
        // Waits one frame before checking the emulator.
        yield return null;
        for (int i = 0; i < 30; i++) {
            // With no emulator, or one that has stopped, the off texture is shown at once.
            if (retroarch == null || !retroarch.isRunning) {
                EnableOffTexture();
                yield break;
            }
        }
        // Otherwise it waits 1.5 seconds of scaled time and switches only if no new share has
        // started.
        yield return new WaitForSeconds(1.5f);
        if (tempDisabling)
            EnableOffTexture();
    }

    public void EnableOffTexture() {
        if (screenReceiver) {
            screenReceiver.Texture = offTexture;
            screenReceiver.WrapMode = TextureWrapMode.Repeat;
            screenReceiver.ResetReceiver();
            Scanlines = true;

            // The off texture is shown at plain overscan with no aspect correction.
            aspectRatioMultiplier = Vector2.one;
            if (tvSwitchAnimationTime >= 1f) { //SPEED v Only update this during a change during the "active" state.
                screenStretch.x = overscan.x * aspectRatioMultiplier.x;
                screenStretch.y = overscan.y * aspectRatioMultiplier.y;
                screenMaterial.SetVector("_ScreenStretch", screenStretch);
            }
        }
        // Only the server closes the emulator process.
        if (retroarch && isServer)
            retroarch.Close();
        animateNoiseTV = true;
        receivingTexture = false;
        tempDisabling = false;
        // Tells the connected system it lost its emulator.
        if (connectedGameSystem != null)
            connectedGameSystem.OnLostRetroarch();
    }

    /// <summary>
    /// Returns the largest grayscale color times intensity among enabled controllers, or 0 when
    /// none are registered.
    /// </summary>
    public static float GetMaxLightsIntensity() {
        float lightIntensity = 0;
        foreach (var screenController in screenControllers) {
            var brightness = screenController.LightColor.grayscale * screenController.LightIntensity;
            if (lightIntensity < brightness)
                lightIntensity = brightness;
        }
        return lightIntensity;
    }

    /// <summary>
    /// Needs Texture, set by OnTextureShareChange. Halves four times: a 640x480 frame gives
    /// 320x240, 160x120, 80x60 and 40x30; the three larger temporaries are released and the
    /// smallest is returned for the caller to release with RenderTexture.ReleaseTemporary.
    /// </summary>
    public RenderTexture GetBlitTexture() {
        
        var iterations = 4;
        var temps = new RenderTexture[iterations];
        temps[0] = RenderTexture.GetTemporary(Texture.width/2, Texture.height/2, 0, RenderTextureFormat.ARGB32);
        for (int i = 1; i < temps.Length; i++)
            temps[i] = RenderTexture.GetTemporary(temps[i-1].width/2, temps[i - 1].height/2, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(Texture, temps[0]);
        for (int i = 0; i < temps.Length - 1; i++)
            Graphics.Blit(temps[i], temps[i + 1]);
        RenderTexture.ReleaseTemporary(temps[0]);
        RenderTexture.ReleaseTemporary(temps[1]);
        RenderTexture.ReleaseTemporary(temps[2]);
        return temps[3];
    }

    /// <summary>
    /// Stores the current emission and light intensity and blacks the screen out; does nothing when
    /// no screen was found.
    /// </summary>
    void SaveAndDisableScreen() {
        if (!screen) return;
        savedEmissionColor = screenMaterial.GetColor("_EmissionColor");
        savedLightIntensity = LightIntensity;
        screenMaterial.SetColor("_EmissionColor", Color.black);
        LightIntensity = 0f;
    }

    void RestoreScreen() {
        if (!screen || savedLightIntensity < 0f) return;
        screenMaterial.SetColor("_EmissionColor", savedEmissionColor);
        LightIntensity = savedLightIntensity;
    }

    /// <summary>
    /// Repeated calls do nothing until RestoreScreens runs.
    /// </summary>
    public static void SaveAndDisableScreens() {
        if (lightSaved) return;
        foreach (var screenController in screenControllers)
            screenController.SaveAndDisableScreen();
        lightSaved = true;
    }

    public static void RestoreScreens() {
        if (!lightSaved) return;
        foreach (var screenController in screenControllers)
            screenController.RestoreScreen();
        lightSaved = false;
    }

    /// <summary>
    /// Re-applies the current quality settings to every enabled controller.
    /// </summary>
    public static void RefreshLightsQuality() {
        foreach (var screenController in screenControllers)
            screenController.RefreshLightQuality();
    }

    public void SetPowerLight(bool enabled) {
        if (powerIndicatorObject != null)
            powerIndicatorObject.SetActive(enabled);
        if (powerEmissiveRenderer != null) {
            // A property block sets the indicator emission on this renderer only, leaving the
            // shared material unchanged.
            var prop = new MaterialPropertyBlock();
            powerEmissiveRenderer.GetPropertyBlock(prop);
            prop.SetColor("_EmissionColor", enabled ? Color.white : Color.black);
            powerEmissiveRenderer.SetPropertyBlock(prop);
        }
    }

    public GameObject DetectScreen() {
        // Prefers a child named screen_mesh with an enabled renderer on it or below it; the
        // screen_mesh object itself is returned even when that renderer sits on a descendant.
        var screenMesh = transform.Find("screen_mesh");
        if (screenMesh && screenMesh.GetComponentInChildren<Renderer>() && screenMesh.GetComponentInChildren<Renderer>().enabled) {
            return screenMesh.gameObject;
        }
        // Falls back to the first renderer on this object or its children, provided it is enabled.
        if (GetComponentInChildren<Renderer>() && GetComponentInChildren<Renderer>().enabled) {
            var firstChild = GetComponentInChildren<Renderer>().gameObject;
            Debug.Log("No 'screen_mesh' found, using first found child with a renderer.");
            return firstChild;
        }
        return null;
    }

    public GameObject GetScreen() => screen;

    IEnumerator UpdateSoundPosition() {
        // Ticks every 0.05 seconds of real time for the life of the component, doing work only
        // while an emulator is running.
        while (true) {
            if (retroarch != null && retroarch.isRunning) {
                string panning = "PAN 0 0 0 0";
                // Any zero factor keeps the silent PAN without computing distances.
                if (volume > 0f && volumePowerMultiplier > 0f && soundMaxVolume > 0f && Settings.RetroarchVolume > 0f)
                {
                    float[] gains = new float[4];
                    float[] distances = new float[2];
                    float[] magnitude = new float[2];
                    Vector3[] direction = new Vector3[2];
                    Vector3[] relativeDir = new Vector3[2];
                    for (int i = 0; i < 2; i++) {
                        // relativeDir x is the direction's component along the head's right axis,
                        // from -1 to 1.
                        direction[i] = speakers[i].position - playerHead.position;
                        magnitude[i] = direction[i].magnitude;
                        relativeDir[i] = playerHead.InverseTransformDirection(direction[i] / magnitude[i]);
                        // Falloff 1/d^1.5 capped at 1: a speaker 4 m away gives 1/8 = 0.125, and
                        // anything within 1 m gives 1.
                        distances[i] = Mathf.Clamp(1f / Mathf.Pow(magnitude[i], 1.5f), 0f, 1f);
                    }
                    // Volume is cubed and the setting squared; with both at 1, power multiplier 1
                    // and the non-VR cap of 1, this is 0.5.
                    var volumeMultiplier = 0.5f * volumePowerMultiplier * soundMaxVolume * (volume)*(volume)*(volume) * (Settings.RetroarchVolume) * (Settings.RetroarchVolume);
                    // The first two gains use (1 - x) for the left then right speaker, the last
                    // two (1 + x); a speaker straight ahead at 1 m gives 0.5 in both of its
                    // entries.
                    gains[0] = (1f - relativeDir[0].x) * distances[0] * volumeMultiplier;
                    gains[1] = (1f - relativeDir[1].x) * distances[1] * volumeMultiplier;
                    gains[2] = (1f + relativeDir[0].x) * distances[0] * volumeMultiplier;
                    gains[3] = (1f + relativeDir[1].x) * distances[1] * volumeMultiplier;
                    panning = "PAN " + string.Join(" ", Array.ConvertAll(gains, x => x.ToString()));
                }
                if (panning != lastSoundPanning && (IsRenderingLight || panning == "PAN 0 0 0 0")) {//Only send PAN if the TV is on, off, or is shutting down. Otherwise, ignore input.
                    lastSoundPanning = panning;
                    retroarch.SendCommand(panning);
                }
            }
            yield return soundUpdateWait;
        }
    }

    private void CreateScreenLights() {
        // Reuses an existing screen_light child or instantiates the prefab, then always places it
        // at the screen center facing the screen's forward axis.
        var screenLightObject = screen.transform.Find("screen_light");
        if (!screenLightObject)
            screenLightObject = Instantiate(Resources.Load<GameObject>("Prefabs/screen_light"), screen.transform).transform;
        screenLightObject.localPosition = screenUV.screenCenter;
        screenLightObject.localRotation = Quaternion.LookRotation(screenUV.screenForward, screenUV.screenUp);
        screenLight = screenLightObject.gameObject.GetComponent<Light>();

        var bezelLightObject = screen.transform.Find("bezel_light");
        // An existing bezel light keeps its own placement; a new one is placed like the screen
        // light and turned 180 degrees about Y.
        if (bezelLightObject == null) {
            bezelLightObject = Instantiate(Resources.Load<GameObject>("Prefabs/bezel_light"), screen.transform).transform;
            bezelLightObject.localPosition = screenLightObject.localPosition;
            bezelLightObject.localRotation = Quaternion.LookRotation(screenUV.screenForward, screenUV.screenUp) * Quaternion.Euler(0f, 180f, 0f);
        }
        bezelLight = bezelLightObject.GetComponentInChildren<Light>();

        // The ambient point light is created fresh on each call.
        var ambientLightObject = new GameObject("ambient_light").transform;
        ambientLightObject.parent = screen.transform;
        ambientLightObject.localPosition = screenUV.screenCenter;
        ambientLight = ambientLightObject.gameObject.AddComponent<Light>();
        ambientLight.type = LightType.Point;
        ambientLight.range = 150f;
        ambientLight.intensity = 0.1f;
        ambientLight.bounceIntensity = 0f;
        ambientLight.shadows = LightShadows.None;
        
        RefreshLightQuality();
    }

    private void RefreshLightQuality() { 
        // Bounce quality 0 disables both bounce and the ambient light, 1 uses the ambient light
        // instead of bounce, 2 uses bounce only; other values change nothing.
        switch(Settings.ScreenLightBounceQuality) {
            case 0:
                screenLight.bounceIntensity = 0f;
                ambientLight.enabled = false;
                break;
            case 1:
                screenLight.bounceIntensity = 0f;
                ambientLight.enabled = true;
                break;
            case 2:
                screenLight.bounceIntensity = 1f;
                ambientLight.enabled = false;
                break;
        }
        // Shadow quality 0 disables shadows; 1 to 4 give soft shadows at Low to VeryHigh
        // resolution; other values change nothing.
        switch (Settings.ScreenLightShadowQuality) {
            case 0:
                screenLight.shadows = LightShadows.None;
                break;
            case 1:
                screenLight.shadows = LightShadows.Soft;
                screenLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
                break;
            case 2:
                screenLight.shadows = LightShadows.Soft;
                screenLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Medium;
                break;
            case 3:
                screenLight.shadows = LightShadows.Soft;
                screenLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.High;
                break;
            case 4:
                screenLight.shadows = LightShadows.Soft;
                screenLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.VeryHigh;
            break;
        }
    }

    private void OnDestroy() {
        // A still-running emulator is closed and the system's control released when this TV is
        // destroyed.
        if (retroarch != null && retroarch.isRunning)
            retroarch.Close();
        connectedGameSystem?.EmptyControlledSystem();
    }
}
