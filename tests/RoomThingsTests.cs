/*
 * Exercises the room's interactive things in play: the ceiling fan and its light switch, the wall
 * clock and the sky, the season decorations, screen and bezel lights, the candle and flashlight
 * during a reflection capture, window culling, the desk phone and the skateboard. Static builders
 * assemble each object the way the room scene holds it, with each parentless root made inactive so
 * that all fields are wired before its components wake. Spawn or SetActive then brings the object
 * to life. Each test first starts a scene, then drives time with Engine.Frame, RunFor and Hold,
 * and most end by checking the log for exceptions.
 */
using Obi;
using System;
using Mirror;
using StandIn;
using UnityEngine;
using Xunit;

public class RoomThingsTests : GameTest
{
    // ---- Scene building, as the room scene holds these things ----

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        // Parentless objects start inactive, so the components added next get no Awake or OnEnable
        // until the caller has filled their fields and activates the root. Children keep their own
        // active flag and wait on that root. SetParent with false keeps the child's local
        // position, rotation and scale as given rather than preserving a world pose.
        if (parent != null) go.transform.SetParent(parent, false);
        else go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    static Renderer MeshChild(Transform parent, string name)
    {
        var renderer = Make(name, parent, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<Renderer>();
        // Each renderer gets its own material named after the object, so assertions can find it
        // and a change to one never shows on another; reading renderer.material later makes Unity
        // return an instance copy of it.
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
        return renderer;
    }

    // A selectable part on the wall that is not picked up (a switch, a clock).
    static void Fixed(GameObject go, Vector3 position)
    {
        // Marked as a selectable part that can't be grabbed. The 0.2 m box collider is what aiming
        // at its position hits.
        go.AddComponent<Selectable>().isGrabbable = false;
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        go.transform.position = position;
    }

    /// <summary>
    /// Keeps handles to the built fan's parts, so tests can inspect the lights, the switch button,
    /// the disco ball and the lamp mesh directly.
    /// </summary>
    internal class Fan
    {
        public FanController controller;
        public LightSwitch lightSwitch;
        public Light up, down, point, discoLight;
        public Transform button;
        public GameObject discoBall;
        public Renderer lamp;
    }

    internal static Fan BuildFan()
    {
        var f = new Fan();
        // The root carries a NetworkIdentity and stays inactive while every controller reference
        // is filled in; it goes to Spawn only after the light switch is wired too.
        GameObject fan = Make("CeilingFan", null, typeof(NetworkIdentity));
        Transform t = fan.transform;
        f.controller = fan.AddComponent<FanController>();
        f.controller.blades = Make("Blades", t).transform;
        f.controller.body = Make("Body", t).transform;
        f.controller.lamp = Make("Lamp", t).transform;
        f.lamp = MeshChild(f.controller.lamp, "LampMesh");
        f.controller.lightPoint = f.point = Make("LightPoint", t, typeof(Light)).GetComponent<Light>();
        f.controller.lightUp = f.up = Make("LightUp", t, typeof(Light)).GetComponent<Light>();
        f.controller.lightDown = f.down = Make("LightDown", t, typeof(Light)).GetComponent<Light>();
        f.controller.shadowProjector = Make("Shadow", t, typeof(Projector)).GetComponent<Projector>();
        f.controller.shadowProjector.material = new Material(Shader.Find("Projector/Multiply"));
        // Two small named textures let the test tell from the projector's _ShadowTex which of the
        // two the controller chose.
        f.controller.shadowOn = new Texture2D(4, 4) { name = "ShadowOn" };
        f.controller.shadowOff = new Texture2D(4, 4) { name = "ShadowOff" };
        f.discoBall = f.controller.discoBall = Make("DiscoBall", t);
        f.controller.discoBallPivot = Make("Pivot", f.discoBall.transform);
        f.discoLight = f.controller.discoBallLight = Make("DiscoLight", f.discoBall.transform, typeof(Light)).GetComponent<Light>();
        // The disco ball starts hidden; the quick-switching test expects the controller to reveal
        // it.
        f.discoBall.SetActive(false);
        fan.SetActive(false);

        GameObject wall = Make("LightSwitch", null, typeof(AudioSource));
        Fixed(wall, new Vector3(0f, 1.5f, 1f));
        f.lightSwitch = wall.AddComponent<LightSwitch>();
        f.lightSwitch.fanController = f.controller;
        f.lightSwitch.audioSource = wall.GetComponent<AudioSource>();
        f.lightSwitch.button = f.button = Make("Button", wall.transform).transform;
        // Switched on, the button tilts to -10 degrees about X, and switched off to +10; the first
        // test checks localRotation against both within 0.1 degree.
        f.lightSwitch.rotationOn = new Vector3(-10f, 0f, 0f);
        f.lightSwitch.rotationOff = new Vector3(10f, 0f, 0f);
        wall.SetActive(true);
        Spawn(fan);
        return f;
    }

    /// <summary>
    /// Aims the player's view at a thing's position, which is how a test points at something before
    /// pressing a key.
    /// </summary>
    void Select(Component thing) => LookAt(thing.transform.position);
    /// <summary>
    /// Points at a spot 5 m to the left where none of the built things sit, so nothing built here
    /// stays selected.
    /// </summary>
    void LookAway() => LookAt(new Vector3(-5f, 1.5f, 0f));

    // ---- Light switch and the fan's light ----

    [Fact]
    public void TheLightSwitchTurnsTheFanLightOnAndOff()
    {
        Start();
        Fan fan = BuildFan();
        // One frame lets the spawned fan and switch start up before the light is checked to be
        // off.
        Engine.Frame();
        Assert.False(fan.controller.LightEnabled);

        // Pointing at the switch and pressing F turns the light on, the switch flips.
        Select(fan.lightSwitch);
        // Holding F for 0.05 s counts as one press on whatever is selected.
        Hold(0.05f, KeyCode.F);
        Assert.True(fan.controller.LightEnabled);
        Assert.True(fan.up.enabled && fan.down.enabled);
        // When on, the point light is at 0.2 intensity, the lamp's emission is white and the
        // projector uses ShadowOn. When off, the point light drops to 0.02 rather than going fully
        // dark.
        Assert.Equal(0.2f, fan.point.intensity, 3);
        Assert.Equal(Color.white, fan.lamp.material.GetColor("_EmissionColor"));
        Assert.Equal("ShadowOn", fan.controller.shadowProjector.material.GetTexture("_ShadowTex").name);
        Assert.True(Quaternion.Angle(Quaternion.Euler(-10f, 0f, 0f), fan.button.localRotation) < 0.1f);

        // Again: off. Shift+1 is the hotkey for the same light.
        Hold(0.05f, KeyCode.F);
        Assert.False(fan.controller.LightEnabled);
        Assert.False(fan.up.enabled);
        Assert.Equal(0.02f, fan.point.intensity, 3);
        Assert.True(Quaternion.Angle(Quaternion.Euler(10f, 0f, 0f), fan.button.localRotation) < 0.1f);
        LookAway();
        // With nothing selected, the Shift+1 hotkey still toggles the light, here from off back to
        // on.
        Hold(0.05f, KeyCode.LeftShift, KeyCode.Alpha1);
        Assert.True(fan.controller.LightEnabled);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // The fan: clicking its body stops the blades (they slow down and stand), clicking the lamp
    // switches the light, and seven quick turn-ons bring out the disco ball instead of the light.
    [Fact]
    public void TheFanStopsItsLampSwitchesAndQuickSwitchingBringsTheDiscoBall()
    {
        Start();
        Fan fan = BuildFan();
        Engine.Frame();
        // Measures how far the blades turn about Z in a span. Mathf.Repeat wraps the difference
        // into 0..360, so a move from 350 to 8 degrees reads as 18 rather than -342.
        float Turned(float seconds)
        {
            float before = fan.controller.blades.localEulerAngles.z;
            Engine.RunFor(seconds);
            return Mathf.Repeat(fan.controller.blades.localEulerAngles.z - before, 360f);
        }
        // At start the blades spin 18 degrees in 0.1 s, which is 180 degrees a second.
        Assert.Equal(18f, Turned(0.1f), 1);
        // Action1 with the body as argument is the click on the fan body. Afterwards spinning is
        // false at once, but the blades keep coasting.
        fan.controller.Action1(fan.controller.body.gameObject);
        Engine.Frame();
        Assert.False(fan.controller.spinning);
        Engine.RunFor(2f);
        // Two seconds later they still turn 4.5 to 6.5 degrees per 0.1 s, a quarter to a third of
        // full speed, and one second after that they stand still.
        Assert.InRange(Turned(0.1f), 4.5f, 6.5f);
        Engine.RunFor(1f);
        Assert.Equal(0f, Turned(0.1f), 3);

        // The same Action1 given the lamp object switches the light instead, here on.
        fan.controller.Action1(fan.controller.lamp.gameObject);
        Engine.Frame();
        Assert.True(fan.controller.LightEnabled && fan.up.enabled);

        // Thirteen switch presses 0.1 s apart, starting from the lit state. Together with the lamp
        // click before them, that makes seven turn-ons in quick succession, and the run ends on a
        // turn-off.
        for (int i = 0; i < 13; i++)
        {
            fan.lightSwitch.Action1();
            Engine.RunFor(0.1f);
        }
        // After a settling second, the ball shows at full scale with its light at 2, the analytics
        // flag is set and the ordinary light is off.
        Engine.RunFor(1f);
        Assert.True(fan.discoBall.activeSelf);
        Assert.Equal(Vector3.one, fan.controller.discoBallPivot.transform.localScale);
        Assert.Equal(2f, fan.discoLight.intensity, 3);
        Assert.True(Analytics.discoBall);
        Assert.False(fan.controller.LightEnabled);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // ---- Clock and time of day ----

    static SkyManager BuildSky()
    {
        GameObject go = Make("Sky", null);
        var sky = go.AddComponent<SkyManager>();
        // Day fraction to luminosity: dark up to 0.25 (06:00), full at 0.5 (noon), dark again from
        // 0.75 (18:00).
        sky.luminosity = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 0f), new Keyframe(0.5f, 1f), new Keyframe(0.75f, 0f), new Keyframe(1f, 0f));
        sky.sun = Make("Sun", go.transform, typeof(Light)).GetComponent<Light>();
        go.SetActive(true);
        return sky;
    }

    static Clock BuildClock(SkyManager sky, FanController fan)
    {
        GameObject go = Make("Clock", null);
        Fixed(go, new Vector3(0.6f, 1.8f, 1.5f));
        var clock = go.AddComponent<Clock>();
        clock.face = MeshChild(go.transform, "Face").gameObject;
        clock.pointerSeconds = MeshChild(go.transform, "Seconds").gameObject;
        clock.pointerMinutes = MeshChild(go.transform, "Minutes").gameObject;
        clock.pointerHours = MeshChild(go.transform, "Hours").gameObject;
        clock.left = MeshChild(go.transform, "ArrowLeft").gameObject;
        clock.right = MeshChild(go.transform, "ArrowRight").gameObject;
        // The arrows start hidden; the test expects the clock to show them only while it is
        // pointed at.
        clock.left.SetActive(false);
        clock.right.SetActive(false);
        clock.skyManager = sky;
        clock.fanController = fan;
        go.SetActive(true);
        return clock;
    }

    // Hours of day between the clock and the computer's clock, -12..12.
    static double HoursAhead()
    {
        // The difference between the game clock and the computer's time of day, folded into one
        // day. A clock at 01:00 and a computer at 23:00 give -22 h; -22/24 rounds to -1, so the
        // result is -22 + 24 = 2 hours ahead.
        double hours = (TimeManager.TimeSpan - DateTime.Now.TimeOfDay).TotalHours;
        return hours - Math.Round(hours / 24) * 24;
    }

    [Fact]
    public void TheClockTurnsTheTimeOfDayAndTheSkyFollows()
    {
        Start();
        Fan fan = BuildFan();
        SkyManager sky = BuildSky();
        Clock clock = BuildClock(sky, fan.controller);
        Engine.Frame();
        Assert.True(TimeManager.RealTime);
        // On start the clock follows real time to within 0.01 h, which is 36 seconds.
        Assert.InRange(HoursAhead(), -0.01, 0.01);
        TimeSpan now = TimeManager.TimeSpan;
        // The minute hand moves 6 degrees per minute, including the seconds: 15 minutes 30 seconds
        // past gives 6 × 15.5 = 93 degrees.
        Assert.Equal((float)(6 * (now.Minutes + now.Seconds / 60.0)), clock.pointerMinutes.transform.localEulerAngles.z, 1);

        // Pointed at, the clock shows its arrows; holding the right arrow key runs the time an hour
        // a second, out of real time.
        Select(clock);
        Engine.Frame();
        Assert.True(clock.left.activeSelf && clock.right.activeSelf);
        float hourHand = clock.pointerHours.transform.localEulerAngles.z;
        // A one-second hold leaves real time and moves the clock about an hour ahead; the hour
        // hand moves 30 degrees, one twelfth of its turn.
        Hold(1f, KeyCode.RightArrow);
        Assert.False(TimeManager.RealTime);
        Assert.InRange(HoursAhead(), 0.95, 1.05);
        Assert.InRange(Mathf.Repeat(clock.pointerHours.transform.localEulerAngles.z - hourHand, 360f), 29f, 31f);
        // Half a second on the left arrow takes half an hour back, leaving the clock about 0.5 h
        // ahead.
        Hold(0.5f, KeyCode.LeftArrow);
        Assert.InRange(HoursAhead(), 0.45, 0.55);

        // The sky and the clock's glow follow the clock's time.
        Assert.Equal(TimeManager.Time, sky.time, 4);
        // The sun's X angle is time × 360 − 90: a time of 0.25 puts it at 0 degrees, and noon, at
        // 0.5, puts it at 90.
        Assert.True(Quaternion.Angle(Quaternion.Euler(sky.time * 360f - 90f, 0f, 0f), sky.sun.transform.rotation) < 0.5f);
        float light = sky.luminosity.Evaluate(sky.time);
        Assert.Equal(light, RenderSettings.ambientIntensity, 3);
        Color glow = clock.face.GetComponent<Renderer>().material.GetColor("_EmissionColor");
        // The face glows inversely to the light: its emission red channel is 1 minus the sky
        // luminosity, so it is brightest when the curve is 0.
        Assert.Equal(1f - light, glow.r, 3);

        // F goes back to real time, and again to the turned time.
        Hold(0.05f, KeyCode.F);
        // F toggles between real time and the turned time, and the 0.5 h offset is kept and comes
        // back on the second press.
        Assert.True(TimeManager.RealTime);
        Assert.InRange(HoursAhead(), -0.01, 0.01);
        Hold(0.05f, KeyCode.F);
        Assert.InRange(HoursAhead(), 0.45, 0.55);

        LookAway();
        // Looking away hides the arrows again.
        Assert.False(clock.left.activeSelf);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // ---- Seasons and their decorations ----

    // A prefab asset built as the editor keeps it (inactive parts stay inactive).
    static GameObject Prefab(string name, Action<GameObject> build)
        => Engine.BuildAsset(() => { var go = new GameObject(name); build?.Invoke(go); return go; });

    /// <summary>
    /// Makes a loader child under the season root and fills its fields by name through Set. Every
    /// loader gets the prefab it instantiates. A SeasonLoader also gets the objects to hide while
    /// it is loaded and an empty material switch list.
    /// </summary>
    static T Loader<T>(Transform parent, string name, GameObject prefab, params GameObject[] hidden) where T : Component
    {
        var loader = Make(name, parent).AddComponent<T>();
        Set(loader, "prefab", prefab);
        if (loader is SeasonLoader)
        {
            Set(loader, "hiddenObjects", new System.Collections.Generic.List<GameObject>(hidden));
            Set(loader, "materialSwitches", new System.Collections.Generic.List<SeasonLoader.MaterialSwitch>());
        }
        return loader;
    }

    class Seasons
    {
        public SeasonManager manager;
        public SeasonLoader fall, winter;
        public SeasonDecorationLoader halloween, christmas;
        public GameObject flowers, house, flame, gargoyle, treeLights;
        public Material grass;
        public Texture summerGrass;
    }

    // The room's season pieces: fall leaves, halloween pumpkins, winter snow (hiding the flowers,
    // with the winter sky and the grass turned to snow) and christmas lights that come on at night
    // on a house, a candle and the tree.
    static Seasons BuildSeasons()
    {
        var s = new Seasons();
        // The grass material starts with the summer texture; the test expects winter's SnowGround
        // switch to replace it with GrassSnow and leaving winter to restore it.
        s.grass = new Material(Shader.Find("Standard")) { name = "Grass" };
        s.summerGrass = new Texture2D(2, 2) { name = "GrassSummer" };
        s.grass.mainTexture = s.summerGrass;
        var snowTexture = new Texture2D(2, 2) { name = "GrassSnow" };
        s.flowers = Make("Flowers", null);
        s.flowers.SetActive(true);
        Make("ChristmasTree", null).SetActive(true);

        GameObject leaves = Prefab("Leaves", null);
        GameObject pumpkins = Prefab("Pumpkins", null);
        // The snow prefab carries a WinterManager and a nested SeasonLoader. Its single material
        // switch points at the grass material with the snow albedo; s is captured so the builder
        // can reach the grass made above.
        GameObject snow = Prefab("Snow", go =>
        {
            go.AddComponent<WinterManager>();
            var swap = Make("SnowGround", go.transform).AddComponent<SeasonLoader>();
            Set(swap, "hiddenObjects", new System.Collections.Generic.List<GameObject>());
            Set(swap, "materialSwitches", new System.Collections.Generic.List<SeasonLoader.MaterialSwitch> { new SeasonLoader.MaterialSwitch { material = s.grass, albedo = snowTexture } });
        });
        GameObject lights = Prefab("ChristmasLights", go =>
        {
            var decorations = go.AddComponent<SeasonDecorationLoader>();
            // Night curve over the day fraction: 1 until 0.25, down to 0 by 0.3, 0 until 0.75, and
            // back to 1 by 0.8. At 0.9 it gives 1, so the lights are on, and at 0.5 it gives 0.
            Set(decorations, "nightCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.25f, 1f), new Keyframe(0.3f, 0f), new Keyframe(0.75f, 0f), new Keyframe(0.8f, 1f), new Keyframe(1f, 1f)));
            Set(decorations, "gargoyle", Make("Gargoyle", go.transform));
            Set(decorations, "treeLights", Make("TreeLights", go.transform));
            // treePath names the scene object the tree lights end up under; the test later finds
            // them at ChristmasTree/TreeLights.
            Set(decorations, "treePath", "ChristmasTree");
            Set(decorations, "houses", new[] { Make("HouseLights", go.transform) });
            GameObject candle = Make("Candle", go.transform);
            // The two mesh children have materials named Candle and Candle_Flame2D. The Flame
            // child is what the test later checks going on and off with the night.
            MeshChild(candle.transform, "Body").sharedMaterial.name = "Candle";
            MeshChild(candle.transform, "Flame").sharedMaterial.name = "Candle_Flame2D";
            Set(decorations, "candles", new[] { candle });
        });

        // All four loaders sit under one networked root, and the manager holds each one by field.
        // Winter is the only loader given an object to hide: the flowers.
        GameObject root = Make("Seasons", null, typeof(NetworkIdentity));
        s.manager = root.AddComponent<SeasonManager>();
        s.manager.fall = s.fall = Loader<SeasonLoader>(root.transform, "Fall", leaves);
        s.manager.halloween = s.halloween = Loader<SeasonDecorationLoader>(root.transform, "Halloween", pumpkins);
        s.manager.winter = s.winter = Loader<SeasonLoader>(root.transform, "Winter", snow, s.flowers);
        s.manager.christmas = s.christmas = Loader<SeasonDecorationLoader>(root.transform, "Christmas", lights);
        Spawn(root);
        return s;
    }

    /// <summary>
    /// The loaded prefab instance is expected as the loader's first child; null means nothing is
    /// loaded.
    /// </summary>
    static Transform Loaded(Component loader) => loader.transform.childCount > 0 ? loader.transform.GetChild(0) : null;

    [Fact]
    public void TheSeasonSettingLoadsItsDecorationsAndTheLightsFollowTheNight()
    {
        // Settings are written before Start, so the manager reads season 5, which the test expects
        // to be winter with christmas.
        WriteText("Saved Data/settings.ini", "season = \"5\"\r\n");
        Start();
        // The settings menu's clock: not real time, 21:36.
        TimeManager.RealTime = false;
        // 0.9 of a day is 21.6 hours, which is 21:36.
        TimeManager.Time = 0.9f;
        Seasons s = BuildSeasons();
        Engine.RunFor(0.05f);

        // Winter with christmas: snow and lights, the flowers hidden, the winter sky.
        Assert.Equal(SeasonManager.Season.Winter_Christmas, SeasonManager.CurrentSeason);
        Assert.True(SeasonManager.IsWinter);
        Transform snow = Loaded(s.winter), lights = Loaded(s.christmas);
        Assert.Equal("Snow(Clone)", snow?.name);
        Assert.Equal("ChristmasLights(Clone)", lights?.name);
        Assert.Null(Loaded(s.fall));
        Assert.False(s.flowers.activeSelf);
        Assert.Contains(s.flowers, WindowCullingManager.IgnoreList);
        // Winter sets shadow cascades to 0; fall later sets them back to 4.
        Assert.Equal(0, QualitySettings.shadowCascades);
        Assert.Equal("GrassSnow", s.grass.mainTexture.name);

        // At night every light is on; the tree's lights hang on the tree.
        Transform decorations = lights;
        GameObject house = decorations.Find("HouseLights").gameObject, flame = decorations.Find("Candle/Flame").gameObject;
        // GameObject.Find with a path finds the lights only once they hang under the scene's
        // ChristmasTree.
        GameObject treeLights = GameObject.Find("ChristmasTree/TreeLights");
        Assert.NotNull(treeLights);
        Assert.True(house.activeSelf && flame.activeSelf && treeLights.activeSelf && decorations.Find("Gargoyle").gameObject.activeSelf);

        // By day they go out one after another.
        TimeManager.Time = 0.5f;
        Engine.Frame();
        // At 0.5 the night curve is 0. The gargoyle goes off within one frame, while the house,
        // the candle flame and the tree lights take up to half a second.
        Assert.False(decorations.Find("Gargoyle").gameObject.activeSelf);
        Engine.RunFor(0.5f);
        Assert.False(house.activeSelf || flame.activeSelf || treeLights.activeSelf);

        // Fall with halloween replaces the winter pieces; winter's sky and grass are put back.
        SeasonManager.SetSeason(3);
        Engine.RunFor(0.05f);
        Assert.Equal(3, Settings.Season);
        Assert.False(SeasonManager.IsWinter);
        Assert.Null(Loaded(s.winter));
        Assert.Equal("Leaves(Clone)", Loaded(s.fall)?.name);
        Assert.Equal("Pumpkins(Clone)", Loaded(s.halloween)?.name);
        Assert.True(s.flowers.activeSelf);
        Assert.Equal(4, QualitySettings.shadowCascades);
        Assert.Equal("GrassSummer", s.grass.mainTexture.name);
        Assert.Null(GameObject.Find("ChristmasTree/TreeLights"));

        // Summer has no pieces.
        SeasonManager.SetSeason(1);
        Engine.Frame();
        Assert.Null(Loaded(s.fall));
        Assert.Null(Loaded(s.halloween));
        Assert.Contains("season = \"1\"", System.IO.File.ReadAllText("Saved Data/settings.ini"));
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // ---- Screen lights ----

    [Fact]
    public void ATvsBezelLightTakesItsRangeFromTheTvsSize()
    {
        Start();
        GameObject tv = CableScene.Tv(new Vector3(0f, 1f, 2f));
        Engine.RunFor(1f);

        BezelLight bezel = tv.GetComponentInChildren<BezelLight>();
        // The expected range is the product 0.3 × 0.73 = 0.219.
        Assert.Equal(0.3f * 0.73f, bezel.light.range, 4);
        Assert.True(bezel.helper == null);
    }

    // ---- Candle, flashlight and the reflection probe ----

    static Candle BuildCandle(out Light light, out GameObject flame)
    {
        GameObject go = Make("Candle", null, typeof(NetworkIdentity), typeof(MeshFilter), typeof(MeshRenderer));
        var candle = go.AddComponent<Candle>();
        flame = Make("Flame", go.transform);
        flame.transform.localPosition = new Vector3(0f, 0.1f, 0f);
        light = Make("FlameLight", flame.transform, typeof(Light)).GetComponent<Light>();
        candle.light = light;
        // Set fills the candle's flame transform and its scale curve, a straight ramp from 0 to 1.
        Set(candle, "flame", flame.transform);
        Set(candle, "scaleCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        Spawn(go);
        return candle;
    }

    static Flashlight BuildFlashlight(out Light light)
    {
        GameObject go = Make("Flashlight", null, typeof(NetworkIdentity), typeof(AudioSource));
        var flashlight = go.AddComponent<Flashlight>();
        light = Make("Beam", go.transform, typeof(Light)).GetComponent<Light>();
        flashlight.light = light;
        flashlight.button = Make("Button", go.transform);
        flashlight.audioSource = go.GetComponent<AudioSource>();
        // Switched on, the button moves 1 cm along local Z; switched off, it sits at the origin.
        flashlight.positionOn = new Vector3(0f, 0f, 0.01f);
        flashlight.positionOff = Vector3.zero;
        Spawn(go);
        return flashlight;
    }

    // A lit candle shines, a flashlight switches on with its button; for a reflection capture the
    // flashlight goes dark and comes back after it.
    [Fact]
    public void CandleAndFlashlightShineAndTheFlashlightSitsOutReflectionCaptures()
    {
        Start();
        Candle candle = BuildCandle(out Light candleLight, out GameObject flame);
        Flashlight flashlight = BuildFlashlight(out Light beam);
        Engine.Frame();
        // Both start dark: the flame object is inactive and the beam is disabled.
        Assert.False(flame.activeSelf);
        Assert.False(beam.enabled);

        candle.Action1();
        flashlight.Action1();
        Engine.RunFor(0.2f);
        Assert.True(candle.Switched);
        Assert.True(flame.activeSelf && candleLight.enabled && candleLight.isActiveAndEnabled);
        Assert.InRange(candleLight.intensity, 0.35f, 0.4f);
        Assert.True(beam.enabled);
        Assert.Equal(new Vector3(0f, 0f, 0.01f), flashlight.button.transform.localPosition);

        // Starts true, so the check fails unless a render with lightSaved set actually happens.
        // During that render the handler records whether the beam was on.
        bool beamInCapture = true;
        Camera.onPostRender += cam => { if (LightEmitter.lightSaved) beamInCapture = beam.enabled; };
        // With a zero delay the capture falls in the next frame; the beam must be off inside it
        // and on again the frame after.
        ReflectionProbeManager.RenderProbeDelayed(true, 0f);
        Engine.Frame();
        Assert.False(beamInCapture);
        Engine.Frame();
        Assert.True(beam.enabled);

        candle.Action1();
        flashlight.Action1();
        Engine.RunFor(0.2f);
        Assert.False(flame.activeSelf);
        Assert.False(beam.enabled);
        Assert.Equal(Vector3.zero, flashlight.button.transform.localPosition);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // ---- Window culling and screen lights ----

    // A window 2 m in front of the player: in view, the garden behind it is on and its backdrop off;
    // turning away culls the garden again, and so it stays once a TV's volume overlay is drawn.
    [Fact]
    public void AWindowInViewShowsTheGardenAndTurningAwayCullsIt()
    {
        Start();
        GameObject tv = CableScene.Tv(new Vector3(1f, 0.2f, 0f));
        GameObject window = Make("Window", null), garden = Make("Garden", null), backdrop = Make("Backdrop", null);
        window.transform.position = new Vector3(0f, 1.5f, 2f);
        // A 0.5 × 0.5 screen mesh 2 m ahead at eye height, facing back toward the player, is what
        // WindowVisibility watches.
        ScreenMesh(window, 0.5f, 0.5f, 0f, Vector3.back).AddComponent<WindowVisibility>();
        var culling = Make("WindowCulling", null).AddComponent<WindowCullingManager>();
        // The garden objects are expected on while the window is visible, and their replacement,
        // the backdrop, on otherwise.
        culling.objects = new System.Collections.Generic.List<GameObject> { garden };
        culling.replacements = new System.Collections.Generic.List<GameObject> { backdrop };
        // All four are activated together only after the culling lists are filled, so the manager
        // starts with both lists in place.
        foreach (GameObject go in new[] { window, garden, backdrop, culling.gameObject }) go.SetActive(true);
        Engine.RunFor(0.05f);
        Assert.True(garden.activeSelf);
        Assert.False(backdrop.activeSelf);

        Hold(0.05f, KeyCode.BackQuote);
        // Mouse X held at 1 for 0.6 s turns the camera. The check accepts any yaw 60 to 180
        // degrees off straight ahead, which puts the window out of view.
        Engine.SetAxis("Mouse X", 1f);
        Engine.RunFor(0.6f);
        Engine.SetAxis("Mouse X", 0f);
        Engine.Frame();
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(0f, PlayerVRSetup.PlayerCamera.transform.eulerAngles.y)), 60f, 180f);
        Assert.False(garden.activeSelf);
        Assert.True(backdrop.activeSelf);

        // Looking at the TV, pressing T, waiting a second and holding minus lowers its volume
        // below 1 while the overlay shows; the garden must stay culled throughout.
        LookAt(tv.transform.position);
        Hold(0.05f, KeyCode.T);
        Engine.RunFor(1f);
        Hold(0.2f, KeyCode.Minus);
        Assert.True(tv.GetComponent<ScreenController>().volume < 1f);
        Assert.False(garden.activeSelf);
    }

    // A TV that is on shows the picture it receives, and its lights take the picture's colour.
    [Fact]
    public void ATvShowingARedPictureLightsTheRoomRed()
    {
        Start();
        var lights = Make("ScreenLightManager", null).AddComponent<ScreenLightManager>();
        lights.blitShader = Shader.Find("Hidden/ScreenLightAtlas");
        lights.gameObject.SetActive(true);
        // The emulator shares a picture of that colour with the TV, which is turned on.
        ScreenController Showing(GameObject tv, string emulator, Color color, int width, int height)
        {
            // One frame first lets the new TV start before its sharing name is set.
            var screen = tv.GetComponent<ScreenController>();
            Engine.Frame();
            screen.SharingName = emulator;
            var pixels = new Color[width * height];
            Array.Fill(pixels, color);
            // A texture filled with one colour is registered under the emulator's name, so
            // whatever the screen receives has that colour everywhere. TVToggle(true) then turns
            // the TV on, and 0.2 s lets the picture and lights update.
            Engine.SpoutSenders[emulator] = new Texture2D(width, height);
            Engine.SpoutSenders[emulator].SetPixels(pixels, 0);
            screen.TVToggle(true);
            Engine.RunFor(0.2f);
            return screen;
        }
        GameObject tv = CableScene.Tv(new Vector3(0f, 1.5f, 2f));
        ScreenController screen = Showing(tv, "Emulator", Color.red, 64, 48);
        var receiver = tv.GetComponentInChildren<ScreenReceiver>();

        // Every pixel of the receiver's emission render texture must be red, and so must the
        // screen's light colour and every light under the TV.
        Assert.All(Pixels((RenderTexture)receiver.GetComponent<Renderer>().sharedMaterial.GetTexture("_EmissionMap")), c => Assert.Equal(Color.red, c));
        Assert.Equal(Color.red, screen.LightColor);
        Assert.All(tv.GetComponentsInChildren<Light>(), light => Assert.Equal(Color.red, light.color));

        // A second TV, with a smaller blue picture, lights blue; the first stays red.
        ScreenController second = Showing(CableScene.Tv(new Vector3(1f, 1.5f, 2f)), "Emulator 2", Color.blue, 48, 32);
        Assert.Equal(Color.blue, second.LightColor);
        Assert.Equal(Color.red, screen.LightColor);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // ---- Phone and skateboard ----

    // A desk phone as the room holds it: the base with its cradle (a trigger over the rest), the
    // grabbable handset lying in it on the socket layer, and the cord between them.
    static Phone BuildPhone(Vector3 position)
    {
        // The root starts inactive through Make, and the whole phone is wired before Spawn.
        GameObject root = Make("Phone", null, typeof(NetworkIdentity), typeof(AudioSource));
        root.transform.position = position;
        GameObject phoneBase = Make("Base", root.transform, typeof(Rigidbody));
        phoneBase.transform.localPosition = new Vector3(0f, 0.03f, 0f);
        phoneBase.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.06f, 0.2f);
        // The cradle is a trigger box 6 cm above the base centre, over the rest, 20 cm wide and 10
        // cm deep.
        var cradle = Make("Cradle", phoneBase.transform).AddComponent<BoxCollider>();
        cradle.isTrigger = true;
        cradle.center = new Vector3(0f, 0.06f, 0f);
        cradle.size = new Vector3(0.2f, 0.06f, 0.1f);
        GameObject rest = Make("Rest", phoneBase.transform);
        rest.transform.localPosition = new Vector3(0f, 0.055f, 0f);
        GameObject handset = Make("Handset", root.transform, typeof(Rigidbody), typeof(AudioSource), typeof(Selectable));
        // The handset sits on the socket layer and starts exactly at the rest point, where the
        // test expects the phone to be on the hook.
        handset.layer = LayerDatabase.Instance.SocketMale;
        handset.AddComponent<BoxCollider>().size = new Vector3(0.18f, 0.05f, 0.05f);
        handset.transform.position = rest.transform.position;
        // The rope lies under a Cord child and is kept inactive.
        GameObject cord = Make("Rope", Make("Cord", root.transform).transform, typeof(ObiRope));
        cord.SetActive(false);
        var phone = root.AddComponent<Phone>();
        phone.phone = phoneBase;
        phone.handset = handset;
        phone.socketHint = rest;
        phone.socket = cradle;
        phone.cable = cord.GetComponent<ObiRope>();
        phone.audioSource = root.GetComponent<AudioSource>();
        phone.handsetAudioSource = handset.GetComponent<AudioSource>();
        // Both tones are one second of silence: 44100 samples, one channel, at 44100 Hz.
        phone.dialTone = AudioClip.Create("DialTone", 44100, 1, 44100, false);
        phone.offHookTone = AudioClip.Create("OffHook", 44100, 1, 44100, false);
        Spawn(root);
        return phone;
    }

    /// <summary>
    /// Reads the phone's non-public onHook field by reflection, so the tests can see the hook state
    /// directly.
    /// </summary>
    static bool OnHook(Phone phone) => (bool)typeof(Phone).GetField("onHook", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(phone);

    // Set down with its handset in the cradle, a phone is on the hook; the handset lifted out with a
    // hand is off it, and put back and let go there hangs up.
    [Fact]
    public void ThePhoneHangsUpWhenItsHandsetIsPutBack()
    {
        // An Oculus VR scene, so that hands can reach and grab.
        VRScene.Start("Oculus");
        Phone phone = BuildPhone(new Vector3(0f, 0f, 0.5f));
        Engine.Frame();
        Assert.True(OnHook(phone));

        Vector3 rest = phone.handset.transform.position;
        // The left hand is moved 0.5 m aside so only the right hand is at the handset.
        VRScene.Reach("L", rest + Vector3.left * 0.5f);
        VRScene.Reach("R", rest);
        Engine.Frame();
        // Squeezing the right grip trigger grabs the handset, and lifting it 30 cm must take the
        // phone off the hook.
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        VRScene.Reach("R", rest + Vector3.up * 0.3f);
        Engine.RunFor(0.2f);
        Assert.False(OnHook(phone));

        // Back at the rest and released, the phone must hang up and snap the handset exactly onto
        // socketHint's position.
        VRScene.Reach("R", rest);
        Engine.RunFor(0.2f);
        Engine.VRControls["RHandTrigger"] = 0f;
        Engine.Frame();
        Assert.True(OnHook(phone));
        Assert.Equal(phone.socketHint.transform.position, phone.handset.transform.position);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // A skateboard on the floor keeps its wheels still; rolling forward, it turns them.
    [Fact]
    public void ARollingSkateboardTurnsItsWheels()
    {
        Start();
        GameObject board = Make("Skateboard", null, typeof(Rigidbody));
        board.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.1f, 0.8f);
        board.transform.position = new Vector3(0f, 0.05f, 1f);
        var wheels = new Transform[4];
        // Wheel i sits at x -0.08 when i is even and +0.08 when odd, at the front (z 0.3) when i <
        // 2 and at the back (z -0.3) otherwise, all 4 cm below the board centre. For example, i =
        // 3 is at (0.08, -0.04, -0.3).
        for (int i = 0; i < 4; i++)
        {
            wheels[i] = Make("Wheel", board.transform).transform;
            wheels[i].localPosition = new Vector3(i % 2 == 0 ? -0.08f : 0.08f, -0.04f, i < 2 ? 0.3f : -0.3f);
        }
        var skateboard = board.AddComponent<Skateboard>();
        skateboard.rigidbody = board.GetComponent<Rigidbody>();
        skateboard.wheels = wheels;
        board.SetActive(true);
        // After settling, wheel 0's rotation must stay exactly the same while the board rests.
        Engine.RunFor(0.2f);
        Quaternion still = wheels[0].localRotation;
        Engine.RunFor(0.2f);
        Assert.Equal(still, wheels[0].localRotation);

        // At 1 m/s for 0.1 s the board moves about 0.1 m, from z 1 into 1.05..1.15, and wheel 0
        // turns 60 to 120 degrees. The height stays at 0.05, half the box height, resting on the
        // floor.
        skateboard.rigidbody.velocity = Vector3.forward;
        Engine.RunFor(0.1f);
        Assert.InRange(Quaternion.Angle(still, wheels[0].localRotation), 60f, 120f);
        Assert.InRange(board.transform.position.z, 1.05f, 1.15f);
        Assert.Equal(0.05f, board.transform.position.y, 3);

        // Pushed sideways, its wheels' grip takes the same share of the slide at 600 frames a
        // second as at 60.
        float Slide(float frame)
        {
            // Each run starts from 1 m/s sideways with no spin and returns the sideways speed left
            // after 0.1 s at the given step.
            skateboard.rigidbody.velocity = Vector3.right;
            skateboard.rigidbody.angularVelocity = Vector3.zero;
            Engine.RunFor(0.1f, frame);
            return skateboard.rigidbody.velocity.x;
        }
        // The 60 Hz run must keep 0.05 to 0.5 m/s, and the 600 Hz run must land within 20% of
        // that, so the grip's effect does not depend on the step size.
        float slow = Slide(1f / 60f), fast = Slide(1f / 600f);
        Assert.InRange(slow, 0.05f, 0.5f);
        Assert.InRange(fast, slow * 0.8f, slow * 1.2f);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }
}
