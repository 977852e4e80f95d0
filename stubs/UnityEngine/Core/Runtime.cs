// Stand-in for UnityEngine's Time, Input, Debug, Application, Screen and Cursor (Unity engine, not available here).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float realtimeSinceStartup => unscaledTime + (float)(clock.Elapsed.TotalSeconds - lastFrameClock);
        static double lastFrameClock;
        internal static float levelLoadTime;

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0; frameCount = 0; timeScale = 1; lastFrameClock = clock.Elapsed.TotalSeconds; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
            lastFrameClock = clock.Elapsed.TotalSeconds;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mousePositionValue;
        public static Vector3 mousePosition => mousePositionValue;
        public static bool anyKeyDown => down.Count > 0;

        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); mousePositionValue = Vector3.zero; }
        // Makes exactly these keys held: the ones newly held are down this frame, the ones let go are up.
        internal static void SetHeld(IEnumerable<KeyCode> keys)
        {
            var next = new HashSet<KeyCode>(keys);
            foreach (KeyCode k in next) if (!held.Contains(k)) down.Add(k);
            foreach (KeyCode k in held) if (!next.Contains(k)) up.Add(k);
            held.Clear(); held.UnionWith(next);
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
        /// <summary>
        /// A key name that does not parse becomes KeyCode.None, so the GetKey methods return false.
        /// Unity throws an ArgumentException for an unknown key name.
        /// </summary>
        static KeyCode Parse(string name) => Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that was never set reads as 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0;
        /// <summary>
        /// Always false here, unlike Unity, which returns true on the frame the button is pressed.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => false;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static event Action<string, LogType> Logged;
        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Logged?.Invoke(text, type);
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// These draw nothing, and Break does not pause, unlike Unity, where the lines show in the
        /// Scene view and Break pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }


    public static class Application
    {
        // The game's folder is the working folder; Unity's data folder sits inside it.
        public static string dataPath => System.IO.Path.Combine(Environment.CurrentDirectory, "Game_Data");
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// A fixed value here, whereas Unity reports the version from the project's player
        /// settings.
        /// </summary>
        public static string version => "1.0";
        public static string unityVersion => "2019.4";
        public static void Quit() => StandIn.Engine.Quit();
        /// <summary>
        /// The exit code is ignored here, unlike Unity, which passes it to the process on exit.
        /// </summary>
        public static void Quit(int exitCode) => StandIn.Engine.Quit();
        /// <summary>
        /// Only logs the address and opens nothing, unlike Unity, which opens it in the system
        /// browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        // The window as the stand-in starts it; reset with the engine.
        static Screen() { StandIn.Engine.Resetting += () => { SetResolution(1920, 1080, FullScreenMode.Windowed); }; }
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// Always reports the window size at 60 Hz here. In windowed mode Unity reports the
        /// desktop's resolution instead.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        /// <summary>
        /// The refresh rate is ignored here.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int refreshRate) => SetResolution(w, h, full);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
