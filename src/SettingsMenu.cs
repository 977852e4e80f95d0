/*
 * Binds an in-game settings panel to the stored Settings values and to the runtime managers for
 * time, season, graphics and display. Start greys out controls that don't apply (no VR, real-time
 * clock on, a non-Oculus SDK) and copies each stored value into its widget. Only after that does
 * it attach the onValueChanged listeners, so those first assignments don't write back through the
 * setters. Update polls outside state every frame, including the network host role, and pulls
 * widgets back into line when something else changes it. Most setters write one Settings field; a
 * few sliders snap while dragging and commit only when the drag ends.
 */
using System.Linq;
using System;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valve.VR;
using TMPro;
using EmuVR.InputManager;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// Holds serialized references to the panel's widgets; each Slider paired with a Text shows its
/// formatted value there.
/// </summary>
public class SettingsMenu : MonoBehaviour
{
    public Toggle realTimeClock;
    public Slider clockTime;
    public Text clockTimeText;
    public Dropdown season;
    public Dropdown gameSpawner;
    public Toggle objectSpawner;
    public Toggle hideBaseboard;
    public Slider retroarchVolume;
    public Text retroarchVolumeText;
    public Toggle disableRiftAudio;
    public Slider menuDistance;
    public Text menuDistanceText;
    public Dropdown randomEvents;
    public Toggle smaa;
    public Slider ssaa;
    public Text ssaaText;
    public Toggle fullscreen;
    public Dropdown resolution;
    public Dropdown aoQuality;
    public Dropdown ssrQuality;
    public Dropdown screenLightColorUpdate;
    public Dropdown screenLightBounceQuality;
    public Dropdown screenLightShadowQuality;
    public Dropdown labelResolution;
    public Dropdown labelFallbackResolution;
    public Toggle disableHUD;
    public Dropdown movementMode;
    public Toggle instantaneousAcceleration;
    public Dropdown rotationMode;
    public Slider snapRotation;
    public Text snapRotationText;
    public Slider smoothRotationSpeed;
    public Text smoothRotationSpeedText;
    public Toggle altHandPhysics;
    public Slider playerScale;
    public Text playerScaleText;
    public Dropdown viveTouchMode;
    public Toggle startMouseLocked;
    public Dropdown gunAlignmentDirection;
    public Slider gunAlignment;
    public Text gunAlignmentText;
    public Dropdown gunGripTrigger;
    public Dropdown gunGripAction;
    public Dropdown gunPointUp;
    public Dropdown gunPointDown;
    public Toggle gunVibration;
    public Toggle gunTwoHanded;
    public Slider gunRecoil;
    public Text gunRecoilText;

    /// <summary>
    /// Last screen size that DetectResolution matched against the dropdown; Update compares against
    /// it to notice resizes that land after a fullscreen switch.
    /// </summary>
    private Resolution previousResolution;
    /// <summary>
    /// Set when DetectResolution changes the dropdown from code, so the resulting SetResolution
    /// call returns without requesting a resolution; SetResolution clears it.
    /// </summary>
    private bool ignoreResolution;
    /// <summary>
    /// Fullscreen state seen on the last check. It starts false, so if the game starts fullscreen
    /// the first Update rebuilds the list once more.
    /// </summary>
    private bool wasFullscreen;
    /// <summary>
    /// Guards SetRealTimeClock while Update mirrors TimeManager.RealTime into the toggle, so the
    /// sync doesn't push the same value back.
    /// </summary>
    private bool realTimeClockIgnoreChange;

    /// <summary>
    /// Count of quick, unchanged drag-ends kept by CheckEasterEggClick.
    /// </summary>
    private int eggClickCount;
    /// <summary>
    /// Real time of the previous drag-end, or -1 after an unlock. Because realtimeSinceStartup is
    /// never negative, -1 always makes the next gap exceed 0.5 s.
    /// </summary>
    private float lastEggClickTime = -1;

