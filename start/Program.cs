// The start: does what the engine host does for the game – boots the stand-in engine, registers the
// prefabs that the game loads by Resources path, builds the main scene's root objects and runs frames
// until Application.Quit, with keys read from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Mirror;
using Mirror.LiteNetLib4Mirror;
using StandIn;
using UnityEngine;

public static class Program
{
    const float FrameTime = 1f / 60f;

    // Builds the game as the engine loads it; the start and the tests both begin here.
    // devices: what is plugged in at launch (a headset, controllers, a pad), set after the reset has
    // disconnected everything.
    public static void Setup(Action devices = null)
    {
        Engine.Reset();
        devices?.Invoke();
        RegisterPrefabs();
        Engine.Boot(BuildMainScene, typeof(GameManager).Assembly);
    }

    static void RegisterPrefabs()
    {
        GameObject player = Engine.RegisterPrefab("Prefabs/NetworkPlayer", go =>
        {
            go.AddComponent<NetworkIdentity>();
            var head = Mesh(go, "Head", "HandFresnel").transform;
            var hands = Mesh(go, "Hands", "HandFresnelOccluded").gameObject;
            // The VR hands as the other players see them: each hand's model and light gun, the colliders
            // that push things on the server, and the components that sync their poses and the animator
            // (the owner's own hand drives them); the head's pose is synced too.
            foreach (HandType side in new[] { HandType.Left, HandType.Right })
            {
                var hand = Child(hands, side + "Hand");
                var model = Child(hand, "Model", typeof(Animator));
                var gun = Child(hand, "LightGun");
                gun.SetActive(false);
                var animator = go.AddComponent<FlexNetworkAnimator>();
                animator.animator = model.GetComponent<Animator>();
                var flex = go.AddComponent<FlexNetworkTransform>();
                flex.TargetTransform = model.transform;
                var gunFlex = go.AddComponent<FlexNetworkTransform>();
                gunFlex.TargetTransform = gun.transform;
                // The hand's colliders, moved to it on the server: off until the hand collides, a hand's size.
                var colliders = Child(go, side + "HandColliders", typeof(Rigidbody), typeof(SphereCollider));
                colliders.GetComponent<Rigidbody>().isKinematic = true;
                var sphere = colliders.GetComponent<SphereCollider>();
                sphere.radius = 0.05f;
                sphere.enabled = false;
                Set(go.AddComponent<NetworkHandController>(), ("handType", side), ("hand", hand.transform), ("collidersRigidbody", colliders.GetComponent<Rigidbody>()),
                    ("networkAnimator", animator), ("flex", flex), ("lightGunFlex", gunFlex));
            }
            go.AddComponent<FlexNetworkTransform>().TargetTransform = head;
            var menu = Mesh(go, "RemoteMenu", "RemoteMenu").gameObject;
            menu.SetActive(false);
            var lightGun = Child(go, "LightGun");
            lightGun.SetActive(false);
            Set(go.AddComponent<NetworkPlayer>(), ("head", head), ("remoteMenu", menu.transform), ("nameTag", Mesh(go, "NameTag", "NameTag")), ("lightGun", lightGun.transform));
        });
        // A cable being plugged as the other players see it: a curve between its two ends, whose poses
        // the owner syncs.
        Engine.RegisterPrefab("Prefabs/NetworkCable", go =>
        {
            go.AddComponent<NetworkIdentity>();
            var line = go.AddComponent<LineRenderer>();
            line.positionCount = 32;
            Transform start = Child(go, "Start").transform, end = Child(go, "End").transform;
            go.AddComponent<FlexNetworkTransform>().TargetTransform = start;
            go.AddComponent<FlexNetworkTransform>().TargetTransform = end;
            Set(go.AddComponent<NetworkCable>(), ("lineRenderer", line), ("start", start), ("end", end));
        });
        // A cable: the rope along its path, with the cursor that sets its length and its drawn mesh;
        // the container is the solver that holds every cable.
        Engine.RegisterPrefab("Cable", go =>
        {
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Obi.ObiCurve>();
            go.AddComponent<Obi.ObiRope>();
            go.AddComponent<Obi.ObiRopeCursor>();
            go.AddComponent<Obi.ObiRopeExtrudedRenderer>();
            go.AddComponent<Cable>();
        });
        Engine.RegisterPrefab("CableContainer", go => go.AddComponent<Obi.ObiSolver>());
        // A cable's end: grabbable, kinematic while in its socket, its capsule the part the hand takes,
        // and the guide line drawn to the plug it is about to join; the hints show where it fits.
        Engine.RegisterPrefab("CablePlug", go =>
        {
            go.layer = LayerMask.NameToLayer("CablePlug"); // meets only other plugs
            go.AddComponent<Rigidbody>().isKinematic = true;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = 0.005f;
            capsule.height = 0.03f;
            capsule.direction = 2;
            // The reach within which it meets another plug.
            var reach = go.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.radius = 0.02f;
            go.AddComponent<LineRenderer>();
            go.AddComponent<Selectable>();
            go.AddComponent<CablePlug>();
        });
        Engine.RegisterPrefab("PlugHintMale", go => go.AddComponent<MeshRenderer>());
        Engine.RegisterPrefab("PlugHintFemale", go => go.AddComponent<MeshRenderer>());
        Engine.RegisterPrefab("Prefabs/NetworkManager", go =>
        {
            var transport = go.AddComponent<LiteNetLib4MirrorTransport>();
            transport.port = 4700;
            var manager = go.AddComponent<NetworkManager>();
            manager.playerPrefab = player;
            go.AddComponent<NewNetworkManagerHUD>();
        });
        Engine.RegisterPrefab("[Graphy Default]", null);
        // A TV's lights in front of and behind its screen; the bezel light's range follows the TV's size,
        // and its helper (the editor's marker) goes at start.
        Engine.RegisterPrefab("Prefabs/screen_light", go => go.AddComponent<Light>());
        Engine.RegisterPrefab("Prefabs/bezel_light", go => Set(go.AddComponent<BezelLight>(), ("light", go.AddComponent<Light>()), ("helper", Child(go, "Helper"))));
        // Draws a TV's volume overlay: a camera on the hidden container with the volume digits and bar,
        // disabled, as it renders only when asked.
        Engine.RegisterPrefab("Prefabs/ScreenOverlayRenderer", go =>
        {
            var container = Child(go, "Container");
            container.SetActive(false);
            UnityEngine.UI.Text Text(string name) => Child(container, name, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
            var camera = Child(go, "Camera", typeof(Camera)).GetComponent<Camera>();
            camera.enabled = false;
            Set(go.AddComponent<ScreenOverlayRenderer>(), ("camera", camera), ("container", container),
                ("volumeTextLeft", Text("VolumeLeft")), ("volumeTextRight", Text("VolumeRight")), ("volumeBarLeft", Text("VolumeBar")));
        });
    }

    // The main scene's root objects that the boot path looks up. They are built inactive and woken
    // together once their fields are set, as a loaded scene is.
    static void BuildMainScene()
    {
        var roots = new List<GameObject>();
        GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type t in components) go.AddComponent(t);
            roots.Add(go);
            return go;
        }
        var player = Root("Player", typeof(PlayerVRSetup), typeof(Rigidbody));
        // The player's body keeps its height (PlayerController eases its vertical speed to nought)
        // and stays upright; so does the ghost that follows the head over the floor.
        var ghost = Root("PlayerGhost", typeof(Rigidbody)).GetComponent<Rigidbody>();
        foreach (Rigidbody body in new[] { player.GetComponent<Rigidbody>(), ghost }) { body.useGravity = false; body.freezeRotation = true; }
        var eyes = Child(player, "HeightContainer");
        // On the desktop the container holds the eye height; in VR the headset gives it.
        eyes.transform.localPosition = new Vector3(0f, PlayerVRSetup.VREnabled ? 0f : 1.5f, 0f);
        // The rig of the headset in use (or the desktop's) with its camera, which points at, carries
        // and outlines what the view rests on (things, not a screen's light gun collider or a plug:
        // the plug is reached through its owner), and shows the crosshairs.
        PlayerVRSetup.VRSDK mode = PlayerVRSetup.VRMode;
        var rig = Child(eyes, mode == PlayerVRSetup.VRSDK.None ? "DesktopRig" : mode + "Rig");
        if (mode == PlayerVRSetup.VRSDK.Oculus) rig.AddComponent<OVRCameraRig>();
        var camera = Child(rig, "PlayerCamera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.AddComponent<SelectableManager>();
        Set(camera.AddComponent<CameraPointer>(), ("crosshair2D", Child(camera, "Crosshair2D")), ("crosshair3D", Child(camera, "Crosshair3D", typeof(SpriteRenderer))),
            ("mask", (LayerMask)(Physics.DefaultRaycastLayers & ~LayerMask.GetMask("Bezel", "CablePlug"))), ("triggerMask", (LayerMask)0));
        Set(camera.AddComponent<ObjectGrabber>(), ("hand", Child(camera, "Hand").transform));
        // The view's fade: a quad just in front of the camera.
        var fade = Mesh(camera, "Fade", "Fade");
        fade.transform.localPosition = new Vector3(0f, 0f, 0.05f);
        Set(camera.AddComponent<ScreenFader>(), ("fadeRenderer", fade));
        Set(player.GetComponent<PlayerVRSetup>(), ("heightContainer", eyes.transform),
            (mode == PlayerVRSetup.VRSDK.None ? "desktopRig" : mode == PlayerVRSetup.VRSDK.Oculus ? "oculusRig" : "openVRRig", rig));
        Set(player.AddComponent<PlayerController>(), ("ghost", ghost), ("body", Child(player, "Body").transform));
        // The desktop light gun aims where the view looks.
        Lightgun(camera, null, new Transform[0]);
        if (mode != PlayerVRSetup.VRSDK.None)
        {
            // The VR hands, under a container that takes the player's scale: each a kinematic body
            // with its grab volume (ignored by the pointers' rays), grip point and model with the fist
            // that pushes things, and its grabber, controller and pointer.
            var hands = Root("Hands");
            foreach (HandType side in new[] { HandType.Left, HandType.Right })
            {
                var hand = Child(hands, side + "Hand", typeof(Rigidbody));
                hand.layer = LayerMask.NameToLayer("Ignore Raycast");
                hand.GetComponent<Rigidbody>().isKinematic = true;
                var volume = hand.AddComponent<SphereCollider>();
                volume.isTrigger = true;
                volume.radius = 0.1f;
                var model = Child(hand, "Model", typeof(Animator));
                Child(model, "Fist", typeof(SphereCollider)).GetComponent<SphereCollider>().radius = 0.04f;
                Set(hand.AddComponent<HandGrabber>(), ("handType", side), ("gripTransform", Child(hand, "Grip").transform), ("meshContainer", model),
                    ("colliderLayerMask", (LayerMask)~0), ("grabVolumes", new Collider[] { volume }));
                // Its light gun, which hides the hand's mesh while it is shown.
                Lightgun(hand, Set(hand.AddComponent<HandController>(), ("handType", side)), new[] { Mesh(model, "HandMesh", "Hand").transform });
                Set(hand.AddComponent<HandPointer>(), ("handType", side));
                // Its stick's teleporter, and the gestures of its pointing index finger's tip.
                Set(hand.AddComponent<HandTeleporter>(), ("handType", side));
                var tip = Child(model, "IndexTip");
                tip.transform.localPosition = new Vector3(0f, 0f, 0.1f);
                Set(hand.AddComponent<FingerGestureSender>(), ("handType", side), ("fingertip", tip.transform));
            }
        }
        Root("XInput", typeof(XInput));
        Root("SteamTouchTester", typeof(SteamTouchTester));
        // The spawner that clients ask to spawn and destroy networked objects: a networked scene
        // object, woken when Mirror spawns it.
        var spawner = new GameObject("NetworkSpawner");
        spawner.SetActive(false);
        spawner.AddComponent<NetworkIdentity>();
        spawner.AddComponent<NetworkSpawner>();
        var probe = Root("ReflectionProbe", typeof(ReflectionProbe));
        Set(probe.AddComponent<ReflectionProbeManager>(), ("reflectionProbe", probe.GetComponent<ReflectionProbe>()));
        Root("LevelSerializer", typeof(LevelSerializer));
        Root("GamesManager", typeof(GamesManager));
        Root("GameManager", typeof(GameManager));
        foreach (GameObject root in roots) root.SetActive(true);
    }

