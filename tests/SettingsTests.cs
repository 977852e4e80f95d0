/*
 * Tests the settings menu, the first-run wizard and the settings file against a scene built by
 * hand. Each test starts the game, builds the menu with SettingsScene (and, in the first test, the
 * room and the wizard), runs frames, then drives controls and checks the saved file, the room's
 * components and the engine's state. SettingsScene fills SettingsMenu's public fields by
 * reflection, one row per field, sizing sliders and dropdowns from its two tables. It sends clicks
 * and pointer releases through the event system.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;
using static GameTest;

public class SettingsTests : GameTest
{
    [Fact]
    public void MenuShowsTheFileWritesAndAppliesChangesAndTheWizardSavesRandomEvents()
    {
        // Summer: the test room has no seasonal decorations to load.
        WriteText("Saved Data/settings.ini", "season = \"1\"\r\nssr = \"3\"\r\nsnap_rotation_value = \"30\"\r\n");
        Start();
        var room = SettingsScene.BuildRoom();
        SettingsMenu menu = SettingsScene.BuildMenu();
        SettingsWizard wizard = SettingsScene.BuildWizard();
        // This frame lets the menu and the wizard start up, after which the controls hold the
        // file's values. Since the resolution dropdown is built with no options, 1920x1080 must
        // come from the menu's own list.
        Engine.Frame();

        Assert.Equal(3, menu.ssrQuality.value);
        Assert.Equal(30f, menu.snapRotation.value);
        Assert.Equal("1920x1080", menu.resolution.options[menu.resolution.value].text);
        Assert.True(wizard != null);

        menu.hideBaseboard.isOn = true;
        menu.ssrQuality.value = 5;
        menu.smaa.isOn = false;
        // The test expects 1.46 to end up as 1.5, both in the file and as the eye texture scale,
        // and only after the pointer is let go on the next line.
        menu.ssaa.value = 1.46f;
        SettingsScene.Release(menu.ssaa.gameObject);
        menu.resolution.value = menu.resolution.options.FindIndex(o => o.text == "1280x720");
        // High is the third choice, so its listener calls SetValue(2). Confirm then saves that as
        // random_events "2", and the menu shows 2.
        SettingsScene.Click(wizard.transform.Find("High").gameObject);
        SettingsScene.Click(wizard.transform.Find("Confirm").gameObject);
        // A tenth of a second is enough for the file and the room to change. The wizard is
        // destroyed by then, which Unity's == reports as null.
        Engine.RunFor(0.1f);

        string ini = File.ReadAllText("Saved Data/settings.ini");
        Assert.Contains("hide_baseboard = \"true\"", ini);
        Assert.Contains("ssr = \"5\"", ini);
        Assert.Contains("smaa = \"false\"", ini);
        Assert.Contains("ssaa = \"1.5\"", ini);
        Assert.Contains("win_res = \"1280x720\"", ini);
        Assert.Contains("random_events = \"2\"", ini);
        Assert.Contains("snap_rotation_value = \"30\"", ini);
        // As the test expects: smaa off leaves the layer with no antialiasing, and an ssr value of
        // 5 enables SSR with the Higher preset.
        Assert.False(room.baseboard.enabled);
        Assert.True(room.volume.profile.GetSetting<ScreenSpaceReflections>().enabled.value);
        Assert.Equal(ScreenSpaceReflectionPreset.Higher, room.volume.profile.GetSetting<ScreenSpaceReflections>().preset.value);
        Assert.Equal(PostProcessLayer.Antialiasing.None, room.layer.antialiasingMode);
        Assert.Equal(1.5f, UnityEngine.XR.XRSettings.eyeTextureResolutionScale);
        Assert.Equal(1280, Screen.width);
        Assert.True(wizard == null);
        Assert.Equal(2, menu.randomEvents.value);
        // Any logged exception fails the test, even when every value above matched.
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // In VR a new player scale, let go on the slider, turns the view black at once; it clears over
    // the fader's seconds.
    [Fact]
    public void ANewPlayerScaleFadesTheView()
    {
        VRScene.Start("Oculus");
        SettingsMenu menu = SettingsScene.BuildMenu();
        Engine.Frame();
        ScreenFader fader = PlayerVRSetup.PlayerCamera.GetComponent<ScreenFader>();
        Assert.False(fader.fadeRenderer.enabled);

        menu.playerScale.value = 1.2f;
        SettingsScene.Release(menu.playerScale.gameObject);
        Engine.RunFor(0.05f);
        // A slider value of 1.2 must give the rig an x scale of 0.96, checked to three decimals.
        Assert.Equal(0.96f, PlayerVRSetup.PlayerRig.lossyScale.x, 3);
        Assert.True(fader.fadeRenderer.enabled);
        Color black = fader.fadeRenderer.material.color;
        Assert.Equal((0f, 0f, 0f), (black.r, black.g, black.b));
        // The alpha may be anywhere from 0.85 up, since the fade may already have begun to clear
        // in the 0.05 s that were run.
        Assert.InRange(black.a, 0.85f, 1f);
        // The renderer must still be on just before fadeSeconds and off 0.1 s later, which
        // brackets the end of the fade.
        Engine.RunFor(fader.fadeSeconds - 0.1f);
        Assert.True(fader.fadeRenderer.enabled);
        Engine.RunFor(0.1f);
        Assert.False(fader.fadeRenderer.enabled);
    }

    [Fact]
    public void TheClockChoiceIsKeptOverARestart()
    {
        Start();
        SettingsMenu menu = SettingsScene.BuildMenu();
        Engine.Frame();
        menu.realTimeClock.isOn = false;
        menu.clockTime.value = 0.8f; // 19:12
        // Half a second lets the choice be saved before the next Start.
        Engine.RunFor(0.5f);

        // Worked example: 0.8 of a 24-hour day is 19.2 hours, or 1152 minutes, the value checked
        // after this second start without any menu.
        Start();
        Assert.False(TimeManager.RealTime);
        Assert.Equal(19 * 60 + 12, TimeManager.TimeSpan.TotalMinutes, 0);
        // A menu built after the restart must show the saved choice; switching back to real time
        // is then checked over one more start.
        menu = SettingsScene.BuildMenu();
        Engine.Frame();
        Assert.False(menu.realTimeClock.isOn);
        menu.realTimeClock.isOn = true;

        Start();
        Assert.True(TimeManager.RealTime);
    }
}

// The objects of the UI and room scenes that the settings need, built as the scenes hold them.
static class SettingsScene
{
    // Slider ranges and dropdown sizes as the menu offers them.
    static readonly (string name, float min, float max, bool whole)[] sliders =
    {
        ("clockTime", 0, 1, false), ("retroarchVolume", 0, 2, false), ("menuDistance", 0, 1, false), ("ssaa", 0.5f, 2, false),
        ("snapRotation", 15, 90, true), ("smoothRotationSpeed", 1, 5, false), ("playerScale", 0.5f, 1.5f, false),
        ("gunAlignment", 0, 5, false), ("gunRecoil", 0, 10, true),
    };
    /// <summary>
    /// Counts are option numbers. Resolution gets none, and the test still finds 1920x1080 and
    /// 1280x720 in it after the first frame.
    /// </summary>
    static readonly (string name, int count)[] dropdowns =
    {
        ("season", 6), ("gameSpawner", 4), ("randomEvents", 3), ("resolution", 0), ("aoQuality", 5), ("ssrQuality", 8),
        ("screenLightColorUpdate", 3), ("screenLightBounceQuality", 3), ("screenLightShadowQuality", 5), ("labelResolution", 3),
        ("labelFallbackResolution", 2), ("movementMode", 2), ("rotationMode", 2), ("viveTouchMode", 3), ("gunAlignmentDirection", 2),
        ("gunGripTrigger", 3), ("gunGripAction", 3), ("gunPointUp", 3), ("gunPointDown", 3),
    };

    // A row holds a label, the control and the row's tooltip; a value text sits in its control's row.
    public static GameObject Row(Transform parent, string name)
    {
        var row = Child(parent.gameObject, name + " Row", typeof(RectTransform));
        Child(row, "Label", typeof(RectTransform), typeof(Text));
        var tooltip = Child(row, "Tooltip", typeof(RectTransform));
        var content = Child(tooltip, "Content", typeof(RectTransform));
        var text = Child(content, "Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        text.GetComponent<TextMeshProUGUI>().text = "About " + name;
        // The tooltip is given its content object and the text that reads "About" plus the field's
        // name.
        Tooltip tip = tooltip.AddComponent<Tooltip>();
        tip.content = content;
        tip.text = text.GetComponent<TextMeshProUGUI>();
        return row;
    }

    public static SettingsMenu BuildMenu()
    {
        var root = new GameObject("Settings", typeof(RectTransform));
        // Unity holds back Awake and OnEnable on an inactive object, so the menu starts only at
        // activation, once every control and value text is in place.
        root.SetActive(false);
        SettingsMenu menu = root.AddComponent<SettingsMenu>();
        foreach (FieldInfo f in typeof(SettingsMenu).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Text fields are value texts, not controls; each is placed in the row of the control
            // whose name plus "Text" matches it.
            if (f.FieldType == typeof(Text)) continue;
            GameObject row = Row(root.transform, f.Name);
            var control = Child(row, f.Name, typeof(RectTransform), f.FieldType);
            f.SetValue(menu, control.GetComponent(f.FieldType));
            FieldInfo valueText = typeof(SettingsMenu).GetField(f.Name + "Text");
            if (valueText != null)
                valueText.SetValue(menu, Child(row, valueText.Name, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            if (control.GetComponent<Slider>() is Slider slider)
            {
                // First throws when a slider field has no row in the table, so any new slider on
                // the menu needs one there.
                var range = sliders.First(s => s.name == f.Name);
                // Only snapRotation and gunRecoil are marked whole.
                Set(slider, "m_WholeNumbers", range.whole);
                slider.maxValue = range.max;
                slider.minValue = range.min;
            }
            if (control.GetComponent<Dropdown>() is Dropdown dropdown)
            {
                // A missing row throws here too. ssrQuality gets eight options, so the value 5
                // used in the first test is in range.
                int count = dropdowns.First(d => d.name == f.Name).count;
                for (int i = 0; i < count; i++) dropdown.options.Add(new Dropdown.OptionData("Option " + i));
            }
        }
        root.SetActive(true);
        return menu;
    }

    // The first-run prompt: a choice of random events (Off, Low, High) and a confirm button.
    public static SettingsWizard BuildWizard()
    {
        var root = new GameObject("SettingsWizard", typeof(RectTransform));
        root.SetActive(false);
        SettingsWizard wizard = root.AddComponent<SettingsWizard>();
        Child(root, "FilePermissionWarning", typeof(RectTransform)).SetActive(false);
        string[] choices = { "Off", "Low", "High" };
        for (int i = 0; i < choices.Length; i++)
        {
            // A for loop's closures share one variable; without this copy, every button would pass
            // 3, the value of i after the loop.
            int value = i;
            Button(root.transform, choices[i]).onClick.AddListener(() => wizard.SetValue(value));
        }
        Button(root.transform, "Confirm").onClick.AddListener(wizard.Confirm);
        root.SetActive(true);
        return wizard;
    }

    public static Button Button(Transform parent, string name)
    {
        var go = Child(parent.gameObject, name, typeof(RectTransform), typeof(Button));
        Child(go, "Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = name;
        return go.GetComponent<Button>();
    }

    // The room's season manager, baseboard, and the camera's and scene's post-processing.
    public static (Renderer baseboard, PostProcessLayer layer, PostProcessVolume volume) BuildRoom()
    {
        var seasons = new GameObject("SeasonManager", typeof(NetworkIdentity), typeof(SeasonManager));
        // Mirror's Spawn needs an active server, so BuildRoom must follow Start.
        NetworkServer.Spawn(seasons);
        var baseboard = new GameObject("Baseboard", typeof(MeshFilter), typeof(MeshRenderer), typeof(BaseboardController));
        var camera = new GameObject("Camera", typeof(Camera), typeof(PostProcessLayer));
        var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        // The first test reads the SSR settings' enabled flag and preset after its change.
        profile.AddSettings<AmbientOcclusion>();
        profile.AddSettings<ScreenSpaceReflections>();
        var volume = new GameObject("PostProcessVolume").AddComponent<PostProcessVolume>();
        volume.sharedProfile = profile;
        return (baseboard.GetComponent<Renderer>(), camera.GetComponent<PostProcessLayer>(), volume);
    }

    static PointerEventData Pointer() => new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
    public static void Click(GameObject target) => ExecuteEvents.Execute(target, Pointer(), ExecuteEvents.pointerClickHandler);
    /// <summary>
    /// Only pointer-up is sent, with no press before it; ssaa and playerScale take their value on
    /// this let-go.
    /// </summary>
    public static void Release(GameObject target) => ExecuteEvents.Execute(target, Pointer(), ExecuteEvents.pointerUpHandler);
}
