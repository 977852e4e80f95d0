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

    // The GUN commands the emulator has got, waiting (a little) for it to log them.
    static string[] GunCommands(int expected)
    {
        string[] found = new string[0];
        for (int i = 0; i < 500 && found.Length < expected; i++)
        {
            System.Threading.Thread.Sleep(20);
            found = PlayTests.Logged("input").Where(l => l.StartsWith("VRCMD GUN")).ToArray();
        }
        return found;
    }

    // The desktop gun: with a light gun game running on the controlled TV, the trigger (Space or the
    // left mouse button) shoots – a shot that hits nothing goes off-screen – and the right mouse
    // button reloads.
    [Fact]
    public void TheDesktopGunShootsAndReloadsOnTheControlledScreen()
    {
        PlaceEmulator();
        Start();
        new GameObject("SelectableManager", typeof(SelectableManager));
        GameObject tv = Tv(new Vector3(0f, 1f, 1.5f));
        GameSystem console = Console(new Vector3(0.5f, 0.5f, 1.5f));
        Engine.Frame();
        console.Screen = tv;
        console.Game = new Game { name = "Duck", path = "Games\\NES\\Duck.nes", core = "fceumm_libretro", corePath = "cores\\fceumm_libretro.dll", lightgun = true };
        LightgunController gun = UnityEngine.Object.FindObjectOfType<LightgunController>();
        Transform gunMesh = gun.GunMesh;
        Engine.Frame();
        Assert.False(gunMesh.gameObject.activeSelf);

        // Power on with F, then a short F takes control of the game.
        SelectableManager.SelectedObject = console.gameObject;
        Hold(0.05f, KeyCode.F);
        Engine.RunFor(0.3f);
        Assert.True(console.retroarchIsRunning);
        Hold(0.05f, KeyCode.F);
        Engine.RunFor(0.1f);
        Assert.Same(console, GameSystem.ControlledSystem);
        Assert.True(gunMesh.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Hold(0.1f, KeyCode.Space);
        Hold(0.1f, KeyCode.Mouse1);
        // Taking control counts the trigger as held, so a trigger that is up is let go first.
        Assert.Equal(new[] { "VRCMD GUN UP", "VRCMD GUN -2 -2", "VRCMD GUN UP", "VRCMD GUN -2 -2", "VRCMD GUN UP" }, GunCommands(5));

        // Escape lets go of the game: the gun is put away, the cursor freed.
        Hold(0.05f, KeyCode.Escape);
        Assert.Null(GameSystem.ControlledSystem);
        Assert.False(gunMesh.gameObject.activeSelf);
        Assert.True(Cursor.visible);
        console.Power(false);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }
}
