// The stand-in engine's driver (not a Unity name): boots, runs frames, feeds input and registers prefabs and scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static partial class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly HashSet<Behaviour> enabledCalled = new HashSet<Behaviour>();
        static readonly List<(UnityEngine.Object obj, float time)> pendingDestroy = new List<(UnityEngine.Object, float)>();
        internal static readonly Dictionary<string, UnityEngine.Object> prefabs = new Dictionary<string, UnityEngine.Object>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static float fixedAccumulator;
        static bool inFrame;

        // Actions run once at the end of every frame (the network stand-in's SyncVar check).
        public static event Action FrameEnded;
        // Raised when the engine is reset, before objects are cleared: stand-ins with static state clear it here.
        public static event Action Resetting;
        public static bool BuildingAssets { get; private set; }
        public static bool QuitRequested { get; internal set; }

        // Starts the game as the player does: the BeforeSceneLoad methods, the main scene (kept as the
        // scene "Main" so that it can be loaded again), then the AfterSceneLoad methods. Call Reset and
        // register the prefabs first.
        public static void Boot(Action buildMainScene, params Assembly[] assemblies)
        {
            foreach (Assembly a in assemblies) ReloadStatics(a);
            var methods = assemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.a != null).OrderBy(p => p.m.DeclaringType.FullName, StringComparer.Ordinal).ToList();
            foreach (var p in methods.Where(p => p.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) p.m.Invoke(null, null);
            if (buildMainScene != null) { scenes[SceneManager.GetActiveScene().name] = buildMainScene; buildMainScene(); }
            foreach (var p in methods.Where(p => p.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) p.m.Invoke(null, null);
        }

        // Puts the static fields back to the values they had before the first boot, as Unity's domain
        // reload does on each start; collections get their first contents back.
        static readonly Dictionary<FieldInfo, object> firstValues = new Dictionary<FieldInfo, object>();
        static readonly HashSet<Assembly> reloaded = new HashSet<Assembly>();
        static void ReloadStatics(Assembly assembly)
        {
            bool first = reloaded.Add(assembly);
            foreach (Type t in assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral))
                {
                    if (first) { firstValues[f] = Copy(f.GetValue(null)); continue; }
                    object initial = firstValues[f], current = f.GetValue(null);
                    if (!f.IsInitOnly) f.SetValue(null, Copy(initial));
                    else if (current is Array array) Array.Copy((Array)initial, array, array.Length);
                    else if (current is System.Collections.IEnumerable && !(current is string) && initial != null)
                    {
                        current.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(current, null);
                        MethodInfo add = current.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == (current is System.Collections.IDictionary ? 2 : 1));
                        foreach (object item in (System.Collections.IEnumerable)initial)
                            add?.Invoke(current, current is System.Collections.IDictionary ? new[] { item.GetType().GetProperty("Key").GetValue(item), item.GetType().GetProperty("Value").GetValue(item) } : new[] { item });
                    }
                }
        }
        static object Copy(object value)
        {
            if (value is Array a) return a.Clone();
            Type t = value?.GetType();
            if (t != null && t.IsGenericType && t.Namespace == "System.Collections.Generic") return Activator.CreateInstance(t, value);
            return value;
        }

        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject go in objects.ToArray()) if (go) go.DestroyNow();
            objects.Clear(); behaviours.Clear(); awoken.Clear(); started.Clear(); enabledCalled.Clear(); pendingDestroy.Clear();
            prefabs.Clear(); scenes.Clear(); FrameEnded = null; QuitRequested = inFrame = false; fixedAccumulator = 0;
            Time.Reset(); Input.Reset(); SceneManager.Reset();
            Pad = null; VRDevice = VRControllers = null; VRControls.Clear(); frameVRControls.Clear(); lastVRControls.Clear();
            SpoutSenders.Clear();
            ResetPhysics(); ResetRendering();
        }

        // The parts of a frame that other files of the driver fill in: the physics step after each
        // FixedUpdate, the cameras after LateUpdate, then IMGUI; and their resets.
        static partial void StepPhysics();
        static partial void Render();
        static partial void DrawGUI();
        static partial void ResetPhysics();
        static partial void ResetRendering();

        // Builds objects that are assets (prefabs): they get no messages and are not found in the scene.
        public static T BuildAsset<T>(Func<T> build)
        {
            bool was = BuildingAssets;
            BuildingAssets = true;
            try { return build(); } finally { BuildingAssets = was; }
        }
        public static GameObject RegisterPrefab(string path, Action<GameObject> setup)
        {
            GameObject go = BuildAsset(() => { var g = new GameObject(path.Split('/').Last()); setup?.Invoke(g); return g; });
            prefabs[path] = go;
            return go;
        }
        // Registers a data asset that is not a GameObject (curves, a database…) at its Resources path.
        public static T RegisterAsset<T>(string path, T asset) where T : UnityEngine.Object
        {
            prefabs[path] = asset;
            return asset;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void PressKeys(IEnumerable<KeyCode> keys) => Input.SetHeld(keys);

        // Devices: none is connected unless a test sets it; Reset disconnects them all.
        // Pad: the XInput pad in slot One (null: none) – its held buttons (1) and axes by XInputDotNetPure's
        // names: A, B, X, Y, Start, Back, Guide, LeftShoulder, RightShoulder, LeftStick, RightStick,
        // DPadUp/Down/Left/Right; LeftTrigger, RightTrigger (0 to 1), LeftStickX/Y, RightStickX/Y (-1 to 1).
        public static Dictionary<string, float> Pad;
        // VRDevice: the headset XR has loaded, "Oculus" or "OpenVR" (null: none). VRControllers: the type that
        // SteamVR reports for both controllers ("knuckles", "vive_controller", …; null: none tracked).
        public static string VRDevice, VRControllers;
        // The controllers in the player's hands by the Touch names, read by OVRInput and SteamVR alike (for a
        // wand: B and Y are the menu buttons, the thumbstick is the touchpad): buttons A, B, X, Y, Start,
        // LThumbstick, RThumbstick, LSystem, RSystem (1: pressed); axes LIndexTrigger, RIndexTrigger,
        // LHandTrigger, RHandTrigger (0 to 1), LThumbstickX/Y, RThumbstickX/Y (-1 to 1); per hand (L, R) the
        // pose in tracking space: PositionX/Y/Z, RotationX/Y/Z (Euler degrees), VelocityX/Y/Z, AngularVelocityX/Y/Z.
        public static readonly Dictionary<string, float> VRControls = new Dictionary<string, float>();
        // VRControls as the runtime samples them at the start of this frame and of the last one (for
        // presses that begin or end); the stand-ins read these.
        internal static readonly Dictionary<string, float> frameVRControls = new Dictionary<string, float>(), lastVRControls = new Dictionary<string, float>();
        static void Copy(Dictionary<string, float> from, Dictionary<string, float> to) { to.Clear(); foreach (var c in from) to[c.Key] = c.Value; }
        internal static float Read(Dictionary<string, float> controls, string name) => controls != null && name != null && controls.TryGetValue(name, out float v) ? v : 0f;

        // The Spout senders that share a picture, by name, with the picture (none unless a test shares one).
        public static readonly Dictionary<string, Texture2D> SpoutSenders = new Dictionary<string, Texture2D>();

        // Sets an input axis ("Mouse X", "Mouse ScrollWheel", …) until it is set again.
        public static void SetAxis(string name, float value) => Input.axes[name] = value;

        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds;
            while (!QuitRequested && Time.unscaledTime < end - 1e-4f) Frame(deltaTime);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            inFrame = true;
            Time.Advance(deltaTime);
            Copy(frameVRControls, lastVRControls); Copy(VRControls, frameVRControls);
            foreach (MonoBehaviour mb in Live()) if (!started.Contains(mb)) { started.Add(mb); Messages.Send(mb, "Start", null); }
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "FixedUpdate", null);
                StepPhysics();
                foreach (MonoBehaviour mb in Live()) CoroutineRunner.Step(mb, CoroutineRunner.Phase.Fixed);
            }
            foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "Update", null);
            foreach (MonoBehaviour mb in Live()) InvokeEntry.Step(mb);
            foreach (MonoBehaviour mb in Live()) CoroutineRunner.Step(mb, CoroutineRunner.Phase.Update);
            foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "LateUpdate", null);
            Render();
            DrawGUI();
            foreach (MonoBehaviour mb in Live()) CoroutineRunner.Step(mb, CoroutineRunner.Phase.EndOfFrame);
            FrameEnded?.Invoke();
            FlushDestroy();
            // On quitting, the scene's objects are destroyed (OnDisable, OnDestroy) once the frame is done.
            if (QuitRequested) UnloadSceneObjects(_ => true);
            inFrame = false;
            Input.EndFrame();
            SceneManager.FinishLoads();
        }

        static IEnumerable<MonoBehaviour> Live() => behaviours.ToArray().Where(mb => !mb.destroyed && mb.isActiveAndEnabled && awoken.Contains(mb));

        public static void Quit()
        {
            if (QuitRequested) return;
            foreach (MonoBehaviour mb in behaviours.ToArray().Where(m => !m.destroyed && m.isActiveAndEnabled)) Messages.Send(mb, "OnApplicationQuit", null);
            QuitRequested = true;
            if (!inFrame) UnloadSceneObjects(_ => true);
        }

        internal static IEnumerable<GameObject> SceneObjects() => objects.ToArray().Where(g => !g.destroyed);
        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Unregister(GameObject go) => objects.Remove(go);

        internal static void ScheduleDestroy(UnityEngine.Object obj, float t)
        {
            if (obj is GameObject g && g.isAsset || obj is Component c && c.gameObject.isAsset) { obj.DestroyNow(); return; }
            if (!pendingDestroy.Any(p => ReferenceEquals(p.obj, obj))) pendingDestroy.Add((obj, Time.time + t));
        }
        static void FlushDestroy()
        {
            foreach (var p in pendingDestroy.ToArray())
                if (p.time <= Time.time + 1e-6f) { pendingDestroy.Remove(p); p.obj.DestroyNow(); }
        }

        // A component joins a live object: Awake and OnEnable now when its object is active.
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(c);
        }
        static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (awoken.Add(mb)) Messages.Send(mb, "Awake", null);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && enabledCalled.Add(mb)) Messages.Send(mb, "OnEnable", null);
        }
        static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb && enabledCalled.Remove(mb))
            {
                foreach (var r in mb.coroutines.ToArray()) r.Stop();
                Messages.Send(mb, "OnDisable", null);
            }
        }

        // Adds every component of a newly built or copied hierarchy to the live set, then wakes them.
        internal static void Adopt(GameObject root)
        {
            var all = new List<Component>();
            Collect(root, all);
            foreach (Component c in all) if (c is MonoBehaviour mb) behaviours.Add(mb);
            foreach (Component c in all) if (c.gameObject.activeInHierarchy) Activate(c);
        }
        static void Collect(GameObject go, List<Component> list)
        {
            list.AddRange(go.components);
            foreach (Transform t in go.transform.children.ToArray()) Collect(t.gameObject, list);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            var all = new List<Component>();
            Collect(go, all);
            foreach (Component c in all)
            {
                if (nowActive) { if (c.gameObject.activeInHierarchy) Activate(c); }
                else Deactivate(c);
            }
        }
        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) Activate(b); else Deactivate(b);
        }
        internal static void ComponentDestroyed(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            Deactivate(c);
            if (c is MonoBehaviour mb)
            {
                if (awoken.Contains(mb)) Messages.Send(mb, "OnDestroy", null);
                mb.invokes.Clear();
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        internal static void UnloadSceneObjects(Func<GameObject, bool> which)
        {
            foreach (GameObject go in objects.ToArray().Where(g => g.transform.parent == null && which(g))) go.DestroyNow();
        }
    }
}
