using Obi;
using StandIn;
using UnityEngine;
using Xunit;
using static GameTest;

// Job 9: choose a plug and connect or disconnect it, in VR plug in and out; the cable is drawn.
public class CableTests : GameTest
{
    [Fact]
    public void ChooseAPlugConnectItToTheTvAndDisconnectIt()
    {
        Start();
        GameObject console = CableScene.Console(new Vector3(-0.4f, 0.15f, 1f));
        GameObject tv = CableScene.Tv(new Vector3(0.4f, 0.15f, 1f));
        Engine.Frame();
        CableSocket consoleSocket = console.GetComponentInChildren<CableSocket>();
        CablePlug consolePlug = consoleSocket.plug;
        CablePlug tvPlug = tv.GetComponentInChildren<CableSocket>().plug;
        Vector3 onConsole = console.transform.position + Vector3.up * 0.1f, onTv = tv.transform.position + Vector3.up * 0.1f;

        // Looking at the console points at its AV plug; C chooses it.
        LookAt(onConsole);
        Hold(0.05f, KeyCode.C);
        Assert.Same(consolePlug, CablePlug.ManualSelectedPlug);

        // Looking at the TV, the TV's plug matches and the guide line is drawn to it; C joins them.
        LookAt(onTv);
        Assert.Same(tvPlug, CablePlug.ManualMatchingPlug);
        LineRenderer guide = consolePlug.GetComponent<LineRenderer>();
        Assert.True(guide.enabled);
        Assert.Equal(32, guide.positionCount);
        Hold(0.05f, KeyCode.C);
        Assert.Null(CablePlug.ManualSelectedPlug);
        Assert.Null(CablePlug.ManualMatchingPlug);
        Assert.Same(tvPlug, consolePlug.OtherPlug);
        Assert.Same(consolePlug, tvPlug.OtherPlug);
        Assert.Same(tv, console.GetComponent<GameSystem>().Screen);

        // The cable is laid along its path, shown, and shrunk to its length; the socket shows its lead.
        Engine.RunFor(2f);
        Cable cable = Object.FindObjectOfType<Cable>();
        Assert.True(cable.GetComponent<Renderer>().enabled);
        Assert.Equal(1f, cable.GetComponent<ObiRope>().RestLength, 3);
        Assert.False(guide.enabled);
        Assert.True(consoleSocket.plugObject.activeSelf);

        // Chosen again and C pressed on it, the plug lets go: the cable goes and the TV is unlinked.
        LookAt(onConsole);
        Hold(0.05f, KeyCode.C);
        Assert.Same(consolePlug, CablePlug.ManualSelectedPlug);
        Hold(0.05f, KeyCode.C);
        Engine.Frame();
        Assert.Null(CablePlug.ManualSelectedPlug);
        Assert.Null(consolePlug.OtherPlug);
        Assert.Null(tvPlug.OtherPlug);
        Assert.Null(Object.FindObjectOfType<Cable>());
        Assert.Null(console.GetComponent<GameSystem>().Screen);
        Assert.False(consoleSocket.plugObject.activeSelf);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    [Fact]
    public void VrPullThePlugOutAndPlugItIntoTheTv()
    {
        VRScene.Start("Oculus");
        HandGrabber hand = HandGrabber.HandGrabbers[(int)HandType.Right];
        GameObject console = CableScene.Console(new Vector3(-0.4f, 0.15f, 1f));
        GameObject tv = CableScene.Tv(new Vector3(0.4f, 0.15f, 1f));
        Engine.Frame();
        CableSocket consoleSocket = console.GetComponentInChildren<CableSocket>();
        CableSocket tvSocket = tv.GetComponentInChildren<CableSocket>();
        CablePlug plug = consoleSocket.plug;
        // The hand closes on a plug a little way out of its socket.
        Vector3 Tip(CablePlug p) => p.transform.position + p.transform.forward * 0.02f;
        Vector3 tvPlugAt = Tip(tvSocket.plug);

        // The hand reaches the console's plug and closes on it, pulling it out: a fresh plug takes
        // its place in the socket, a cable joins the two, and the other players are shown it.
        VRScene.Reach("L", new Vector3(-0.4f, 0.5f, 0.5f));
        VRScene.Reach("R", Tip(plug));
        Engine.Frame();
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        Assert.Same(plug.GetComponent<HandGrabbable>(), hand.GrabbedObject);
        Assert.False(plug.isPlugged);
        Assert.NotSame(plug, consoleSocket.plug);
        Assert.Same(consoleSocket.plug, plug.OtherPlug);
        Assert.True(plug.HasCable);
        NetworkCable networkCable = Object.FindObjectOfType<NetworkCable>();
        Assert.NotNull(networkCable);

        // Carried with the hand to the TV's plug and let go there, it takes that plug's place and
        // links the console to the TV.
        VRScene.Reach("R", tvPlugAt);
        Engine.RunFor(0.1f);
        Assert.True(Vector3.Distance(tvPlugAt, Tip(plug)) < 0.01f);
        Engine.VRControls["RHandTrigger"] = 0f;
        Engine.Frame();
        Assert.Null(hand.GrabbedObject);
        Assert.True(plug.isPlugged);
        Assert.Same(plug, tvSocket.plug);
        Assert.Same(tvSocket.transform, plug.transform.parent);
        Assert.Same(consoleSocket.plug, plug.OtherPlug);
        Assert.Same(plug, consoleSocket.plug.OtherPlug);
        Assert.Same(tv, console.GetComponent<GameSystem>().Screen);
        Engine.Frame();
        Assert.False(networkCable);

        // Pulled out of the TV again and let go in the air, the plug is gone with its cable, and the
        // TV is unlinked.
        Engine.RunFor(0.1f);
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        Assert.Same(plug.GetComponent<HandGrabbable>(), hand.GrabbedObject);
        Assert.Null(console.GetComponent<GameSystem>().Screen);
        VRScene.Reach("R", tvPlugAt + Vector3.up * 0.5f);
        Engine.RunFor(0.1f);
        Engine.VRControls["RHandTrigger"] = 0f;
        Engine.RunFor(0.1f);
        Assert.False(plug);
        Assert.Null(Object.FindObjectOfType<Cable>());
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }
}

// The room's things with cable sockets, built as the room holds them.
static class CableScene
{
    // A console with its AV out: the socket holds a plug, and the lead shown while a cable is in.
    public static GameObject Console(Vector3 position)
    {
        GameObject console = Thing("Console", position, 0.3f);
        Set(console.AddComponent<GameSystem>(), "systemName", "Console");
        Socket(console, "AV Out", true, CableSocket.SocketType.AV);
        return Spawn(console);
    }

    // A TV with its screen and its AV in.
    public static GameObject Tv(Vector3 position)
    {
        GameObject tv = Thing("TV", position, 0.3f);
        ScreenMesh(tv, 0.5f, 0.5f, 0.5f, Vector3.forward);
        tv.AddComponent<ScreenController>();
        Socket(tv, "AV In", false, CableSocket.SocketType.AV);
        return Spawn(tv);
    }

    static void Socket(GameObject owner, string name, bool isSystem, CableSocket.SocketType type)
    {
        var go = Child(owner, name);
        go.transform.localPosition = new Vector3(0f, 0f, -0.5f);
        go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        var lead = Child(go, "Lead");
        lead.SetActive(false);
        var socket = go.AddComponent<CableSocket>();
        socket.isSystem = isSystem;
        socket.socketType = type;
        socket.plugObject = lead;
    }
}
