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
        GameObject console = CableScene.Console(new Vector3(-0.4f, 0.8f, 1f));
        GameObject tv = CableScene.Tv(new Vector3(0.4f, 0.8f, 1f));
        Engine.Frame();
        CableSocket consoleSocket = console.GetComponentInChildren<CableSocket>();
        CablePlug consolePlug = consoleSocket.plug;
        CablePlug tvPlug = tv.GetComponentInChildren<CableSocket>().plug;

        // Pointing at the console points at its AV plug; C chooses it.
        CableScene.PointAt(consolePlug, null);
        Hold(0.05f, KeyCode.C);
        Assert.Same(consolePlug, CablePlug.ManualSelectedPlug);

        // Pointed at the TV, the TV's plug matches and the guide line is drawn to it; C joins them.
        CableScene.PointAt(tvPlug, tvPlug);
        Engine.Frame();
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
        CableScene.PointAt(consolePlug, null);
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
        Program.Setup(() => Engine.VRDevice = "Oculus");
        HandGrabber hand = ObjectScene.Hands()[1];
        Engine.RunFor(0.5f);
        GameObject console = CableScene.Console(new Vector3(-0.4f, 0.8f, 1f));
        GameObject tv = CableScene.Tv(new Vector3(0.4f, 0.8f, 1f));
        ObjectScene.Pose("R", new Vector3(0.2f, 0f, 0.4f));
        ObjectScene.Pose("L", new Vector3(-0.2f, 0f, 0.4f));
        Engine.Frame();
        CableSocket consoleSocket = console.GetComponentInChildren<CableSocket>();
        CableSocket tvSocket = tv.GetComponentInChildren<CableSocket>();
        CablePlug plug = consoleSocket.plug;

        // The hand closes on the console's plug and pulls it out: a fresh plug takes its place in
        // the socket, a cable joins the two, and the other players are shown it.
        hand.SendMessage("OnTriggerEnter", plug.GetComponent<Collider>());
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

        // Carried with the hand to the TV, it meets the TV's plug and is let go there: it takes that
        // plug's place and links the console to the TV.
        Vector3 before = plug.transform.position;
        ObjectScene.Pose("R", new Vector3(0.3f, 0.1f, 0.5f));
        Engine.RunFor(0.1f);
        Assert.NotEqual(before, plug.transform.position);
        plug.SendMessage("OnTriggerEnter", tvSocket.plug.GetComponent<Collider>());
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

        // Pulled out of the TV and dropped, the plug is gone with its cable, and the TV is unlinked.
        hand.SendMessage("OnTriggerEnter", plug.GetComponent<Collider>());
        Engine.Frame();
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        Assert.Null(console.GetComponent<GameSystem>().Screen);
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
    // What the camera's pointer sets when it rests on a plug's owner: the pointed plug, and, while a
    // plug is chosen, the plug it would join.
    public static void PointAt(CablePlug pointed, CablePlug matching)
    {
        CablePlug.currentPointedPlug = pointed;
        CablePlug.manualPointedPlug = CablePlug.ManualSelectedPlug == null ? pointed : null;
        CablePlug.ManualMatchingPlug = matching;
    }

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
