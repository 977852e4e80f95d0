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
        HandGrabber[] hands = null;
        VRScene.Start("Oculus", scene: () => hands = VRScene.BuildHands());
        HandGrabber right = hands[(int)HandType.Right];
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

        // An object in the hand's grab volume (the physics stand-in reports it) is held by the grip.
        GameObject cartridge = VRScene.Grabbable("Cartridge", right.transform.position + new Vector3(0f, 0f, 0.05f));
        Rigidbody body = cartridge.GetComponent<Rigidbody>();
        Engine.Frame();
        right.SendMessage("OnTriggerEnter", cartridge.GetComponent<Collider>());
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

        // Opened while swinging, it flies off at 1.5 times the controller's speed, in the rig's scale.
        Engine.VRControls["RHandTrigger"] = 0f;
        Engine.RunFor(0.1f);
        Assert.Null(right.GrabbedObject);
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        Vector3 thrown = PlayerVRSetup.PlayerRig.TransformVector(new Vector3(0f, 0f, 3f));
        Assert.True(Vector3.Distance(new Vector3(thrown.x, 0f, thrown.z), new Vector3(body.velocity.x, 0f, body.velocity.z)) < 1e-4f);
        Assert.Equal(0f, animator.GetFloat("Flex"));
        Assert.True(networkHand.enabled);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    // Only the hand that last pointed pulls the selected object in with its grip; the pull ends with the
    // object in the hand, where it then stays.
    [Fact]
    public void DistanceGrabPullsTheSelectedObjectIntoTheLastPointingHand()
    {
        HandGrabber[] hands = null;
        VRScene.Start("Oculus", scene: () => hands = VRScene.BuildHands());
        HandGrabber left = hands[(int)HandType.Left], right = hands[(int)HandType.Right];
        VRScene.Pose("L", new Vector3(-0.2f, 1f, 0.3f), Turned);
        VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), Turned);
        GameObject cartridge = VRScene.Grabbable("Cartridge", new Vector3(0f, 0.01f, 3f));
        Engine.VRControls["RIndexTrigger"] = 0.3f;
        Engine.RunFor(0.1f);
        Engine.VRControls["RIndexTrigger"] = 0f;
        Engine.Frame();
        // The pointer's ray found it (raycasts are the test's to make).
        SelectableManager.SelectedObject = cartridge;

        Engine.VRControls["LHandTrigger"] = 1f;
        Engine.RunFor(0.1f);
        Assert.Null(left.GrabbedObject);
        Assert.Equal(new Vector3(0f, 0.01f, 3f), cartridge.transform.position);

        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.Frame();
        Assert.Same(cartridge, right.GrabbedObject.gameObject);
        Engine.RunFor(0.4f);
        Assert.True(Vector3.Distance(right.transform.position, cartridge.transform.position) < 1e-4f);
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

    // The two hands of the VR rig (on Oculus an OVRCameraRig): each a kinematic body with its grab volume, a
    // grip point, the hand model with its animator and fist collider, its grabber, controller and
    // pointer; under a container that takes the player's scale.
    public static HandGrabber[] BuildHands()
    {
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
            PlayerVRSetup.PlayerRig.gameObject.AddComponent<OVRCameraRig>();
        var container = new GameObject("Hands");
        var grabbers = new HandGrabber[2];
        foreach (HandType side in new[] { HandType.Left, HandType.Right })
        {
            var hand = new GameObject(side + "Hand");
            hand.SetActive(false);
            hand.transform.SetParent(container.transform, false);
            hand.AddComponent<Rigidbody>().isKinematic = true;
            var volume = hand.AddComponent<SphereCollider>();
            volume.isTrigger = true;
            volume.radius = 0.1f;
            var model = Child(hand, "Model", typeof(Animator));
            Child(model, "Fist", typeof(SphereCollider));
            grabbers[(int)side] = Set(hand.AddComponent<HandGrabber>(), ("handType", side), ("gripTransform", Child(hand, "Grip").transform),
                ("meshContainer", model), ("colliderLayerMask", (LayerMask)(-1)), ("grabVolumes", new Collider[] { volume }));
            Set(hand.AddComponent<HandController>(), ("handType", side));
            Set(hand.AddComponent<HandPointer>(), ("handType", side));
            hand.SetActive(true);
        }
        return grabbers;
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
