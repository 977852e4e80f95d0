/*
 * Checks the game's start and quit. Start hosts with one local player, writes the settings file,
 * trims the emulator cache and shows the stats overlay only in debug mode. Shift+Escape quits,
 * stops hosting and logs a count of the game library, while Escape alone neither quits nor stops
 * hosting. Each test lays out files before Start and then reads folders, network state and the
 * log.
 */
using System.IO;
using System.Linq;
using Mirror;
using StandIn;
using UnityEngine;
using Xunit;

public class StartAndQuitTests : GameTest
{
    [Fact]
    public void StartHostsWithTheLocalPlayerAndCleansTheEmulatorCache()
    {
        Directory.CreateDirectory("Retroarch/temp_cache");
        // There are thirteen files in all. Ten remain, and the first is the third log by name. The
        // config file would sort after the logs, so had it stayed, a log would have gone in its
        // place: the two oldest logs and the config are what go.
        for (int i = 0; i < 12; i++) File.WriteAllText($"Retroarch/temp_cache/2026-01-{i + 10}_00-00-00_core_libretro.log", "");
        File.WriteAllText("Retroarch/temp_cache/network-core-options.cfg", "");

        Start();

        Assert.True(File.Exists("Saved Data/settings.ini"));
        // The settings' folder is made where their file goes, and no other folder.
        Assert.Equal(new[] { "Retroarch", "Saved Data" }, Directory.GetDirectories(".").Select(Path.GetFileName).OrderBy(n => n));
        Assert.True(NetworkServer.active);
        Assert.Single(NetworkPlayer.Players);
        Assert.True(NetworkPlayer.Instance.isLocalPlayer);
        string[] left = Directory.GetFiles("Retroarch/temp_cache").Select(Path.GetFileName).OrderBy(n => n).ToArray();
        Assert.Equal(10, left.Length);
        Assert.StartsWith("2026-01-12", left[0]);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        // Without debug in the file, no overlay is made.
        Assert.Null(GameObject.Find("[Graphy Default](Clone)"));
    }

    [Fact]
    public void DebugModeShowsTheStatsOverlay()
    {
        WriteText("Saved Data/settings.ini", "debug = \"1\"\r\n");

        Start();

        Assert.NotNull(GameObject.Find("[Graphy Default](Clone)"));
    }

    [Fact]
    public void ShiftEscapeQuitsAndStopsHosting()
    {
        Start();

        // Both keys are held together for a tenth of a second.
        Hold(0.1f, KeyCode.LeftShift, KeyCode.Escape);

        Assert.True(Engine.QuitRequested);
        Assert.False(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.Contains(Log, l => l.Contains("Shutdown Complete."));
    }

    [Fact]
    public void QuittingReportsTheGamesAndMediumTypesOfTheLibrary()
    {
        WriteText("Games/SNES/Star Fox.sfc", "rom one");
        WriteText("Games/SNES/F-Zero.sfc", "rom two");
        WriteText("Games/Vectrex/Mine Storm.vec", "rom three");
        Start();

        Hold(0.1f, KeyCode.LeftShift, KeyCode.Escape);

        // Three ROMs in two folders give three games and two systems.
        Assert.Contains(Log, l => l.Contains("games: 3, system: 2"));
    }

    [Fact]
    public void EscapeAloneDoesNotQuit()
    {
        Start();

        Hold(0.1f, KeyCode.Escape);

        Assert.False(Engine.QuitRequested);
        // The server still being active shows that Escape alone began no shutdown.
        Assert.True(NetworkServer.active);
    }
}
