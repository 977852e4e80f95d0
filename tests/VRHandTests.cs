using System;
using System.Collections.Generic;
using System.Reflection;
using Mirror;
using StandIn;
using UnityEngine;
using Xunit;
using static GameTest;

// Job 11: VR hands – grab, distance grab, throw, gestures.
public class VRHandTests : GameTest
{
    static readonly Vector3 Turned = new Vector3(0f, 10f, 0f);

    [Fact]
    public void PointGrabMoveAndThrowWithTheRightHand()
    {
        VRScene.Start("Oculus");
        HandGrabber right = HandGrabber.HandGrabbers[(int)HandType.Right];
        Animator animator = right.GetComponent<HandController>().Animator;
        FlexNetworkAnimator networkHand = VRScene.NetworkHandAnimator(HandType.Right);
        VRScene.Pose("L", new Vector3(-0.2f, 1f, 0.3f), Turned);
        VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), Turned);

        // A light touch on the index trigger points; the hand's animator and its network copy follow.
        Engine.VRControls["RIndexTrigger"] = 0.3f;
        Engine.RunFor(0.1f);
        Assert.True(animator.GetBool("Point"));
        Assert.Equal(0.3f, animator.GetFloat("Pinch"));
        Assert.Same(animator, networkHand.animator);
        Assert.True(networkHand.enabled);
        Engine.VRControls["RIndexTrigger"] = 0f;

        // An object within the hand's reach is held by the grip.
        GameObject cartridge = VRScene.Grabbable("Cartridge", right.transform.position + new Vector3(0f, 0f, 0.05f));
        Rigidbody body = cartridge.GetComponent<Rigidbody>();
        Engine.Frame();
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.RunFor(0.1f);
        Assert.Same(cartridge, right.GrabbedObject.gameObject);
        Assert.True(body.isKinematic);
        Assert.False(body.useGravity);
        Assert.Equal(1f, animator.GetFloat("Flex"));
        Assert.False(networkHand.enabled);

        // It moves with the hand.
        Vector3 handBefore = right.transform.position, heldBefore = cartridge.transform.position;
        VRScene.Pose("R", new Vector3(0.5f, 1.2f, 0.3f), Turned, new Vector3(0f, 0f, 2f));
        Engine.RunFor(0.1f);
        Assert.True(Vector3.Distance(right.transform.position, handBefore) > 0.2f);
        Assert.True(Vector3.Distance(right.transform.position - handBefore, cartridge.transform.position - heldBefore) < 1e-4f);

        // Opened while swinging, it flies off at 1.5 times the controller's speed, in the rig's scale,
        // and falls to the floor.
        Engine.VRControls["RHandTrigger"] = 0f;
        Engine.Frame();
        Assert.Null(right.GrabbedObject);
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        Vector3 thrown = PlayerVRSetup.PlayerRig.TransformVector(new Vector3(0f, 0f, 3f));
        Assert.True(Vector3.Distance(new Vector3(thrown.x, 0f, thrown.z), new Vector3(body.velocity.x, 0f, body.velocity.z)) < 1e-4f);
        Assert.Equal(0f, animator.GetFloat("Flex"));
        Assert.True(networkHand.enabled);
        Engine.RunFor(1f);
        Assert.InRange(cartridge.GetComponent<Collider>().bounds.min.y, -0.01f, 0.01f);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    // Pointed at with a hand, a cartridge on the floor 2 m away is selected; only the hand that last
    // pointed pulls it in with its grip, and the pull ends with it in the hand, where it then stays.
    [Fact]
    public void DistanceGrabPullsThePointedObjectIntoTheLastPointingHand()
    {
        VRScene.Start("Oculus");
        HandGrabber left = HandGrabber.HandGrabbers[(int)HandType.Left], right = HandGrabber.HandGrabbers[(int)HandType.Right];
        VRScene.Pose("L", new Vector3(-0.2f, 1f, 0.3f), Turned);
        VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), Turned);
        Engine.Frame();
        Vector3 hand = right.transform.position, onFloor = new Vector3(hand.x, 0.01f, hand.z + 1.75f);
        GameObject cartridge = VRScene.Grabbable("Cartridge", onFloor);
        Vector3 toIt = onFloor - hand;
        VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), new Vector3(Mathf.Atan2(-toIt.y, toIt.z) * 180f / Mathf.PI, 0f, 0f));
        Engine.VRControls["RIndexTrigger"] = 0.3f;
        Engine.RunFor(0.1f);
        Assert.Same(cartridge, SelectableManager.SelectedObject);

        Engine.VRControls["LHandTrigger"] = 1f;
        Engine.RunFor(0.1f);
        Assert.Null(left.GrabbedObject);
        Assert.Equal(onFloor, cartridge.transform.position);

        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        Assert.Same(cartridge, right.GrabbedObject.gameObject);
        Engine.RunFor(0.4f);
        Assert.True(Vector3.Distance(right.transform.position, cartridge.transform.position) < 1e-4f);
    }

    // The right index finger's tip, while the hand points, flicks a light switch up (on); a push that
    // resets a console is in PlayTests.
    [Fact]
    public void AFingerFlickTurnsALightSwitchOn()
    {
        VRScene.Start("Oculus");
        RoomThingsTests.Fan fan = RoomThingsTests.BuildFan();

        VRScene.Touch("R", fan.lightSwitch.transform.position + new Vector3(0f, -0.03f, 0f), new Vector3(0f, 0.06f, 0f));
        Assert.True(fan.controller.LightEnabled);
    }
}