    // A light gun, shown while a light gun game is controlled: its mesh and trigger under the recoil
    // and spin pivots, and the spin's hinge (solid once it leaves the hand) on its kinematic fixed
    // body, both at the pivot that the gun spins about.
    static void Lightgun(GameObject parent, HandController hand, Transform[] handMeshes)
    {
        var gun = Child(parent, "Lightgun");
        var spin = Child(Child(gun, "Recoil"), "Spin");
        var mesh = Child(spin, "GunMesh");
        mesh.SetActive(false);
        var pivot = Child(spin, "SpinPivot").transform;
        pivot.localPosition = new Vector3(0f, -0.03f, 0f);
        var fixedBody = Child(gun, "SpinFixed", typeof(Rigidbody)).GetComponent<Rigidbody>();
        fixedBody.isKinematic = true;
        var hinge = Child(gun, "SpinHinge", typeof(Rigidbody), typeof(HingeJoint), typeof(SphereCollider)).GetComponent<HingeJoint>();
        hinge.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        var collider = hinge.GetComponent<SphereCollider>();
        collider.isTrigger = true;
        collider.radius = 0.02f;
        fixedBody.transform.localPosition = hinge.transform.localPosition = pivot.localPosition;
        hinge.useLimits = true;
        hinge.connectedBody = fixedBody;
        Set(gun.AddComponent<LightgunController>(), ("handController", hand), ("gunMesh", mesh.transform), ("triggerMesh", Child(mesh, "Trigger").transform), ("handMeshes", handMeshes),
            ("spinPivot", pivot), ("spinHinge", hinge), ("spinFixedJoint", fixedBody));
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A renderer with a blank material of the given name, as the art would have.
    static Renderer Mesh(GameObject parent, string name, string material)
    {
        var renderer = Child(parent, name, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<Renderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = material };
        return renderer;
    }

    // Sets serialized fields as the editor's inspector does.
    static T Set<T>(T target, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
        {
            var info = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            info.SetValue(target, value);
        }
        return target;
    }

    public static int Main(string[] args) => Run(args, null);

    // Runs the game until it quits; scene: registers the scenes that a build holds besides the main one
    // (none here), once the game is set up.
    public static int Run(string[] args, Action scene)
    {
        Setup();
        scene?.Invoke();
        // A port other than the prefab's (a second game hosting on this machine): --port N
        int port = Array.IndexOf(args, "--port");
        if (port >= 0) LiteNetLib4MirrorTransport.Singleton.port = ushort.Parse(args[port + 1]);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        float busyUntil = 0f;
        bool holding = false;
        while (!Engine.QuitRequested)
        {
            if (Time.unscaledTime >= busyUntil - 1e-4f)
            {
                if (holding) { Engine.PressKeys(new KeyCode[0]); heldAxes.ForEach(axis => Engine.SetAxis(axis, 0f)); holding = false; }
                if (lines.TryTake(out string line)) busyUntil = Time.unscaledTime + Apply(line, ref holding);
                else if (lines.IsCompleted) { Application.Quit(); break; }
            }
            var started = DateTime.UtcNow;
            Engine.Frame(FrameTime);
            int left = (int)(FrameTime * 1000 - (DateTime.UtcNow - started).TotalMilliseconds);
            if (left > 0) Thread.Sleep(left);
        }
        return 0;
    }

    // A line holds keys and mouse axes (`Mouse X=2`) joined by '+' for the seconds that follow them
    // (one frame if none), or waits for a bare number of seconds, or presses the netplay panel's button
    // of a quoted text (`"Host"`, `"Kick"#1` the second) or types into the field after that label or
    // button (`"Name:"=Bea`, `"Client"=127.0.0.1`).
    static readonly List<string> heldAxes = new List<string>();
    static float Apply(string line, ref bool holding)
    {
        string[] gui = line.Trim().Split('"', 3);
        if (gui.Length == 3 && gui[0] == "")
        {
            if (gui[2].StartsWith("=")) Engine.TypeGUI(gui[1], gui[2].Substring(1));
            else Engine.PressGUI(gui[1], int.TryParse(gui[2].TrimStart('#'), out int occurrence) ? occurrence : 0);
            return FrameTime;
        }
        string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return 0f;
        if (float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float wait)) return wait;
        float hold = FrameTime;
        bool timed = parts.Length > 1 && float.TryParse(parts[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out hold);
        var keys = new List<KeyCode>();
        heldAxes.Clear();
        foreach (string name in string.Join(" ", parts, 0, timed ? parts.Length - 1 : parts.Length).Split('+'))
        {
            string[] axis = name.Split('=');
            if (axis.Length == 2 && float.TryParse(axis[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) { Engine.SetAxis(axis[0], value); heldAxes.Add(axis[0]); }
            else if (Enum.TryParse(name, true, out KeyCode key)) keys.Add(key);
            else Console.Error.WriteLine("Unknown key: " + name);
        }
        Engine.PressKeys(keys);
        holding = true;
        return timed ? hold : FrameTime;
    }
}