    private void Start()
    {
        // Without VR, locomotion, hand, scale, menu distance and most gun controls are disabled;
        // gunAlignmentDirection, gunGripAction and startMouseLocked stay usable.
        if (!PlayerVRSetup.VREnabled)
        {
            SetInteractable(menuDistance, false);
            SetInteractable(movementMode, false);
            SetInteractable(instantaneousAcceleration, false);
            SetInteractable(rotationMode, false);
            SetInteractable(snapRotation, false);
            SetInteractable(smoothRotationSpeed, false);
            SetInteractable(altHandPhysics, false);
            SetInteractable(playerScale, false);
            SetInteractable(gunAlignment, false);
            SetInteractable(gunGripTrigger, false);
            SetInteractable(gunPointUp, false);
            SetInteractable(gunPointDown, false);
            SetInteractable(gunVibration, false);
            SetInteractable(gunTwoHanded, false);
            SetInteractable(gunRecoil, false);
        }

        // The manual clock slider is locked while real time drives the clock; SetRealTimeClock and
        // Update unlock it later.
        if (TimeManager.RealTime)
            SetInteractable(clockTime, false);

        // The SDK may get turned on after this component is initialized, but only disable the option in the
        // Rift SDK because the audio may not be routed to the Rift headphones if this setting is enabled (at
        // least for Vive Pro). The Windows speech API will be used instead when this setting is enabled.
        if (PlayerVRSetup.VRMode != PlayerVRSetup.VRSDK.Oculus)
            SetInteractable(disableRiftAudio, false);

        // Starts disabled; Update enables it once SteamVRInput reports a Vive controller.
        SetInteractable(viveTouchMode, false);

        realTimeClock.isOn = TimeManager.RealTime;
        clockTime.value = TimeManager.Time;
        SetClockText(clockTime.value);
        season.value = Settings.Season;
        gameSpawner.value = Settings.StartSpawn;
        objectSpawner.isOn = Settings.StartSpawnObjects;
        hideBaseboard.isOn = Settings.HideBaseboard;
        retroarchVolume.value = Settings.RetroarchVolume;
        retroarchVolumeText.text = (retroarchVolume.value * 100).ToString("f0") + "%";
        disableRiftAudio.isOn = Settings.DisableRiftHeadphones;
        menuDistance.value = Settings.MenuDistance;
        menuDistanceText.text = menuDistance.value.ToString("f1");
        // A negative stored value shows as the first option here, and Update skips syncing while
        // the value is negative.
        randomEvents.value = Mathf.Max(0, Settings.RandomEvents);
        smaa.isOn = Settings.SMAA;
        ssaa.value = Settings.SSAA;
        ssaaText.text = ssaa.value.ToString("f1");
        fullscreen.isOn = Screen.fullScreen;
        aoQuality.value = Settings.AO;
        ssrQuality.value = Settings.SSR;
        screenLightColorUpdate.value = Settings.ScreenLightColorUpdate;
        screenLightBounceQuality.value = Settings.ScreenLightBounceQuality;
        screenLightShadowQuality.value = Settings.ScreenLightShadowQuality;
        labelResolution.value = Settings.LabelTextureQuality;
        labelFallbackResolution.value = Settings.LabelTextFallbackQuality;
        disableHUD.isOn = Settings.HideHUD;
        // Teleport maps to option 0; rotationMode is the reverse, with smooth rotation at option
        // 1.
        movementMode.value = Settings.TeleportModeUI ? 0 : 1;
        instantaneousAcceleration.isOn = Settings.InstantaneousAcceleration;
        rotationMode.value = Settings.SmoothRotation ? 1 : 0;
        snapRotation.value = Settings.SnapRotationValue;
        snapRotationText.text = Settings.SnapRotationValue.ToString();
        smoothRotationSpeed.value = Settings.SmoothRotationSpeed;
        smoothRotationSpeedText.text = Settings.SmoothRotationSpeed.ToString();
        altHandPhysics.isOn = Settings.AltHandPhysics;
        // Lowering the minimum first lets a saved scale below the slider's range, such as one at
        // the 0.2 floor set by SetDelayedPlayerScale, load without being clamped up.
        playerScale.minValue = Mathf.Min(playerScale.minValue, Settings.PlayerScale);
        playerScale.value = Settings.PlayerScale;
        playerScaleText.text = Settings.PlayerScale.ToString("f1");
        viveTouchMode.value = (int)Settings.ViveTouchMode;
        startMouseLocked.isOn = Settings.StartMouseLocked;
        gunAlignmentDirection.value = Settings.GunAlignment >= 0 ? 0 : 1;
        // The maximum is raised to fit a saved alignment's magnitude above it. The sign lives in
        // the direction dropdown and the slider holds only the magnitude.
        gunAlignment.maxValue = Mathf.Max(gunAlignment.maxValue, Mathf.Abs(Settings.GunAlignment));
        gunAlignment.value = Mathf.Abs(Settings.GunAlignment);
        gunAlignmentText.text = Mathf.Abs(Settings.GunAlignment).ToString("f1");
        gunGripTrigger.value = Settings.GunGripTrigger;
        gunGripAction.value = Settings.GunGripAction;
        gunPointUp.value = Settings.GunPointUp;
        gunPointDown.value = Settings.GunPointDown;
        gunVibration.isOn = Settings.GunVibration;
        // The toggle shows the inverse of the stored one-handed flag.
        gunTwoHanded.isOn = !Settings.GunOneHanded;
        gunRecoil.value = Settings.GunRecoil;
        gunRecoilText.text = Settings.GunRecoil.ToString();

        // Each lambda drops the event argument, and the setter rereads the widget itself.
        realTimeClock.onValueChanged.AddListener((a) => { SetRealTimeClock(); });
        clockTime.onValueChanged.AddListener((a) => { SetClockTime(); });
        season.onValueChanged.AddListener((a) => { SetSeason(); });
        gameSpawner.onValueChanged.AddListener((a) => { SetGameSpawner(); });
        objectSpawner.onValueChanged.AddListener((a) => { SetObjectSpawner(); });
        hideBaseboard.onValueChanged.AddListener((a) => { SetHideBaseboard(); });
        retroarchVolume.onValueChanged.AddListener((a) => { SetRetroarchVolume(); });
        disableRiftAudio.onValueChanged.AddListener((a) => { SetDisableRiftAudio(); });
        menuDistance.onValueChanged.AddListener((a) => { SetMenuDistance(); });
        // Menu distance, SSAA and player scale work in two steps: onValueChanged only snaps and
        // labels the slider, and the DragEventHandler added here commits the value when a drag
        // ends.
        menuDistance.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => { SetDelayedMenuDistance(); });
        randomEvents.onValueChanged.AddListener((a) => { SetRandomEvents(); });
        smaa.onValueChanged.AddListener((a) => { SetSMAA(); });
        ssaa.onValueChanged.AddListener((a) => { SetSSAA(); });
        ssaa.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => { SetDelayedSSAA(); });
        fullscreen.onValueChanged.AddListener((a) => { SetFullscreen(); });
        resolution.onValueChanged.AddListener((a) => { SetResolution(); });
        aoQuality.onValueChanged.AddListener((a) => { SetAOQuality(); });
        ssrQuality.onValueChanged.AddListener((a) => { SetSSRQuality(); });
        screenLightColorUpdate.onValueChanged.AddListener((a) => { SetScreenLightColorUpdate(); });
        screenLightBounceQuality.onValueChanged.AddListener((a) => { SetScreenLightBounceQuality(); });
        screenLightShadowQuality.onValueChanged.AddListener((a) => { SetScreenLightShadowQuality(); });
        labelResolution.onValueChanged.AddListener((a) => { SetLabelResolution(); });
        labelFallbackResolution.onValueChanged.AddListener((a) => { SetLabelFallbackResolution(); });
        disableHUD.onValueChanged.AddListener((a) => { SetDisableHUD(); });
        movementMode.onValueChanged.AddListener((a) => { SetMovementMode(); });
        instantaneousAcceleration.onValueChanged.AddListener((a) => { SetInstantaneousAcceleration(); });
        rotationMode.onValueChanged.AddListener((a) => { SetRotationMode(); });
        snapRotation.onValueChanged.AddListener((a) => { SetSnapRotationValue(); });
        smoothRotationSpeed.onValueChanged.AddListener((a) => { SetSmoothRotationSpeed(); });
        altHandPhysics.onValueChanged.AddListener((a) => { SetAltHandPhysics(); });
        playerScale.onValueChanged.AddListener((a) => { SetPlayerScale(); });
        playerScale.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => { SetDelayedPlayerScale(); });
        viveTouchMode.onValueChanged.AddListener((a) => { SetViveTouchMode(); });
        startMouseLocked.onValueChanged.AddListener((a) => { SetStartMouseLocked(); });
        // The direction dropdown and the magnitude slider both feed the same signed setter.
        gunAlignmentDirection.onValueChanged.AddListener((a) => { SetGunAlignment(); });
        gunAlignment.onValueChanged.AddListener((a) => { SetGunAlignment(); });
        gunGripTrigger.onValueChanged.AddListener((a) => { SetGunGripTrigger(); });
        gunGripAction.onValueChanged.AddListener((a) => { SetGunGripAction(); });
        gunPointUp.onValueChanged.AddListener((a) => { SetGunPointUp(); });
        gunPointDown.onValueChanged.AddListener((a) => { SetGunPointDown(); });
        gunVibration.onValueChanged.AddListener((a) => { SetGunVibration(); });
        gunTwoHanded.onValueChanged.AddListener((a) => { SetGunTwoHanded(); });
        gunRecoil.onValueChanged.AddListener((a) => { SetGunRecoil(); });

        // Built last; it also selects the current screen size through DetectResolution.
        PopulateResolutions();
    }

    /// <summary>
    /// Polls outside state each frame and forces the widgets to match it, because time, season,
    /// HUD, random events and the network role can change outside this menu.
    /// </summary>
    private void Update()
    {
        if (realTimeClock.isOn != TimeManager.RealTime)
        {
            // The flag stops the toggle's listener from writing RealTime back while the toggle is
            // only being mirrored.
            realTimeClockIgnoreChange = true;
            realTimeClock.isOn = TimeManager.RealTime;
            SetInteractable(clockTime, !realTimeClock.isOn);
            realTimeClockIgnoreChange = false;
        }

        // Keeps the slider and label moving with the game clock, including in real-time mode,
        // where SetClockTime ignores the resulting event.
        if (clockTime.value != TimeManager.Time)
        {
            clockTime.value = TimeManager.Time;
            SetClockText(clockTime.value);
        }

        // Instantaneous acceleration can only be changed in VR and outside teleport mode.
        if (instantaneousAcceleration.interactable != (!Settings.TeleportMode && PlayerVRSetup.VREnabled))
            SetInteractable(instantaneousAcceleration, !Settings.TeleportMode && PlayerVRSetup.VREnabled);

        // SMAA is forced off once SSAA is at 0.5 or below, and the Settings value and renderer are
        // updated to match.
        if (smaa.isOn && ssaa.value <= 0.5f)
        {
            smaa.isOn = false;
            SetSMAA();
        }

        // When entering/exiting fullscreen mode, there may be a delay before the new resolution takes effect
        // The option for entering fullscreen at a custom resolution doesn't exist so we may need to adjust it
        if (previousResolution.width != Screen.width || previousResolution.height != Screen.height)
            DetectResolution();

        // A fullscreen switch changes which list applies, so the toggle is resynced and the
        // options are rebuilt.
        if (wasFullscreen != Screen.fullScreen)
        {
            wasFullscreen = Screen.fullScreen;
            fullscreen.isOn = Screen.fullScreen;
            PopulateResolutions();
        }

        // SeasonManager.SavedSeason overrides the dropdown; setting the value here fires SetSeason
        // with that same index.
        if (season.value != SeasonManager.SavedSeason)
            season.value = SeasonManager.SavedSeason;

        // Only one rotation row is shown at a time: the speed row in smooth mode, the snap-angle
        // row otherwise. Comparing the active state first avoids calling SetActive every frame.
        if (smoothRotationSpeed.transform.parent.gameObject.activeSelf != Settings.SmoothRotation)
        {
            smoothRotationSpeed.transform.parent.gameObject.SetActive(Settings.SmoothRotation);
            snapRotation.transform.parent.gameObject.SetActive(!Settings.SmoothRotation);
        }

        // A negative RandomEvents value leaves the dropdown where it is.
        if (randomEvents.value != Settings.RandomEvents && Settings.RandomEvents >= 0)
            randomEvents.value = Settings.RandomEvents;

        if (disableHUD.isOn != Settings.HideHUD)
            disableHUD.isOn = Settings.HideHUD;

        // The touch-mode dropdown is usable only with a Vive controller.
        if (viveTouchMode.interactable != SteamVRInput.IsViveController)
            SetInteractable(viveTouchMode, SteamVRInput.IsViveController);

        // Room-wide settings can only be edited where the Mirror server is active; elsewhere they
        // are locked.
        bool isServer = NetworkServer.active;

        // The season control's state stands for the whole group, so the loop runs only when the
        // server role changes.
        if (season.interactable != isServer)
        {
            // altHandPhysics joins the group only in VR; otherwise its null entry is skipped and
            // it stays disabled from Start.
            foreach (UnityEngine.UI.Selectable setting in new UnityEngine.UI.Selectable[] { season, randomEvents, gameSpawner, objectSpawner, hideBaseboard,
                PlayerVRSetup.VREnabled ? altHandPhysics : null })
            {
                if (setting == null)
                    continue;

                SetInteractable(setting, isServer);

                // The tooltip may sit under the control itself or elsewhere under its parent row.
                Tooltip tooltip = setting.GetComponentInChildren<Tooltip>() ?? setting.transform.parent.GetComponentInChildren<Tooltip>();

                // Becoming server removes the red guest notice. Becoming a guest trims trailing
                // line breaks and then appends the notice, so repeated role changes don't pile up
                // blank lines.
                if (isServer)
                    tooltip.text.text = tooltip.text.text.Replace("\n\n<color=#ff5555>This can't be changed while you're\na guest in your friend's room.</color>", "");
                else
                    tooltip.text.text = tooltip.text.text.Trim(new char[] { '\r', '\n' }) + "\n\n<color=#ff5555>This can't be changed while you're\na guest in your friend's room.</color>";
            }
        }
    }

    /// <summary>
    /// Sets the Selectable's own flag and forwards it to an InteractableUIController on the same
    /// object when one exists.
    /// </summary>
    public static void SetInteractable(UnityEngine.UI.Selectable selectable, bool interactable)
    {
        selectable.interactable = interactable;

        InteractableUIController ctrl = selectable.GetComponent<InteractableUIController>();
        if (ctrl)
            ctrl.SetInteractable(interactable);
    }

    /// <summary>
    /// Rebuilds the list. Index 0 is always Custom, followed by either the fullscreen modes or the
    /// windowed sizes that fit the desktop.
    /// </summary>
    private void PopulateResolutions()
    {
        resolution.ClearOptions();
        resolution.options.Add(new Dropdown.OptionData("Custom"));

        if (Screen.fullScreen)
        {
            foreach (Resolution res in GraphicSettingsManager.Resolutions)
                resolution.options.Add(new Dropdown.OptionData(res.width + "x" + res.height));
        }
        else
        {
            foreach (Resolution res in GraphicSettingsManager.WindowedResolutions)
            {
                // Can't select a windowed resolution higher than the desktop res
                if (res.width > Screen.currentResolution.width || res.height > Screen.currentResolution.height)
                    continue;

                resolution.options.Add(new Dropdown.OptionData(res.width + "x" + res.height));
            }
        }

        // Resets the selection before DetectResolution picks the entry that matches the current
        // screen.
        resolution.value = -1;
        // The row's label names the mode whose list is shown.
        resolution.transform.parent.GetComponentInChildren<Text>().text = Screen.fullScreen ? "Resolution (Fullscreen)" : "Resolution (Windowed)";

        DetectResolution();
    }

    /// <summary>
    /// Selects the option whose text exactly equals the current WIDTHxHEIGHT, falling back to
    /// Custom at index 0. For example, a 1600x900 window with no such entry selects Custom.
    /// </summary>
    private void DetectResolution()
    {
        // Recording the size first means Update won't call this again until the screen changes.
        previousResolution.width = Screen.width;
        previousResolution.height = Screen.height;

        int validIndex = -1;
        bool found = false;

        for (int i = 0; i < resolution.options.Count; i++)
        {
            if (resolution.options[i].text == Screen.width + "x" + Screen.height)
            {
                validIndex = i;
                found = true;
                break;
            }
        }

        if (!found)
            validIndex = 0;

        // The flag is set only when the value really changes; an unchanged Dropdown value fires no
        // event, so a flag set then would swallow the user's next pick.
        if (resolution.value != validIndex)
        {
            ignoreResolution = true;
            resolution.value = validIndex;
        }
    }

    private void SetRealTimeClock()
    {
        if (realTimeClockIgnoreChange)
            return;
        
        TimeManager.RealTime = realTimeClock.isOn;
        SetInteractable(clockTime, !realTimeClock.isOn);
    }

    /// <summary>
    /// Ignored in real-time mode, where the slider only mirrors the clock.
    /// </summary>
    private void SetClockTime()
    {
        if (TimeManager.RealTime)
            return;

        TimeManager.Time = clockTime.value;
        SetClockText(TimeManager.Time);
    }

    /// <summary>
    /// time is a fraction of a day. For example, 0.75 is 18 hours and shows 18:00, while 0.5104 is
    /// 12.2496 hours and shows 12:14.
    /// </summary>
    private void SetClockText(float time)
    {
        TimeSpan span = TimeSpan.FromDays(time);
        clockTimeText.text = span.Hours.ToString("00") + ":" + span.Minutes.ToString("00");
    }

    private void SetSeason()
    {
        SeasonManager.SetSeason(season.value);
    }

    private void SetGameSpawner()
    {
        Settings.StartSpawn = gameSpawner.value;
    }

    private void SetObjectSpawner()
    {
        Settings.StartSpawnObjects = objectSpawner.isOn;
    }

    private void SetHideBaseboard()
    {
        Settings.HideBaseboard = hideBaseboard.isOn;
        BaseboardController.SetHidden(hideBaseboard.isOn);
    }

    /// <summary>
    /// Snaps to 5% steps before labelling and saving. For example, 0.63 gives 63 / 5 = 12.6, which
    /// rounds to 13, times 0.05 = 0.65, shown as 65%. Assigning the snapped value refires this
    /// method, which then finds it already on a step.
    /// </summary>
    private void SetRetroarchVolume()
    {
        retroarchVolume.value = Mathf.RoundToInt(retroarchVolume.value * 100 / 5) * 0.05f;
        retroarchVolumeText.text = (retroarchVolume.value * 100).ToString("f0") + "%";
        Settings.RetroarchVolume = retroarchVolume.value;
    }

    private void SetDisableRiftAudio()
    {
        Settings.DisableRiftHeadphones = disableRiftAudio.isOn;
    }

    /// <summary>
    /// Only rounds to one decimal and updates the label; SetDelayedMenuDistance saves the value.
    /// </summary>
    private void SetMenuDistance()
    {
        menuDistance.value = (float)Math.Round(menuDistance.value, 1);
        menuDistanceText.text = menuDistance.value.ToString("f1");
    }

    /// <summary>
    /// Commits the distance when a drag ends, then calls MainMenu.UpdateDistance so the stored
    /// value is applied.
    /// </summary>
    private void SetDelayedMenuDistance()
    {
        Settings.MenuDistance = menuDistance.value;
        MainMenu.UpdateDistance();
    }

    private void SetRandomEvents()
    {
        Settings.RandomEvents = randomEvents.value;
    }

    private void SetSMAA()
    {
        Settings.SMAA = smaa.isOn;
        GraphicSettingsManager.SetSMAA(smaa.isOn);
    }

    /// <summary>
    /// Rounds to one decimal; any result under 0.5 becomes 0.25 and is labelled with two decimals.
    /// For example, 0.4 shows 0.25 and 1.26 shows 1.3.
    /// </summary>
    private void SetSSAA()
    {
        ssaa.value = (float)Math.Round(ssaa.value, 1);
        if (ssaa.value < 0.5f)
            ssaa.value = 0.25f;
        ssaaText.text = ssaa.value.ToString(ssaa.value >= 0.5f ? "f1" : "f2");
    }

    /// <summary>
    /// Outside VR, a streak of quick drag-ends that leave the value equal to the saved one lowers
    /// the minimum to 0.25 and locks the slider for 1.5 seconds. Either way the value is then saved
    /// and applied. In VR the &amp;&amp; short-circuits, so no clicks are counted.
    /// </summary>
    private void SetDelayedSSAA()
    {
        if (!PlayerVRSetup.VREnabled && CheckEasterEggClick(Settings.SSAA == ssaa.value))
        {
            ssaa.minValue = 0.25f;

            SetInteractable(ssaa, false);
            GameManager.SecretFound();
            CoroutineManager.Instance.Invoke(() => { SetInteractable(ssaa, true); }, 1.5f);
        }

        Settings.SSAA = ssaa.value;
        GraphicSettingsManager.SetSSAALevel(ssaa.value);
    }

    /// <summary>
    /// In the editor the toggle is forced back off and nothing else happens. Otherwise a switch is
    /// requested only when the toggle differs from the real state, so Update's resync of the toggle
    /// doesn't trigger a second switch.
    /// </summary>
    private void SetFullscreen()
    {
        if (Application.isEditor)
        {
            fullscreen.isOn = false;
            return;
        }

        if (fullscreen.isOn != Screen.fullScreen)
            GraphicSettingsManager.SetFullscreen(fullscreen.isOn);
    }

    /// <summary>
    /// Custom at index 0 does nothing, and selections made from code are skipped through
    /// ignoreResolution. Otherwise the text is split on 'x' and both halves must parse; for
    /// example, 1280x720 gives w 1280 and h 720.
    /// </summary>
    private void SetResolution()
    {
        if (ignoreResolution || resolution.value == 0)
        {
            ignoreResolution = false;
            return;
        }

        string[] options = resolution.options[resolution.value].text.Split('x');

        if (options.Length != 2)
            return;

        if (!int.TryParse(options[0], out int w))
            return;

        if (!int.TryParse(options[1], out int h))
            return;

        if (Application.isEditor)
            return;

        GraphicSettingsManager.SetResolution(w, h);
    }

    private void SetAOQuality()
    {
        Settings.AO = aoQuality.value;
        GraphicSettingsManager.SetAOQuality(aoQuality.value);
    }

    private void SetSSRQuality()
    {
        Settings.SSR = ssrQuality.value;
        GraphicSettingsManager.SetSSRQuality(ssrQuality.value);
    }

    private void SetScreenLightColorUpdate()
    {
        Settings.ScreenLightColorUpdate = screenLightColorUpdate.value;
    }

    private void SetScreenLightBounceQuality()
    {
        Settings.ScreenLightBounceQuality = screenLightBounceQuality.value;
    }

    private void SetScreenLightShadowQuality()
    {
        Settings.ScreenLightShadowQuality = screenLightShadowQuality.value;
    }

    private void SetLabelResolution()
    {
        Settings.LabelTextureQuality = labelResolution.value;
    }

    private void SetLabelFallbackResolution()
    {
        Settings.LabelTextFallbackQuality = labelFallbackResolution.value;
    }

    private void SetDisableHUD()
    {
        Settings.HideHUD = disableHUD.isOn;
    }

    private void SetMovementMode()
    {
        Settings.TeleportMode = movementMode.value == 0;
    }

    private void SetInstantaneousAcceleration()
    {
        Settings.InstantaneousAcceleration = instantaneousAcceleration.isOn;
    }

    private void SetRotationMode()
    {
        Settings.SmoothRotation = rotationMode.value == 1;
    }

    /// <summary>
    /// Rounds to the nearest multiple of 5. For example, 22 gives 4.4, which rounds to 4, for 20,
    /// while 23 gives 25. Math.Round sends halves to the even number, so 12.5 becomes 10.
    /// </summary>
    private void SetSnapRotationValue()
    {
        Settings.SnapRotationValue = (int)(5 * Math.Round(snapRotation.value / 5f));
        snapRotation.value = Settings.SnapRotationValue;
        snapRotationText.text = Settings.SnapRotationValue.ToString();
    }

    private void SetSmoothRotationSpeed()
    {
        smoothRotationSpeed.value = (float)Math.Round(smoothRotationSpeed.value, 1);
        smoothRotationSpeedText.text = smoothRotationSpeed.value.ToString("f1");
        Settings.SmoothRotationSpeed = smoothRotationSpeed.value;
    }

    /// <summary>
    /// Only saved and applied where the server is active; Update also disables the toggle for
    /// guests.
    /// </summary>
    private void SetAltHandPhysics()
    {
        if (NetworkServer.active)
        {
            Settings.AltHandPhysics = altHandPhysics.isOn;
            HandGrabber.RefreshHandPhysicsMode();
        }
    }

    /// <summary>
    /// Only rounds to one decimal and updates the label; SetDelayedPlayerScale saves the value.
    /// </summary>
    private void SetPlayerScale()
    {
        playerScale.value = (float)Math.Round(playerScale.value, 1);

        playerScaleText.text = playerScale.value.ToString("f1");
    }

    /// <summary>
    /// In VR, a quick unchanged streak lowers the minimum to 0.2 and locks the slider for 1.5
    /// seconds. The saved value is applied at 0.8 times, so a setting of 1.0 gives
    /// PlayerVRSetup.PlayerScale 0.8.
    /// </summary>
    private void SetDelayedPlayerScale()
    {
        if (PlayerVRSetup.VREnabled && CheckEasterEggClick(Settings.PlayerScale == playerScale.value))
        {
            playerScale.minValue = 0.2f;
            SetInteractable(playerScale, false);
            GameManager.SecretFound();
            CoroutineManager.Instance.Invoke(() => { SetInteractable(playerScale, true); }, 1.5f);
        }

        Settings.PlayerScale = playerScale.value;
        PlayerVRSetup.PlayerScale = Settings.PlayerScale * 0.8f;
    }

    // Test for pressing the button rapidly 4 times to unlock the extreme player scale and SSAA minimum
    private bool CheckEasterEggClick(bool sameValue)
    {
        // A drag-end counts only if the value is unchanged and comes within 0.5 s of the previous
        // one. The first drag-end of a streak leaves the count at 0, so the unlock happens on the
        // fifth drag-end in a row.
        if (sameValue && Time.realtimeSinceStartup - lastEggClickTime <= 0.5f)
        {
            eggClickCount++;
            if (eggClickCount >= 4)
            {
                // Resetting the time to -1 means the next drag-end can't continue this streak.
                lastEggClickTime = -1;
                eggClickCount = 0;
                return true;
            }
        }
        else
        {
            eggClickCount = 0;
        }

        // Recorded on every call, counted or not, so each drag-end opens a new 0.5 s window.
        lastEggClickTime = Time.realtimeSinceStartup;

        return false;
    }

    private void SetViveTouchMode()
    {
        // The dropdown index is cast straight to the enum, so the option order must match
        // ViveTouchMode's values.
        Settings.ViveTouchMode = (EmuVR.InputManager.ViveTouchMode)viveTouchMode.value;
    }

    private void SetStartMouseLocked()
    {
        Settings.StartMouseLocked = startMouseLocked.isOn;
    }

    /// <summary>
    /// Combines direction and magnitude into one signed value; for example, direction 1 with
    /// magnitude 2.5 saves -2.5 and labels 2.5. ForceShowHandsTime is stamped with the current real
    /// time on every change.
    /// </summary>
    private void SetGunAlignment()
    {
        float value = gunAlignmentDirection.value == 0 ? gunAlignment.value : -gunAlignment.value;
        gunAlignmentText.text = Mathf.Abs(value).ToString("f1");
        Settings.GunAlignment = value;
        LightgunController.ForceShowHandsTime = Time.realtimeSinceStartup;
    }

    private void SetGunGripTrigger()
    {
        Settings.GunGripTrigger = gunGripTrigger.value;
    }

    private void SetGunGripAction()
    {
        Settings.GunGripAction = gunGripAction.value;
    }

    private void SetGunPointUp()
    {
        Settings.GunPointUp = gunPointUp.value;
    }

    private void SetGunPointDown()
    {
        Settings.GunPointDown = gunPointDown.value;
    }

    private void SetGunVibration()
    {
        Settings.GunVibration = gunVibration.isOn;
    }

    private void SetGunTwoHanded()
    {
        Settings.GunOneHanded = !gunTwoHanded.isOn;
    }

    private void SetGunRecoil()
    {
        // The slider value is truncated to an int, so 2.9 saves and shows as 2.
        Settings.GunRecoil = (int)gunRecoil.value;
        gunRecoilText.text = Settings.GunRecoil.ToString();
    }
}
