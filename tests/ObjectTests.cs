using Mirror;
using StandIn;
using UnityEngine;
using Xunit;
using static GameTest;

// Jobs 4 and 10: point at and select objects; carry, rotate, throw and trash them on the desktop;
// float or drop them with the zero-gravity chord.
public class ObjectTests : GameTest
{
    static readonly KeyCode[] GravityChord = { KeyCode.LeftShift, KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.RightControl };

    // A floor lamp standing 1.2 m in front of the player.
    static GameObject Lamp() => ObjectScene.Item("Lamp", new Vector3(0f, 0.85f, 1.2f), new Vector3(0.3f, 1.7f, 0.3f));

    [Fact]
    public void PointCarryRotateThrowAndTrashOnTheDesktop()
    {
        Start();
        Transform view = PlayerVRSetup.PlayerCamera.transform;
        GameObject lamp = Lamp(), radio = ObjectScene.Item("Radio", new Vector3(0.8f, 0.1f, 0.8f), new Vector3(0.3f, 0.2f, 0.2f));
        Rigidbody body = lamp.GetComponent<Rigidbody>();

        // Looking at the lamp selects it; turned to the radio, the radio.
        Engine.Frame();
        Assert.Same(lamp, SelectableManager.SelectedObject);
        LookAt(radio.transform.position);
        Assert.Same(radio, SelectableManager.SelectedObject);

        // Back on the lamp, a short click picks it up, and within a second it is in the hand.
        LookAt(lamp.transform.position + Vector3.up * 0.5f);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Same(lamp, ObjectGrabber.carriedObject);
        Assert.False(body.useGravity);
        Engine.RunFor(1f);
        Assert.True(Vector3.Distance(view.Find("Hand").position, lamp.transform.position) < 0.05f);

        // Left Ctrl with the mouse turns it.
        Vector3 spin = body.angularVelocity;
        Engine.SetAxis("Mouse X", 1f);
        Hold(0.1f, KeyCode.LeftControl);
        Engine.SetAxis("Mouse X", 0f);
        Assert.True(Mathf.Abs(body.angularVelocity.y - spin.y) > 0.1f);

        // The middle button throws it forward: it lands on the floor further away.
        Hold(0.05f, KeyCode.Mouse2);
        Assert.Null(ObjectGrabber.carriedObject);
        Assert.True(body.useGravity);
        Engine.RunFor(1f);
        Assert.True(lamp.transform.position.z > 2.5f);
        Assert.InRange(lamp.GetComponent<Collider>().bounds.min.y, -0.01f, 0.01f);

        // The radio carried over the trash bin and let go is trashed.
        LookAt(radio.transform.position);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Same(radio, ObjectGrabber.carriedObject);
        ObjectScene.TrashBin(view.position + view.forward * 0.5f);
        Engine.RunFor(0.5f);
        Assert.Same(radio, TrashItemButton.TrashingObject);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Null(ObjectGrabber.carriedObject);
        Engine.RunFor(0.5f);
        Assert.False(radio);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    [Fact]
    public void ZeroGravityChordFloatsAndDropsTheCarriedObject()
    {
        Start();
        GameObject lamp = Lamp();
        Rigidbody body = lamp.GetComponent<Rigidbody>();
        Selectable selectable = lamp.GetComponent<Selectable>();

        // Held long, the chord switches once: the lamp floats where it is let go.
        Engine.Frame();
        Hold(0.1f, KeyCode.Mouse0);
        Hold(0.5f, GravityChord);
        Assert.False(selectable.zeroGravity);
        Hold(2.2f, GravityChord);
        Assert.True(selectable.zeroGravity);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Null(ObjectGrabber.carriedObject);
        Assert.False(body.useGravity);
        Engine.RunFor(0.5f);
        Assert.True(lamp.GetComponent<Collider>().bounds.min.y > 0.5f);

        // Picked up again, the chord gives it its weight back: let go, it drops to the floor.
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Same(lamp, ObjectGrabber.carriedObject);
        Hold(1.2f, GravityChord);
        Assert.False(selectable.zeroGravity);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.True(body.useGravity);
        Engine.RunFor(1f);
        Assert.InRange(lamp.GetComponent<Collider>().bounds.min.y, -0.01f, 0.01f);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    // A radio carried (or held in the right hand) and let go just in front of the player's feet falls
    // to the floor: nothing of the player's stands in its way.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AThingLetGoAtThePlayersFeetFallsToTheFloor(bool vr)
    {
        if (vr) VRScene.Start("Oculus"); else Start();
        GameObject radio = ObjectScene.Item("Radio", new Vector3(0.2f, 0.6f, 0.3f), new Vector3(0.3f, 0.2f, 0.2f));
        radio.GetComponent<Rigidbody>().useGravity = false;
        if (vr)
        {
            VRScene.Reach("R", radio.transform.position);
            Engine.Frame();
            Engine.VRControls["RHandTrigger"] = 1f;
            Engine.Frame();
            Engine.VRControls["RHandTrigger"] = 0f;
        }
        else
        {
            LookAt(radio.transform.position);
            Hold(0.1f, KeyCode.Mouse0);
            Assert.Same(radio, ObjectGrabber.carriedObject);
            Hold(0.1f, KeyCode.Mouse0);
        }
        Engine.RunFor(1f);
        Assert.True(radio.GetComponent<Rigidbody>().useGravity);
        Assert.InRange(radio.GetComponent<Collider>().bounds.min.y, -0.01f, 0.01f);
    }

    [Fact]
    public void VrZeroGravityChordFloatsTheObjectInTheHand()
    {
        VRScene.Start("Oculus");
        HandGrabber hand = HandGrabber.HandGrabbers[(int)HandType.Right];
        VRScene.Pose("R", new Vector3(0.2f, 0.1f, 0.4f), new Vector3(20f, 0f, 0f));
        VRScene.Pose("L", new Vector3(-0.2f, 0.1f, 0.4f), new Vector3(20f, 0f, 0f));
        Engine.Frame();
        // A box on the floor within the hand's reach is held by the grip.
        Vector3 at = hand.transform.position;
        GameObject box = ObjectScene.Item("Box", new Vector3(at.x, 0.05f, at.z + 0.03f), Vector3.one * 0.1f);
        Rigidbody body = box.GetComponent<Rigidbody>();
        Engine.Frame();
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        Assert.Same(box.GetComponent<HandGrabbable>(), hand.GrabbedObject);

        // Both triggers, both grips and both sticks held for a second.
        foreach (string control in new[] { "LIndexTrigger", "RIndexTrigger", "LHandTrigger", "LThumbstick", "RThumbstick" })
            Engine.VRControls[control] = 1f;
        Engine.RunFor(1.2f);
        Assert.True(box.GetComponent<Selectable>().zeroGravity);
        Assert.False(body.useGravity);

        // Let go, it stays afloat.
        foreach (string control in new[] { "LIndexTrigger", "RIndexTrigger", "LHandTrigger", "RHandTrigger", "LThumbstick", "RThumbstick" })
            Engine.VRControls[control] = 0f;
        Engine.RunFor(0.1f);
        Assert.Null(hand.GrabbedObject);
        Assert.False(body.useGravity);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }
}

// The scene objects the jobs need, built as the UI and room scenes hold them.
static class ObjectScene
{
    // A room item as the room holds it: a networked, grabbable box of the given size, drawn as one.
    public static GameObject Item(string name, Vector3 position, Vector3 size)
    {
        var item = GameObject.CreatePrimitive(PrimitiveType.Cube);
        item.SetActive(false);
        var corners = new Vector3[8];
        for (int i = 0; i < 8; i++) corners[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
        item.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = corners };
        item.name = name;
        item.transform.position = position;
        item.transform.localScale = size;
        item.AddComponent<Rigidbody>();
        item.AddComponent<NetworkIdentity>();
        item.AddComponent<Selectable>();
        return Spawn(item);
    }

    // The inventory menu's trash button, with the trigger that finds what is held over it.
    public static TrashItemButton TrashBin(Vector3 position)
    {
        var go = new GameObject("TrashButton", typeof(BoxCollider));
        go.SetActive(false);
        go.transform.position = position;
        go.GetComponent<BoxCollider>().isTrigger = true;
        go.GetComponent<BoxCollider>().size = Vector3.one * 0.5f;
        var normal = Child(go, "Normal", typeof(RectTransform));
        var hover = Child(go, "Hover", typeof(RectTransform));
        hover.SetActive(false);
        var bin = go.AddComponent<TrashItemButton>();
        bin.normal = normal.GetComponent<RectTransform>();
        bin.hover = hover.GetComponent<RectTransform>();
        go.SetActive(true);
        return bin;
    }
}