// Test-only scene building for the VR jobs: the game in VR, and the parts of the VR rig that the
// scene holds and the start does not build.
static class VRScene
{
    // Starts the game as GameTest.Start does, with a headset (and its controllers) plugged in.
    // scene: builds what the scene holds besides the start's objects, before the first frame.
    public static void Start(string device, string controllers = null, Dictionary<string, float> pad = null, Action scene = null)
    {
        Program.Setup(() => { Engine.VRDevice = device; Engine.VRControllers = controllers; Engine.Pad = pad; });
        GameTest.RegisterRoom();
        scene?.Invoke();
        Engine.RunFor(0.5f);
    }

    // Touches a point of the room with the pointing hand's fingertip, then moves the tip on by `then`.
    public static void Touch(string hand, Vector3 point, Vector3 then)
    {
        Engine.VRControls[hand + "IndexTrigger"] = 0.3f;
        Transform grabber = HandGrabber.HandGrabbers[hand == "L" ? 0 : 1].transform, tip = grabber.Find("Model/IndexTip");
        Reach(hand, PlayerVRSetup.PlayerRig.TransformPoint(new Vector3(0f, 1f, 0.3f)));
        Engine.RunFor(0.05f);
        Vector3 reach = tip.position - grabber.position;
        Reach(hand, point - reach);
        Engine.RunFor(0.05f);
        Reach(hand, point + then - reach);
        Engine.RunFor(0.05f);
    }

    // Holds a controller at a place in tracking space, turned so that its hand points at a point of
    // the room, the index finger off the trigger as a pointing hand is.
    public static void PointAt(string hand, Vector3 position, Vector3 target)
    {
        Vector3 start = new Vector3(0f, 10f, 0f); // any rotation but none, which the hand reads as no pose
        Pose(hand, position, start);
        Engine.Frame();
        // The controller turns on by the rotation that takes the hand's forward (with its grip's
        // offset) to the point, seen in the rig.
        Transform grabber = HandGrabber.HandGrabbers[hand == "L" ? 0 : 1].transform;
        Quaternion rig = PlayerVRSetup.PlayerRig.rotation, turn = Quaternion.FromToRotation(grabber.forward, target - grabber.position);
        Pose(hand, position, (Quaternion.Inverse(rig) * turn * rig * Quaternion.Euler(start)).eulerAngles);
        Engine.VRControls[hand + "IndexTrigger"] = 0.3f;
        Engine.RunFor(0.1f);
    }

    // The animator that the local player's network hand syncs for the given hand.
    public static FlexNetworkAnimator NetworkHandAnimator(HandType side)
    {
        foreach (NetworkHandController hand in NetworkPlayer.Instance.GetComponents<NetworkHandController>())
        {
            FieldInfo Field(string name) => typeof(NetworkHandController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if ((HandType)Field("handType").GetValue(hand) == side)
                return (FlexNetworkAnimator)Field("networkAnimator").GetValue(hand);
        }
        return null;
    }

    // A grabbable prop: a body with a box and a renderer.
    public static GameObject Grabbable(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<Rigidbody>().useGravity = true;
        go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.02f, 0.1f);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.AddComponent<Selectable>();
        go.AddComponent<NetworkIdentity>();
        return Spawn(go);
    }

    // Holds a controller where its hand reaches the given point of the room.
    public static void Reach(string hand, Vector3 point) => Pose(hand, PlayerVRSetup.PlayerRig.InverseTransformPoint(point), new Vector3(20f, 0f, 0f));

    // Where a controller is in tracking space, how it is turned and how fast it moves.
    public static void Pose(string hand, Vector3 position, Vector3 euler, Vector3 velocity = default)
    {
        foreach (var (name, v) in new[] { ("Position", position), ("Rotation", euler), ("Velocity", velocity) })
        {
            Engine.VRControls[hand + name + "X"] = v.x;
            Engine.VRControls[hand + name + "Y"] = v.y;
            Engine.VRControls[hand + name + "Z"] = v.z;
        }
    }
}
