using Mirror;
using StandIn;
using UnityEngine;
using Xunit;
using static GameTest;

// Jobs 4 and 10: carry, rotate, throw and trash objects on the desktop, point at and select them, and
// float or drop them with the zero-gravity chord.
public class ObjectTests : GameTest
{
    static readonly KeyCode[] GravityChord = { KeyCode.LeftShift, KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.RightControl };

    [Fact]
    public void DesktopCarryRotateThrowAndTrash()
    {
        Start();
        ObjectScene.DesktopPlayer();
        Transform camera = PlayerVRSetup.PlayerCamera.transform;
        GameObject console = ObjectScene.Item("Console", camera.position + camera.forward);
        Rigidbody body = console.GetComponent<Rigidbody>();

        // Pointing at the console selects it; a short click picks it up.
        SelectableManager.SelectedObject = console;
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Same(console, ObjectGrabber.carriedObject);
        Assert.False(body.useGravity);
        Engine.RunFor(0.1f);
        Assert.True(body.velocity.z < 0f, "pulled toward the hand nearer the camera");

        // Left Ctrl with the mouse turns it.
        Vector3 spin = body.angularVelocity;
        Engine.SetAxis("Mouse X", 1f);
        Hold(0.1f, KeyCode.LeftControl);
        Engine.SetAxis("Mouse X", 0f);
        Assert.True(Mathf.Abs(body.angularVelocity.y - spin.y) > 0.1f);

        // The middle button throws it forward and gravity is back.
        Hold(0.05f, KeyCode.Mouse2);
        Assert.Null(ObjectGrabber.carriedObject);
        Assert.True(body.useGravity);
        Assert.InRange(body.velocity.z, 4f, 7f);

        // Carried over the bin and let go, it is trashed.
        Engine.RunFor(0.3f);
        SelectableManager.SelectedObject = console;
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Same(console, ObjectGrabber.carriedObject);
        TrashItemButton bin = ObjectScene.TrashBin();
        bin.SendMessage("OnTriggerEnter", console.GetComponent<Collider>());
        Assert.Same(console, TrashItemButton.TrashingObject);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Null(ObjectGrabber.carriedObject);
        Engine.RunFor(0.5f);
        Assert.False(console);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    [Fact]
    public void ZeroGravityChordFloatsAndDropsTheCarriedObject()
    {
        Start();
        ObjectScene.DesktopPlayer();
        Transform camera = PlayerVRSetup.PlayerCamera.transform;
        GameObject box = ObjectScene.Item("Box", camera.position + camera.forward);
        Rigidbody body = box.GetComponent<Rigidbody>();
        Selectable selectable = box.GetComponent<Selectable>();

        // Held long, the chord switches once: the box floats where it is let go.
        SelectableManager.SelectedObject = box;
        Hold(0.1f, KeyCode.Mouse0);
        Hold(0.5f, GravityChord);
        Assert.False(selectable.zeroGravity);
        Hold(2.2f, GravityChord);
        Assert.True(selectable.zeroGravity);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.Null(ObjectGrabber.carriedObject);
        Assert.False(body.useGravity);

        // Picked up again, the chord gives it its weight back.
        Engine.RunFor(0.3f);
        SelectableManager.SelectedObject = box;
        Hold(0.1f, KeyCode.Mouse0);
        Hold(1.2f, GravityChord);
        Assert.False(selectable.zeroGravity);
        Hold(0.1f, KeyCode.Mouse0);
        Assert.True(body.useGravity);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    [Fact]
    public void VrZeroGravityChordFloatsTheObjectInTheHand()
    {
        Program.Setup(() => Engine.VRDevice = "Oculus");
        HandGrabber hand = ObjectScene.Hands()[1];
        Engine.RunFor(0.5f);
        ObjectScene.Pose("R", new Vector3(0.2f, 0f, 0.4f));
        ObjectScene.Pose("L", new Vector3(-0.2f, 0f, 0.4f));
        GameObject box = ObjectScene.Item("Box", hand.transform.position + Vector3.forward * 0.05f);
        Rigidbody body = box.GetComponent<Rigidbody>();
        Engine.Frame();

        hand.SendMessage("OnTriggerEnter", box.GetComponent<Collider>());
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
        Engine.VRControls.Clear();
        ObjectScene.Pose("R", new Vector3(0.2f, 0f, 0.4f));
        ObjectScene.Pose("L", new Vector3(-0.2f, 0f, 0.4f));
        Engine.RunFor(0.1f);
        Assert.Null(hand.GrabbedObject);
        Assert.False(body.useGravity);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }
}

// The scene objects the jobs need, built as the UI and room scenes hold them.
static class ObjectScene
{
    // The desktop player's parts that the start leaves to the scene: the grabber with its hand in
    // front of the camera, and the selection outline.
    public static ObjectGrabber DesktopPlayer()
    {
        GameObject camera = PlayerVRSetup.PlayerCamera;
        var hand = Child(camera, "Hand");
        var grabber = camera.AddComponent<ObjectGrabber>();
        Set(grabber, "hand", hand.transform);

        new GameObject("SelectableManager", typeof(SelectableManager));
        Engine.Frame();
        return grabber;
    }

    // A room item as the room holds it: a networked, grabbable box.
    public static GameObject Item(string name, Vector3 position)
    {
        var item = GameObject.CreatePrimitive(PrimitiveType.Cube);
        item.SetActive(false);
        item.name = name;
        item.transform.position = position;
        item.transform.localScale = Vector3.one * 0.3f;
        item.AddComponent<Rigidbody>();
        item.AddComponent<NetworkIdentity>();
        item.AddComponent<Selectable>();
        return Spawn(item);
    }

    // The VR hands under the headset's rig, as the rig holds them: each with its grip point, its
    // animated mesh, the trigger volume that finds what is within reach, and the controller that
    // poses it. Left first, then right.
    public static HandGrabber[] Hands()
    {
        Transform rig = PlayerVRSetup.PlayerRig;
        if (rig.GetComponent<OVRCameraRig>() == null) rig.gameObject.AddComponent<OVRCameraRig>();
        var hands = new HandGrabber[2];
        foreach (HandType side in new[] { HandType.Left, HandType.Right })
        {
            var hand = new GameObject(side + "Hand", typeof(Rigidbody));
            hand.SetActive(false);
            hand.transform.SetParent(rig, false);
            hand.GetComponent<Rigidbody>().isKinematic = true;
            var grip = Child(hand, "Grip");
            var mesh = Child(hand, "Mesh", typeof(Animator));
            var volume = hand.AddComponent<SphereCollider>();
            volume.isTrigger = true;
            volume.radius = 0.05f;
            Set(hand.AddComponent<HandController>(), "handType", side);
            hands[(int)side] = Set(hand.AddComponent<HandGrabber>(), ("gripTransform", grip.transform), ("meshContainer", mesh),
                ("colliderLayerMask", (LayerMask)(-1)), ("grabVolumes", new Collider[] { volume }), ("handType", side));
            hand.SetActive(true);
        }
        return hands;
    }

    // Where the player holds a Touch controller ("L" or "R"), in the rig's tracking space, turned a
    // little as a hand is.
    public static void Pose(string hand, Vector3 position)
    {
        Engine.VRControls[hand + "PositionX"] = position.x;
        Engine.VRControls[hand + "PositionY"] = position.y;
        Engine.VRControls[hand + "PositionZ"] = position.z;
        Engine.VRControls[hand + "RotationX"] = 20f;
    }

    // The inventory menu's trash button.
    public static TrashItemButton TrashBin()
    {
        var go = new GameObject("TrashButton");
        go.SetActive(false);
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
