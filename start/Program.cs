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
    public static void Setup()
    {
        Engine.Reset();
        RegisterPrefabs();
        Engine.Boot(BuildMainScene, typeof(GameManager).Assembly);
    }

    static void RegisterPrefabs()
    {
        GameObject player = Engine.RegisterPrefab("Prefabs/NetworkPlayer", go =>
        {
            go.AddComponent<NetworkIdentity>();
            var head = Mesh(go, "Head", "HandFresnel").transform;
            Mesh(go, "Hands", "HandFresnelOccluded");
            var menu = Mesh(go, "RemoteMenu", "RemoteMenu").gameObject;
            menu.SetActive(false);
            var lightGun = Child(go, "LightGun");
            lightGun.SetActive(false);
            Set(go.AddComponent<NetworkPlayer>(), ("head", head), ("remoteMenu", menu.transform), ("nameTag", Mesh(go, "NameTag", "NameTag")), ("lightGun", lightGun.transform));
        });
        Engine.RegisterPrefab("Prefabs/NetworkCable", go => { go.AddComponent<NetworkIdentity>(); go.AddComponent<LineRenderer>(); go.AddComponent<NetworkCable>(); });
        Engine.RegisterPrefab("Prefabs/NetworkManager", go =>
        {
            var transport = go.AddComponent<LiteNetLib4MirrorTransport>();
            transport.port = 4700;
            var manager = go.AddComponent<NetworkManager>();
            manager.playerPrefab = player;
        });
        Engine.RegisterPrefab("[Graphy Default]", null);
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
        var player = Root("Player", typeof(PlayerVRSetup));
        var gun = Child(player, "Lightgun");
        Set(gun.AddComponent<LightgunController>(), ("gunMesh", Child(gun, "GunMesh").transform), ("triggerMesh", Child(gun, "Trigger").transform),
            ("spinHinge", Child(gun, "SpinHinge", typeof(Rigidbody), typeof(HingeJoint)).GetComponent<HingeJoint>()),
            ("spinFixedJoint", Child(gun, "SpinFixed", typeof(Rigidbody)).GetComponent<Rigidbody>()));
        Root("XInput", typeof(XInput));
        var probe = Root("ReflectionProbe", typeof(ReflectionProbe));
        Set(probe.AddComponent<ReflectionProbeManager>(), ("reflectionProbe", probe.GetComponent<ReflectionProbe>()));
        Root("LevelSerializer", typeof(LevelSerializer));
        Root("GamesManager", typeof(GamesManager));
        Root("GameManager", typeof(GameManager));
        foreach (GameObject root in roots) root.SetActive(true);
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
    static void Set(object target, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
        {
            var info = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            info.SetValue(target, value);
        }
    }

    public static int Main(string[] args)
    {
        Setup();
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
                if (holding) { Engine.PressKeys(new KeyCode[0]); holding = false; }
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

    // A line holds keys joined by '+' for the seconds that follow them (one frame if none), or waits
    // for a bare number of seconds.
    static float Apply(string line, ref bool holding)
    {
        string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return 0f;
        if (float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float wait)) return wait;
        var keys = new List<KeyCode>();
        foreach (string name in parts[0].Split('+'))
        {
            if (Enum.TryParse(name, true, out KeyCode key)) keys.Add(key);
            else Console.Error.WriteLine("Unknown key: " + name);
        }
        Engine.PressKeys(keys);
        holding = true;
        return parts.Length > 1 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float hold) ? hold : FrameTime;
    }
}
