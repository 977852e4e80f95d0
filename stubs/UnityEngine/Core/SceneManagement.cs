// Stand-in for UnityEngine.SceneManagement (Unity engine, not available here): scenes the driver registered load; others log Unity's error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene : IEquatable<Scene>
    {
        internal int handle;
        internal string sceneName;
        public string name => sceneName;
        /// <summary>
        /// The folder is fixed here, whereas Unity gives the scene's real asset path.
        /// </summary>
        public string path => sceneName == null ? "" : "Assets/Scenes/" + sceneName + ".unity";
        public bool isLoaded { get { int h = handle; return h != 0 && SceneManager.loaded.Any(s => s.handle == h); } }
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return StandIn.Engine.SceneObjects().Where(g => g.transform.parent == null && g.scene.handle == h && !g.dontDestroyOnLoad).ToArray();
        }
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(AsyncOperation op, Action load)> pending = new List<(AsyncOperation, Action)>();
        static Scene active;
        static int nextHandle;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => loaded.Count;

        // The main scene, which the start builds.
        internal static void Reset()
        {
            loaded.Clear(); pending.Clear(); sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            nextHandle = 0;
            active = new Scene { handle = ++nextHandle, sceneName = "Main" };
            loaded.Add(active);
        }

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneAt(int index) => loaded[index];
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name || s.path == name);

        static string NameOf(string nameOrPath) => System.IO.Path.GetFileNameWithoutExtension(nameOrPath);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return;
            var op = new AsyncOperation();
            pending.Add((op, () => Load(sceneName, mode)));
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation();
            pending.Add((op, () => Load(sceneName, mode)));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        /// <summary>
        /// The unload runs at once and the operation is done before it is returned, unlike Unity,
        /// where it completes over later frames. The last loaded scene can also be unloaded here,
        /// which Unity refuses.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (!scene.isLoaded) return null;
            Unload(scene);
            op.Complete();
            return op;
        }

        static bool Known(string sceneName)
        {
            string n = NameOf(sceneName);
            if (StandIn.Engine.scenes.ContainsKey(n)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
            return false;
        }

        static void Unload(Scene scene)
        {
            StandIn.Engine.UnloadSceneObjects(g => g.scene == scene && !g.dontDestroyOnLoad);
            loaded.RemoveAll(s => s == scene);
            sceneUnloaded?.Invoke(scene);
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            string n = NameOf(sceneName);
            if (mode == LoadSceneMode.Single)
                foreach (Scene s in loaded.ToArray()) Unload(s);
            var scene = new Scene { handle = ++nextHandle, sceneName = n };
            loaded.Add(scene);
            Scene previous = active;
            active = scene;
            if (StandIn.Engine.scenes.TryGetValue(n, out Action build)) build();
            if (mode == LoadSceneMode.Additive) active = previous;
            else { Time.levelLoadTime = Time.time; activeSceneChanged?.Invoke(previous, scene); }
            sceneLoaded?.Invoke(scene, mode);
        }

        // Scene loads finish at the end of the frame that asked for them, as in Unity.
        internal static void FinishLoads()
        {
            if (StandIn.Engine.QuitRequested) return;
            foreach (var p in pending.ToArray()) { pending.Remove(p); p.load(); p.op.Complete(); }
        }
    }
}
