using Mirror.LiteNetLib4Mirror;
using StandIn;
using UnityEngine;
using Xunit;

public class HudTests : GameTest
{
    // H hides the HUD, the view's crosshairs with it, and brings them back.
    [Fact]
    public void HTogglesTheHud()
    {
        Start();
        GameObject crosshair = PlayerVRSetup.PlayerCamera.transform.Find("Crosshair2D").gameObject;
        Assert.True(crosshair.activeSelf);

        Hold(0.05f, KeyCode.H);
        Assert.True(Settings.HideHUD);
        Assert.False(crosshair.activeSelf);
        Hold(0.05f, KeyCode.H);
        Assert.False(Settings.HideHUD);
        Assert.True(crosshair.activeSelf);
    }

    // The network manager's panel (job 13): Host opens the port, Stop Host closes it; the name field
    // renames the player.
    [Fact]
    public void TheNetworkPanelHostsStopsAndRenames()
    {
        Start();
        LiteNetLib4MirrorTransport.Singleton.port = FreePort();
        LiteNetLib4MirrorTransport.Singleton.serverIPv4BindAddress = "127.0.0.1";

        Engine.PressGUI("Host");
        Engine.Frame();
        Assert.True(NetworkManager.Listening);
        Assert.True(LiteNetLib4MirrorTransport.Singleton.ServerActive());
        Engine.PressGUI("Stop Host");
        Engine.RunFor(0.1f);
        Assert.False(NetworkManager.Listening);
        Assert.False(LiteNetLib4MirrorTransport.Singleton.ServerActive());

        Engine.TypeGUI("Name:", "Bea");
        Engine.Frame();
        Assert.Equal("Bea", Settings.PlayerName);
        Assert.Equal("Bea", NetworkPlayer.Instance.playerName);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }
}
