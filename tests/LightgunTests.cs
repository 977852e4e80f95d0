using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class LightgunTests : GameTest
{
    // ---- Scene building: a console joined to a TV, with a light gun game in it ----

    // The emulator's stand-in, with the light gun game and its core in place.
    static void PlaceEmulator()
    {
        PlayTests.PlaceEmulator("fceumm_libretro");
        Directory.CreateDirectory("Games/NES");
        File.WriteAllText("Games/NES/Duck.nes", "data");
    }

    static GameObject Tv(Vector3 position)
    {
        GameObject tv = Thing("TV", position);
        ScreenMesh(tv, 0.2f, 0.15f, -0.2f, Vector3.back);
        tv.AddComponent<ScreenController>();
        return Spawn(tv);
    }

    static GameSystem Console(Vector3 position)
    {
        GameObject console = Thing("Console", position);
        var system = console.AddComponent<GameSystem>();
        system.systemName = "Console";
        Spawn(console);
        return system;
    }

    // The TV and the console with the light gun game, joined.
    static GameSystem JoinedConsole(out GameObject tv)
    {
        tv = Tv(new Vector3(0f, 0.5f, 1.5f));
        GameSystem console = Console(new Vector3(1f, 0.5f, 1.5f));
        Engine.Frame();
        console.Screen = tv;
        console.Game = new Game { name = "Duck", path = "Games\\NES\\Duck.nes", core = "fceumm_libretro", corePath = "cores\\fceumm_libretro.dll", lightgun = true };
        return console;
    }

    // The screen's point a quarter of its width right of the middle and a sixth of its height up (the
    // screen is 0.4 by 0.3 m, 0.2 m before the TV's middle), and a shot there.
    static Vector3 AimPoint(GameObject tv) => tv.transform.position + new Vector3(0.1f, 0.05f, -0.2f);
    static void AssertShotAtTheAimedPoint(string command)
    {
        float[] shot = command.Split(' ').Skip(2).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.InRange(shot[0], 0.73f, 0.79f);
        Assert.InRange(shot[1], 0.3f, 0.36f);
    }

    // The commands of a kind (GUN, BINPUT) the emulator has got, waiting (a little) for it to log them.
    static string[] Commands(string kind, int expected)
    {
        string[] found = new string[0];
        for (int i = 0; i < 500 && found.Length < expected; i++)
        {
            System.Threading.Thread.Sleep(20);
            found = PlayTests.Logged("input").Where(l => l.StartsWith("VRCMD " + kind)).ToArray();
        }
        return found;
    }

    // The desktop gun: with a light gun game running on the controlled TV, the trigger (Space or the
    // left mouse button) shoots where the view looks – at the screen, its point there – and the
    // right mouse button reloads (off-screen).
    [Fact]
    public void TheDesktopGunShootsAndReloadsOnTheControlledScreen()
    {
        PlaceEmulator();
        Start();
        GameSystem console = JoinedConsole(out GameObject tv);
        LightgunController gun = UnityEngine.Object.FindObjectOfType<LightgunController>();
        Transform gunMesh = gun.GunMesh;
        Engine.Frame();
        Assert.False(gunMesh.gameObject.activeSelf);

        // Looking at the console, F powers it on, then a short F takes control of the game.
        LookAt(console.transform.position);
        Hold(0.05f, KeyCode.F);
        Engine.RunFor(0.3f);
        Assert.True(console.retroarchIsRunning);
        Hold(0.05f, KeyCode.F);
        Engine.RunFor(0.1f);
        Assert.Same(console, GameSystem.ControlledSystem);
        Assert.True(gunMesh.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        LookAt(AimPoint(tv));
        Hold(0.1f, KeyCode.Space);
        Hold(0.1f, KeyCode.Mouse1);
        // Taking control counts the trigger as held, so a trigger that is up is let go first.
        string[] commands = Commands("GUN", 5);
        Assert.Equal(new[] { "VRCMD GUN UP", "VRCMD GUN UP", "VRCMD GUN -2 -2", "VRCMD GUN UP" }, commands.Where((c, i) => i != 1));
        AssertShotAtTheAimedPoint(commands[1]);

        // Escape lets go of the game: the gun is put away, the cursor freed.
        Hold(0.05f, KeyCode.Escape);
        Assert.Null(GameSystem.ControlledSystem);
        Assert.False(gunMesh.gameObject.activeSelf);
        Assert.True(Cursor.visible);
        console.Power(false);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // In VR each hand holds its gun: with a light gun game controlled, the gun shows in place of the
    // hand's mesh, and the index trigger shoots where that hand points.
    [Fact]
    public void InVrTheHandsGunShootsWhereItPointsAndSpinsWithAFlick()
    {
        PlaceEmulator();
        WriteText("Saved Data/settings.ini", "gun_point_up = \"1\"\r\n");
        VRScene.Start("Oculus");
        GameSystem console = JoinedConsole(out GameObject tv);

        // Pointed at the console, A powers it on, then takes control of the game.
        VRScene.PointAt("R", new Vector3(0.2f, 1f, 0.3f), console.transform.position);
        foreach (float wait in new[] { 0.3f, 0.1f })
        {
            Engine.VRControls["A"] = 1f;
            Engine.Frame();
            Engine.VRControls["A"] = 0f;
            Engine.RunFor(wait);
        }
        Assert.Same(console, GameSystem.ControlledSystem);
        Transform hand = HandGrabber.HandGrabbers[(int)HandType.Right].transform;
        Assert.True(hand.GetComponentInChildren<LightgunController>().GunMesh.gameObject.activeSelf);
        Assert.False(hand.Find("Model/HandMesh").gameObject.activeSelf);

        VRScene.PointAt("R", new Vector3(0.2f, 1f, 0.3f), AimPoint(tv));
        Engine.VRControls["RIndexTrigger"] = 1f;
        Engine.RunFor(0.1f);
        Engine.VRControls["RIndexTrigger"] = 0f;
        Engine.RunFor(0.1f);
        // Each gun (the hands' and the view's) lets go of the trigger taken as held; the right one shoots.
        string[] commands = Commands("GUN", 5);
        Assert.Equal(new[] { "VRCMD GUN UP", "VRCMD GUN UP", "VRCMD GUN UP", "VRCMD GUN UP" }, commands.Where((c, i) => i != 3));
        AssertShotAtTheAimedPoint(commands[3]);

        // The left hand's Y (the game's B) held, then its X (the game's A) pressed in the frame that
        // lets Y go: the press and the release both reach the game.
        void Press(params (string control, float value)[] controls)
        {
            foreach (var (control, value) in controls) Engine.VRControls[control] = value;
            Engine.RunFor(0.05f);
        }
        Press(("Y", 1f));
        Press(("X", 1f), ("Y", 0f));
        Press(("X", 0f));
        // One-handed (as set by default), the left gun fired takes over, and pointed up it holds the
        // game's A (the point-up setting); the right gun fired then takes over, letting that A go.
        Press(("LIndexTrigger", 1f));
        Press(("LIndexTrigger", 0f));
        VRScene.Pose("L", new Vector3(-0.2f, 1f, 0.3f), new Vector3(-60f, 0f, 0f));
        Press();
        Press(("RIndexTrigger", 1f));
        Press(("RIndexTrigger", 0f));
        Assert.Equal(new[] { "DOWN 1", "DOWN 2", "UP 1", "UP 2", "DOWN 2", "UP 2" }.Select(c => "VRCMD BINPUT " + c), Commands("BINPUT", 6));

        // Gripped, a flick of the wrist (up, 120 degrees in a tenth of a second) spins the gun about
        // its hinge the same way; let go, the gun is back in the hand as it was.
        Transform gun = hand.GetComponentInChildren<LightgunController>().GunMesh;
        VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), Vector3.zero);
        Engine.RunFor(0.1f);
        Quaternion held = Quaternion.Inverse(hand.rotation) * gun.rotation;
        Engine.VRControls["RHandTrigger"] = 1f;
        for (int i = 1; i <= 6; i++)
        {
            VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), new Vector3(-20f * i, 0f, 0f));
            Engine.Frame();
        }
        Engine.RunFor(0.2f);
        Assert.NotNull(gun.parent.GetComponent<HingeJoint>());
        Assert.True(Vector3.Dot(gun.parent.GetComponent<Rigidbody>().angularVelocity, hand.right) < -10f);
        Assert.True(Quaternion.Angle(held, Quaternion.Inverse(hand.rotation) * gun.rotation) > 1f);
        Engine.VRControls["RHandTrigger"] = 0f;
        Engine.RunFor(0.1f);
        Assert.True(Quaternion.Angle(held, Quaternion.Inverse(hand.rotation) * gun.rotation) < 0.1f);
        console.Power(false);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }
}
