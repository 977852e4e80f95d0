using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using Mirror.LiteNetLib4Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    // Puts the emulator's stand-in at Retroarch/retroarch.exe as README tells (the tests' build
    // makes it in Emulator/ beside them), with a file for each core the games name.
    internal static void PlaceEmulator(params string[] cores)
    {
        Directory.CreateDirectory("Retroarch/cores");
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Emulator")))
            File.Copy(file, Path.Combine("Retroarch", Path.GetFileName(file)));
        foreach (string core in cores) File.WriteAllText($"Retroarch/cores/{core}.dll", "core");
    }

    // The lines of one kind ("argument", "input", "process", "folder") that the emulator wrote in
    // the log of a launch (the last one unless told), without their kind. Launches are counted by
    // when their logs were made: two in the same second sort by a random part of their names.
    internal static string[] Logged(string kind, int launch = -1)
    {
        string[] logs = Directory.Exists("Retroarch/temp_cache") ? Directory.GetFiles("Retroarch/temp_cache", "*.log").OrderBy(File.GetCreationTimeUtc).ToArray() : new string[0];
        string log = logs.ElementAtOrDefault(launch < 0 ? logs.Length + launch : launch);
        return log == null ? new string[0] : File.ReadAllLines(log).Where(l => l.StartsWith(kind + ": ")).Select(l => l.Substring(kind.Length + 2)).ToArray();
    }

    static void WriteGame(string folder, string file, string media, string core, int size = 4)
    {
        WriteText($"Games/{folder}/media.txt", $"media = \"{media}\"\r\ncore = \"{core}\"\r\n");
        File.WriteAllBytes($"Games/{folder}/{file}", Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
    }

    static void WriteSettings(string text) => WriteText("Saved Data/settings.ini", text);

    // A medium type's prefab as the medium database holds it: the medium with its plug.
    internal static void RegisterMedium(string media)
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject("Medium", typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider));
            go.AddComponent<GameMedium>();
            go.AddComponent<Selectable>();
            Child(go, "plug", typeof(Rigidbody), typeof(BoxCollider)).AddComponent<Socket>().socketType = Socket.SocketType.Media;
            return go;
        });
        MediumDatabase.Instance.media.Add(new MediumData { id = media, Prefab = prefab });
    }

    // A TV as the room holds it: a screen mesh (a quad facing the player) with a speaker at each
    // side, and its AV input.
    internal static GameObject BuildTv()
    {
        var tv = new GameObject("TV", typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider));
        tv.SetActive(false);
        tv.transform.position = new Vector3(0f, 1f, 2f);
        var screen = ScreenMesh(tv, 0.3f, 0.2f, 0f, Vector3.back);
        Child(screen, "left_speaker").transform.localPosition = new Vector3(-0.4f, 0f, 0f);
        Child(screen, "right_speaker").transform.localPosition = new Vector3(0.4f, 0f, 0f);
        var avIn = Child(tv, "av_in").AddComponent<CableSocket>();
        avIn.isSystem = false;
        avIn.socketType = CableSocket.SocketType.AV;
        tv.AddComponent<Selectable>();
        tv.AddComponent<ScreenController>();
        return tv;
    }

    // A console set in the room with a game in its media slot, its AV cable run to a screen.
    internal static GameObject BuildConsole(string systemName, string gamePath, GameObject screen)
    {
        var console = new GameObject("Console", typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider));
        console.SetActive(false);
        console.transform.position = new Vector3(0f, 0.5f, 1.5f);
        var slot = Child(console, "media_slot", typeof(Rigidbody)).AddComponent<Socket>();
        slot.socketType = Socket.SocketType.Media;
        slot.isFemale = true;
        slot.typeData = systemName;
        var avOut = Child(console, "av_out"); // on its back, facing out
        avOut.transform.localPosition = new Vector3(0f, 0f, -0.5f);
        avOut.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        avOut.AddComponent<CableSocket>().socketType = CableSocket.SocketType.AV;
        console.AddComponent<Selectable>();
        console.AddComponent<GameSystemState>();
        var system = console.AddComponent<GameSystem>();
        slot.gameSystem = system; // the slot hands its medium to the console, as the prefab sets it
        system.systemName = systemName;
        Set(system, ("gamePath", gamePath), ("_screen", screen));
        return console;
    }

    // Spawns the room's objects as the server does, then lets them start. The console's animator
    // controller (blank art here) moves the power layer to its On or Off state as the On parameter
    // changes; the test does that for it.
    static void Spawn(GameObject tv, GameObject console)
    {
        tv.SetActive(true);
        console.SetActive(true);
        NetworkServer.Spawn(tv);
        NetworkServer.Spawn(console);
        var animator = console.GetComponent<Animator>();
        Engine.FrameEnded += () =>
        {
            string power = animator && animator.GetBool("On") ? "On" : "Off";
            if (animator && animator.GetCurrentAnimatorStateInfo(0).shortNameHash != Animator.StringToHash(power)) animator.Play(power, 0);
        };
        Engine.RunFor(0.2f);
    }

    static bool Ended(int pid)
    {
        try { return Process.GetProcessById(pid).HasExited; }
        catch (ArgumentException) { return true; }
    }

    static string[] Input() => Logged("input");

    // Looks at the console (in VR: points the right hand at it), presses engage to power it on, and
    // waits for the emulator to read its input (or refuse to start); returns the emulator's arguments.
    string[] PowerOn(GameObject console)
    {
        if (PlayerVRSetup.VREnabled) VRScene.PointAt("R", new Vector3(0.2f, 1f, 0.3f), console.transform.position);
        else LookAt(console.transform.position);
        Assert.Same(console, SelectableManager.SelectedObject);
        Engage();
        // A program's start can take seconds on a busy machine.
        Assert.True(RunUntil(() => Input().Length > 0 || Logged("error").Length > 0, 20));
        return Logged("argument");
    }

    // A short press of engage: F, or A on a VR controller.
    static void Engage()
    {
        if (PlayerVRSetup.VREnabled) Engine.VRControls["A"] = 1f; else Engine.PressKeys(new[] { KeyCode.F });
        Engine.Frame();
        Engine.VRControls["A"] = 0f;
        Engine.PressKeys(new KeyCode[0]);
        Engine.Frame();
    }

    [Fact]
    public void PlayingAGameRunsTheEmulatorWithTheKeysUntilPowerOff()
    {
        PlaceEmulator("snes9x_libretro");
        WriteGame("SNES", "Game.sfc", "SNES", "snes9x_libretro", 256 * 224 * 4);
        File.WriteAllText("Games/SNES/Other.sfc", "data");
        Start();
        RegisterMedium("SNES");
        var tv = BuildTv();
        var console = BuildConsole("SNES", "Games\\SNES\\Game.sfc", tv);
        Spawn(tv, console);
        var system = console.GetComponent<GameSystem>();
        var screen = tv.GetComponent<ScreenController>();
        Assert.Equal("SNES/Game", system.GameMedium.name);
        Assert.True(system.IsConnected);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Cable>());

        string[] launch = PowerOn(console);

        Assert.Equal(Path.GetFullPath("Retroarch"), Logged("folder").Single());
        Assert.Equal(new[] { "--emuvr", launch[1], "-L", "cores\\snes9x_libretro.dll", "..\\Games\\SNES\\Game.sfc",
            "--log-file", launch[6], "--appendconfig", "emuvr_override.cfg", "--appendoptions", "emuvr_core_override.cfg",
            "--nick", "Player 1", "--port", "4701" }, launch);
        Assert.True(Guid.TryParse(launch[1], out _));
        Assert.Matches(@"^\./temp_cache/\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_[0-9a-f]{4}_snes9x_libretro\.log$", launch[6]);
        Assert.True(system.SystemState.IsOn);
        Assert.True(screen.tvOn);
        // The TV receives the emulator's picture, the game's bytes in rows of 256 pixels.
        Assert.True(RunUntil(() => screen.receivingTexture));
        Engine.Frame();
        Texture2D picture = tv.GetComponentInChildren<ScreenReceiver>().Texture;
        Assert.Equal((256, 224), (picture.width, picture.height));
        Assert.Equal(new Color32(4, 5, 6, 7), picture.GetPixels32()[1]);

        Hold(0.05f, KeyCode.F);
        Assert.Same(system, GameSystem.ControlledSystem);
        Hold(0.05f, KeyCode.X);
        Hold(0.05f, KeyCode.Escape);
        Assert.Null(GameSystem.ControlledSystem);
        Assert.True(RunUntil(() => console.GetComponent<Retroarch>().videoTime > 0 && Log.Contains("Log: [Retroarch] snes9x_libretro.dll loaded Game.sfc")));

        Hold(1.1f, KeyCode.F);

        int pid = int.Parse(Logged("process").Single());
        Assert.True(RunUntil(() => Ended(pid)));
        Assert.False(system.SystemState.IsOn);
        Assert.Equal(-1, system.portIndex);
        string[] input = Input();
        Assert.Equal(new[] { " ", "VRCMD TTL", "VRCMD SETINPUT 1" }, input.Take(3));
        Assert.Equal(new[] { "VRCMD KEYINPUT DOWN 120", "VRCMD KEYINPUT UP 120", "VRCMD SETINPUT 0" },
            input.Where(l => l.Contains(" 120") || l == "VRCMD SETINPUT 0"));
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // The VCR shows the play position its emulator reports; a random event plays a clip from the
    // web instead of the tape, with no core and no netplay.
    [Fact]
    public void ARandomEventPlaysAClipAndTheVcrShowsItsTime()
    {
        PlaceEmulator();
        WriteGame("VHS", "Film.mp4", "Video (VHS)", "ffmpeg_libretro");
        WriteSettings("random_events = \"2\"\r\nrandom_game_chance = \"1\"\r\n");
        Start();
        RegisterMedium("Video (VHS)");
        var tv = BuildTv();
        var vcr = BuildConsole("Video (VHS)", "Games\\VHS\\Film.mp4", tv);
        var video = vcr.AddComponent<NetworkVideo>();
        var panel = Child(vcr, "display");
        var display = panel.AddComponent<VCRDisplay>();
        TextMeshProUGUI Text(string name) => Child(panel, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        display.play = Child(panel, "play");
        display.playIcon = Child(panel, "play_icon");
        display.am = Child(panel, "am");
        display.pm = Child(panel, "pm");
        display.colon = Child(panel, "colon");
        display.hourText = Text("hour");
        display.hoursText = Text("hours");
        display.minutesText = Text("minutes");
        display.systemState = vcr.GetComponent<GameSystemState>();
        display.networkVideo = video;
        Spawn(tv, vcr);

        string[] launch = PowerOn(vcr);
        Assert.True(RunUntil(() => display.minutesText.text == "01"));

        Assert.Contains(launch[4], new[] { "sp1", "sp2", "sp3", "r1" }.Select(n => $"https://media.example/ee/{n}.mp4"));
        Assert.Equal(new[] { "-L", "", vcr.GetComponent<GameSystem>().randomEventUrl }, launch.Skip(2).Take(3));
        Assert.DoesNotContain("--nick", launch);
        Assert.True(display.play.activeSelf);
        Assert.Equal("00", display.hoursText.text);
        Assert.False(display.hourText.gameObject.activeSelf);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // An emulator that quits (here: it finds no core for the game) is noticed, and after the
    // tolerance the console is switched off and its netplay port freed.
    [Fact]
    public void AConsoleWhoseEmulatorQuitsSwitchesOff()
    {
        PlaceEmulator();
        WriteGame("SNES", "Game.sfc", "SNES", "snes9x_libretro");
        WriteSettings("ra_ttl = \"4\"\r\nra_tolerance = \"2\"\r\n");
        Start();
        RegisterMedium("SNES");
        var tv = BuildTv();
        var console = BuildConsole("SNES", "Games\\SNES\\Game.sfc", tv);
        Spawn(tv, console);
        var system = console.GetComponent<GameSystem>();

        string[] launch = PowerOn(console);
        Assert.Equal("4", launch[launch.ToList().IndexOf("--ttl") + 1]);
        Assert.Equal("4701", launch[launch.ToList().IndexOf("--port") + 1]);
        int pid = int.Parse(Logged("process").Single());
        Assert.True(RunUntil(() => Ended(pid)));
        Engine.RunFor(2.2f);

        Assert.False(system.SystemState.IsOn);
        Assert.False(system.retroarchIsRunning);
        Assert.Equal(-1, system.portIndex);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // The emulator's sound comes out of the TV's speakers: each speaker's gain falls with its
    // distance to the player's head and is panned by its side, and the TV's volume scales them all.
    [Fact]
    public void TheSpeakersArePannedAndScaledByTheVolume()
    {
        PlaceEmulator("snes9x_libretro");
        WriteGame("SNES", "Game.sfc", "SNES", "snes9x_libretro");
        Start();
        var curves = ScriptableObject.CreateInstance<TVCurves>();
        foreach (FieldInfo f in typeof(TVCurves).GetFields()) f.SetValue(curves, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
        Engine.RegisterAsset("Curves/TVCurves", curves);
        RegisterMedium("SNES");
        var tv = BuildTv();
        var console = BuildConsole("SNES", "Games\\SNES\\Game.sfc", tv);
        Transform head = PlayerVRSetup.PlayerCamera.transform;
        tv.transform.Find("screen_mesh/left_speaker").position = head.position - head.right;
        tv.transform.Find("screen_mesh/right_speaker").position = head.position + head.right * 4f;
        Spawn(tv, console);

        PowerOn(console);
        Assert.True(RunUntil(() => Pans().Length > 0));
        LookAt(tv.transform.position);
        Hold(0.5f, KeyCode.Minus);
        float volume = tv.GetComponent<ScreenController>().volume;
        float v3 = volume * volume * volume;

        Assert.True(volume < 0.8f);
        Assert.Equal(new[] { 1f, 0f, 0f, 0.125f }, Pans()[0], new Near());
        Assert.True(RunUntil(() => new[] { v3, 0f, 0f, 0.125f * v3 }.SequenceEqual(Pans().Last(), new Near())));
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));

        // Quitting the game closes its emulators.
        Hold(0.05f, KeyCode.LeftShift, KeyCode.Escape);
        Assert.True(RunUntil(() => Ended(int.Parse(Logged("process").Single()))));
    }

    // The gains of the PAN lines the emulator was sent.
    static float[][] Pans() => Input().Where(l => l.StartsWith("VRCMD PAN "))
        .Select(l => l.Split(' ').Skip(2).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();

    // Hosting puts the running emulator into netplay: it is told to host, or, when its game adds
    // the netplay config (left out while not hosting), restarted with it as the host; holding F9
    // for two seconds while playing asks it once to resync.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void HostingPutsTheEmulatorIntoNetplayAndF9Resyncs(bool netplayConfig)
    {
        PlaceEmulator("snes9x_libretro");
        WriteGame("SNES", "Game.sfc", "SNES", "snes9x_libretro");
        if (netplayConfig) File.AppendAllText("Games/SNES/media.txt", "append_config = \"cfg/emuvr_netplay_ex_override.cfg\"\r\n");
        WriteSettings("crc_whitelist_url = \"http://127.0.0.1:1/\"\r\n");
        Start();
        ushort port = FreePort();
        LiteNetLib4MirrorTransport.Singleton.port = port;
        LiteNetLib4MirrorTransport.Singleton.serverIPv4BindAddress = "127.0.0.1";
        RegisterMedium("SNES");
        var tv = BuildTv();
        var console = BuildConsole("SNES", "Games\\SNES\\Game.sfc", tv);
        Spawn(tv, console);
        string[] first = PowerOn(console);
        Hold(0.05f, KeyCode.F);
        // Past the launch's own two-second check, which closes an emulator whose console is off.
        Engine.RunFor(2f);

        NetworkManager.StartListen();
        if (netplayConfig)
        {
            Assert.True(RunUntil(() => Logged("argument", 1).Contains("--host"), 20));
            // The restart takes the picture away, and with it the player's control: once the
            // restarted emulator's picture is back, the player takes the game again.
            Assert.True(RunUntil(() => tv.GetComponent<ScreenController>().receivingTexture && Input().Length > 0, 20));
            Hold(0.05f, KeyCode.F);
        }
        else Assert.True(RunUntil(() => Input().Contains("VRCMD NETPLAY HOST")));
        Hold(2.5f, KeyCode.F9);
        Hold(0.05f, KeyCode.Escape);

        string[] last = Logged("argument");
        Assert.Equal("emuvr_override.cfg", first[first.ToList().IndexOf("--appendconfig") + 1]);
        Assert.DoesNotContain("--host", first);
        if (netplayConfig)
        {
            Assert.Equal("emuvr_override.cfg|cfg/emuvr_netplay_ex_override.cfg", last[last.ToList().IndexOf("--appendconfig") + 1]);
            Assert.Equal(new[] { "--nick", "Player 1", "--port", (port + 1).ToString(), "--host" }, last.TakeLast(5));
        }
        // The emulator writes what it reads in its own time: wait for the disengage after the resync.
        Assert.True(RunUntil(() => Input().SkipWhile(l => l != "VRCMD RESYNC").Contains("VRCMD SETINPUT 0")));
        Assert.Single(Input(), l => l == "VRCMD RESYNC");
    }

    // In VR the controllers are the game's pad: while the player plays, a button's press and release
    // and each stick half's travel are forwarded.
    [Fact]
    public void InVrTheControllersArePlayedAsAPad()
    {
        PlaceEmulator("snes9x_libretro");
        WriteGame("SNES", "Game.sfc", "SNES", "snes9x_libretro");
        VRScene.Start("Oculus");
        RegisterMedium("SNES");
        var tv = BuildTv();
        var console = BuildConsole("SNES", "Games\\SNES\\Game.sfc", tv);
        Spawn(tv, console);
        PowerOn(console);
        Engage();

        foreach (string control in new[] { "B", "LThumbstickX" })
        {
            Engine.VRControls[control] = 1f;
            Engine.RunFor(0.05f);
            Engine.VRControls[control] = 0f;
            Engine.RunFor(0.05f);
        }
        Hold(0.05f, KeyCode.Escape);

        Assert.True(RunUntil(() => Input().Contains("VRCMD SETINPUT 0")));
        // A, which took control, reaches the game with its release.
        Assert.Equal(new[] { "VRCMD BINPUT UP 0", "VRCMD BINPUT DOWN 1", "VRCMD BINPUT UP 1", "VRCMD AINPUT 1 32767", "VRCMD AINPUT 1 0" },
            Input().Where(l => l.StartsWith("VRCMD BINPUT") || l.StartsWith("VRCMD AINPUT")));

        // A push of the fingertip at the console's front resets its game.
        VRScene.Touch("R", console.transform.position + new Vector3(0f, 0f, -0.45f), new Vector3(0f, 0f, 0.1f));
        Assert.True(RunUntil(() => Input().Contains("RESET") && Log.Contains("Log: [Retroarch] reset Game.sfc")));
    }

    sealed class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-4f;
        public int GetHashCode(float f) => 0;
    }
}
