/*
 * Saves and restores the room layout per numbered slot as a JSON file plus a PNG thumbnail, and
 * keeps a static cache of the player's pose across reloads. SaveCoroutine scans systems,
 * selectable props, compound props and loose game media over several frames and writes them
 * through the Json* classes. LoadCoroutine reads the file back, instantiates matching prefabs
 * under a shared container and spawns each one on the network. Screen links between systems and
 * props are stored as indices, and loading must build connectionsLoad from objects before any
 * system looks a link up. Automatic loading is skipped on client-only instances.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Mirror;
using System;

public partial class LevelSerializer : NetworkBehaviour
{
    public const int VERSION = 2;
    private static LevelSerializer _instance;
    /// <summary>
    /// Found on first access and cached; if the scene has no instance, each access searches again.
    /// </summary>
    public static LevelSerializer Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Utils.FindObjectOfType<LevelSerializer>();
            }
            return _instance;
        }
    }

    public static Texture2D[] thumbnails;
    public static PlayerPositionCache playerPosition;

    /// <summary>
    /// Runs once before the first scene loads, so slotsDir is set before any path helper uses it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void StaticInit()
    {
        // Init Save Slot thumbnails
        slotsDir = Path.GetFullPath("Saved Data/Rooms");
        Directory.CreateDirectory(slotsDir);

        // Holds MaxSaveSlots + 3 entries, indices 0 to MaxSaveSlots + 2; a slot without a PNG
        // keeps a null entry.
        thumbnails = new Texture2D[Settings.MaxSaveSlots + 3];
        for (int i = 0; i < thumbnails.Length; i++)
        {
            string path = GetSlotThumbPath(i);
            thumbnails[i] = null;
            if (!File.Exists(path))
            {
                continue;
            }

            byte[] fileData = File.ReadAllBytes(path);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the image in
            // the file.
            thumbnails[i] = new Texture2D(2, 2);
            thumbnails[i].LoadImage(fileData);
            thumbnails[i].wrapMode = TextureWrapMode.Clamp;
        }
    }

    /// <summary>
    /// Fields missing from an older file deserialize as defaults, so version and season read 0;
    /// LoadCoroutine treats 0 as the oldest format and as "use the settings season".
    /// </summary>
    [Serializable]
    private class JsonLevel
    {
        public int version;
        public float time;
        public bool realTime;
        public bool ceilingLight;
        public int season;
        public List<JsonObject> objects = new List<JsonObject>();
        public List<JsonCompoundObject> compounds = new List<JsonCompoundObject>();
        public List<JsonSystem> systems = new List<JsonSystem>();
        public List<JsonGame> games = new List<JsonGame>();
    }
    [Serializable]
    private partial class JsonTransform
    {
        public Vector3 position, scale;
        /// <summary>
        /// A write-only helper that copies world position, rotation and world scale in one
        /// assignment inside object initializers.
        /// </summary>
        public Transform Transform
        {
            set
            {
                position = value.position;
                rotation = value.rotation;
                scale = value.lossyScale;

                // Fix floating point precision
                if (Mathf.Abs(scale[0] - scale[1]) < 0.01f && Mathf.Abs(scale[1] - scale[2]) < 0.01f)
                {
                    scale[0] = scale[1] = scale[2] = scale[2];
                }
                for (int i = 0; i < 3; i++)
                {
                    scale[i] = Mathf.Round(scale[i] * 1000f) / 1000f;
                }
            }
        }
        public Quaternion rotation;
    }
    [Serializable]
    private class JsonObject : JsonTransform
    {
        public string id;
        /// <summary>
        /// The index in the save-time screen list, or -1 when this prop is not a system's screen.
        /// </summary>
        public int connection;
        public bool switched;
        public float volume = 1f;
    }
    [Serializable]
    private class JsonSystem : JsonTransform
    {
        public string id;
        /// <summary>
        /// The system's game path, restored as its starting game when it is not empty.
        /// </summary>
        public string path;
        public int connection;
    }
    [Serializable]
    private class JsonGame : JsonTransform
    {
        public string path;
    }
    [Serializable]
    private class JsonCompoundObject : JsonTransform
    {
        public string id;
        /// <summary>
        /// On load, children are matched to the prefab's children by name.
        /// </summary>
        public List<JsonObject> children = new List<JsonObject>();
    }

    /// <summary>
    /// An object's position in connectionsSave is the connection number written to the file;
    /// connectionsLoad maps that number back to the spawned clone. Each save or load clears its own
    /// list first.
    /// </summary>
    private List<GameObject> connectionsSave = new List<GameObject>(); 
    private Dictionary<int, GameObject> connectionsLoad = new Dictionary<int, GameObject>(); 

    public partial class PlayerPositionCache
    {
        /// <summary>
        /// In VR these fields hold the body, rig and height container; on desktop they hold the rig
        /// and camera. The mode at load time decides how they are read back.
        /// </summary>
        public Vector3 bodyPosition, cameraPosition;
        public Quaternion cameraRotation;
        public float height;
    }

    private GameObject container;
    private static string slotsDir;
    private FanController fan;

    /// <summary>
    /// The container lookup and reset run only while fan is still null.
    /// </summary>
    public void OnEnable()
    {
        if (fan == null)
        {
            fan = FindObjectOfType<FanController>();
            container = GameObject.Find("LevelSerializerContainer");
            
            if (container == null)
            {
                container = new GameObject("LevelSerializerContainer");
            }
            // A container at the origin with unit scale and no rotation gives a clone the same
            // local and world pose, as long as the container has no transformed parent. This lets
            // loading apply the world scale captured at save time as localScale.
            container.transform.position = Vector3.zero;
            container.transform.rotation = Quaternion.identity;
            container.transform.localScale = Vector3.one;
        }

        // Restores a pose cached by SavePlayerPosition; skipped until that method has run once.
        if (playerPosition != null)
        {
            LoadPlayerPosition();
        }
        SelectableManager.Clear();
    }

    /// <summary>
    /// Only the host or server loads a slot here.
    /// </summary>
    public override void OnStartClient()
    {
        if (isClientOnly)
        {
            return;
        }
        
        // A slot of 0 or less turns auto-load off; a positive slot with no file falls through to
        // the counter refresh.
        if(WillLoadLevel())
        {
            Load(Settings.AutoLoadLevel);
            return;
        }

        SaveMenu.RefreshItemCounter(true);
    }

    public static bool WillLoadLevel()
    {
        return Settings.AutoLoadLevel > 0 && File.Exists(GetSlotPath(Settings.AutoLoadLevel));
    }

    public static string GetSlotPath(int index)
    {
        // Built with a backslash separator: slot 3 gives ...\Slot3.json, next to ...\Slot3.png.
        return slotsDir+"\\Slot"+index+".json";
    }
    public static string GetSlotThumbPath(int index)
    {
        return slotsDir + "\\Slot" + index + ".png";
    }
    public static bool SlotHasData(int index)
    {
        return File.Exists(GetSlotPath(index));
    }

    public void Save(int index)
    {
        StartCoroutine(SaveCoroutine(index));
    }
    public void Load(int index)
    {
        StartCoroutine(LoadCoroutine(index));
    }
    /// <summary>
    /// Any exception is swallowed; if deleting the JSON throws, the thumbnail delete is skipped.
    /// </summary>
    public void Clear(int index)
    {
        try
        {
            File.Delete(GetSlotPath(index));
            File.Delete(GetSlotThumbPath(index));
        }
        catch (Exception)
        {
            return;
        }
    }
    private IEnumerator SaveCoroutine(int index)
    {
        // The thumbnail is captured before any yield, in the same frame Save was called.
        thumbnails[index] = ThumbnailCamera.SaveThumbnail(GetSlotThumbPath(index));

        JsonLevel json = new JsonLevel();
        json.version = VERSION;
        json.time = TimeManager.Time;
        json.realTime = TimeManager.RealTime;

        if(fan)
        {
            json.ceilingLight = fan.LightEnabled;
        }
        json.season = SeasonManager.SavedSeason;

        connectionsSave.Clear();
        // Only named systems are saved. A system with a screen appends that screen, so its
        // connection number is the screen's position in connectionsSave.
        foreach (GameSystem system in FindObjectsOfType<GameSystem>())
        {
            if(!string.IsNullOrEmpty(system.systemName))
            {
                int connection = -1;
                if(system.Screen)
                {
                    connectionsSave.Add(system.Screen);
                    connection = connectionsSave.Count-1;
                }

                json.systems.Add(new JsonSystem
                    {
                        id = system.systemName,
                        path = system.GamePath,
                        Transform = system.transform,
                        connection = connection,
                    });
            }
        }
        // Each yield spreads the scan over another frame, so later groups are read in the state
        // they have a frame or more afterwards.
        yield return null;
        foreach (Selectable prop in FindObjectsOfType<Selectable>())
        {
            // Instantiated props carry "(Clone)" in their name; removing it gives the inventory
            // id. Replace strips every occurrence, not just the suffix.
            string id = prop.gameObject.name;
            if (id.EndsWith("(Clone)"))
            {
                id = id.Replace("(Clone)", "");
            }

            bool switched = false;
            ISwitchable switchable = prop.GetComponent<ISwitchable>();
            if(switchable != null)
            {
                switched = switchable.Switched;
            }

            float volume = 1;
            ScreenController screen;
            if(prop.GetComponent(out screen))
            {
                volume = screen.volume;
            }

            // Props whose id is not an inventory prefab are left out of the save.
            if (InventoryDatabase.ContainsPrefab(id))
            {
                json.objects.Add(new JsonObject
                {
                    id = id,
                    connection = connectionsSave.IndexOf(prop.gameObject),
                    Transform = prop.transform,
                    switched = switched,
                    volume = volume,
                });
            }
        }
        yield return null;
        foreach (CompoundObject prop in FindObjectsOfType<CompoundObject>())
        {
            string id = prop.gameObject.name;
            if (id.EndsWith("(Clone)"))
            {
                id = id.Replace("(Clone)", "");
            }

            if (InventoryDatabase.ContainsPrefab(id))
            {
                // Children store world position and rotation but local scale.
                List<JsonObject> children = new List<JsonObject>();
                foreach (Transform child in prop.children)
                {
                    children.Add(new JsonObject
                    {
                        id = child.gameObject.name,
                        position = child.position,
                        rotation = child.rotation,
                        scale = child.localScale
                    });
                }

                json.compounds.Add(new JsonCompoundObject
                {
                    id = id,
                    children = children,
                    Transform = prop.transform,
                });
            }
        }
        yield return null;
        foreach (GameMedium game in FindObjectsOfType<GameMedium>())
        {
            Rigidbody rb = game.GetComponent<Rigidbody>();
            // Only media with a non-kinematic Rigidbody are saved; media without a Rigidbody, or
            // with a kinematic one, are skipped.
            if (rb != null && !rb.isKinematic)
            {
                json.games.Add(new JsonGame
                {
                    path = game.path,
                    Transform = game.transform,
                });
            }
        }
        yield return null;
        try
        {
            // Overwrites the slot file. A failed write is reported and ends the coroutine.
            File.WriteAllText(GetSlotPath(index), JsonUtility.ToJson(json, true));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            yield break;
        }
    }
    private IEnumerator LoadCoroutine(int index)
    {
        // Reading waits one frame; a missing slot file ends the coroutine with nothing changed.
        yield return null;
        if(!File.Exists(GetSlotPath(index)))
        {
            yield break;
        }

        JsonLevel json = JsonUtility.FromJson<JsonLevel>(File.ReadAllText(GetSlotPath(index), Encoding.UTF8));

        connectionsLoad.Clear();

        TimeManager.RealTime = json.realTime;
        TimeManager.Time = json.time;
        if (fan)
        {
            fan.LightEnabled = json.ceilingLight;
        }
        // A season of 0 or less, as in files that lack the field, falls back to the settings
        // season.
        SeasonManager.SetSeason(json.season > 0 ? json.season : Settings.Season);

        foreach (JsonObject jsonObject in json.objects)
        {
            // Files older than version 1 use old prefab ids, which are renamed to current ones. TV
            // ids are then split into size variants by scale.z: TV_70s below 0.9 becomes Small,
            // TV_90s above 1.5 becomes Huge and below 0.95 becomes Small. A TV_90s at 1.2 keeps
            // its id.
            if (json.version < 1)
            {
                jsonObject.id = jsonObject.id.Replace("TV_80s", "TV_70s");
                jsonObject.id = jsonObject.id.Replace("Snack_Cheetos", "Cheetos");
                jsonObject.id = jsonObject.id.Replace("Snack_MMs", "M&M's");
                jsonObject.id = jsonObject.id.Replace("Snack_MilkyWay", "Milky Way");
                jsonObject.id = jsonObject.id.Replace("Snack_ReesesBites", "Reese's Bites");
                jsonObject.id = jsonObject.id.Replace("Snack_Ruffles", "Ruffles");
                jsonObject.id = jsonObject.id.Replace("Snack_Snickers", "Snickers");

                if(jsonObject.id == "TV_70s" && jsonObject.scale.z < 0.9f)
                {
                    jsonObject.id = "TV_70s (Small)";
                }
                if (jsonObject.id == "TV_90s")
                {
                    if(jsonObject.scale.z > 1.5f)
                    {
                        jsonObject.id = "TV_90s (Huge)";
                    }
                    else if (jsonObject.scale.z < 0.95f)
                    {
                        jsonObject.id = "TV_90s (Small)";
                    }
                }
            }

            GameObject prefab = InventoryDatabase.GetPrefab(jsonObject.id);
            // Ids with no prefab are skipped, so a system linked to one later finds no screen.
            if (prefab == null)
            {
                continue;
            }
            GameObject clone = Instantiate(prefab, container.transform);
            clone.transform.position = jsonObject.position;
            clone.transform.rotation = jsonObject.rotation;
            clone.transform.localScale = jsonObject.scale;

            // The clone is spawned before its switch state and volume are applied.
            NetworkServer.Spawn(clone);

            ISwitchable switchable = clone.GetComponent<ISwitchable>();
            if (switchable != null)
            {
                switchable.Switched = jsonObject.switched;
            }
            ScreenController screen;
            if(clone.transform.GetComponent(out screen))
            {
                screen.volume = jsonObject.volume;
            }

            // Registered so systems, which load after all objects, can find their screen by
            // connection number.
            if (jsonObject.connection >= 0)
            {
                connectionsLoad.Add(jsonObject.connection, clone);
            }
        }
        foreach (JsonCompoundObject jsonObject in json.compounds)
        {
            GameObject prefab = InventoryDatabase.GetPrefab(jsonObject.id);
            if (prefab == null)
            {
                continue;
            }

            // The container stays inactive while the compound is instantiated, posed and spawned,
            // so the clone's components become active only when the container is reactivated.
            container.gameObject.SetActive(false);
            GameObject clone = Instantiate(prefab, container.transform);
            clone.transform.position = jsonObject.position;
            clone.transform.rotation = jsonObject.rotation;
            clone.transform.localScale = jsonObject.scale;

            CompoundObject co;
            if(clone.transform.GetComponent(out co))
            {
                foreach(Transform child in co.children)
                {
                    // Every saved child with a matching name sets the pose; prefab children with
                    // no match keep their prefab pose.
                    foreach(JsonObject jChild in jsonObject.children)
                    {
                        if(child.name == jChild.id)
                        {
                            child.position = jChild.position;
                            child.rotation = jChild.rotation;
                            child.localScale = jChild.scale;
                        }
                    }
                }
            }

            NetworkServer.Spawn(clone);
            container.gameObject.SetActive(true);
        }
        foreach (JsonSystem jsonObject in json.systems)
        {
            // A system id can list several media separated by '|', and games are counted across
            // all of them. The system is recreated only if the total is above 0: "A|B" with 0 and
            // 2 games is recreated.
            int gameCount = 0;
            foreach (string systemId in jsonObject.id.Split('|'))
            {
                gameCount += GamesManager.FindGamesOfMedium(systemId).Count;
            }

            if (gameCount > 0)
            {
                GameSystem system = Instantiate(SystemDatabase.FindSystem(jsonObject.id).Prefab).GetComponent<GameSystem>();
                system.systemName = jsonObject.id;
                system.transform.position = jsonObject.position;
                system.transform.rotation = jsonObject.rotation;
                system.transform.localScale = jsonObject.scale;
                if(!string.IsNullOrEmpty(jsonObject.path))
                {
                    system.SetStartingGame(jsonObject.path);
                }
                GameObject connection = null;
                // The screen is linked only if the matching prop was spawned earlier in this load.
                if(jsonObject.connection >= 0 && connectionsLoad.TryGetValue(jsonObject.connection, out connection))
                {
                    system.Screen = connection;
                }

                NetworkServer.Spawn(system.gameObject);
            }
        }
        foreach (JsonGame jsonObject in json.games)
        {
            // Loose media are looked up by path among existing media and moved; a path with no
            // medium is skipped.
            GameMedium game = GamesManager.GetMedium(jsonObject.path);
            if (game)
            {
                game.transform.position = jsonObject.position;
                game.transform.rotation = jsonObject.rotation;
                game.transform.localScale = jsonObject.scale;

                NetworkServer.Spawn(game.gameObject);
            }
        }

        // Passes false here, while OnStartClient passes true when no level is auto-loaded.
        SaveMenu.RefreshItemCounter(false);
    }

    public static void SavePlayerPosition()
    {
        // Created on the first save; later calls overwrite the same instance.
        if(playerPosition == null)
        {
            playerPosition = new PlayerPositionCache();
        }

        // Height is stored only in VR; a desktop save keeps whatever value it had before.
        if (PlayerVRSetup.VREnabled)
        {
            playerPosition.bodyPosition = PlayerVRSetup.Instance.transform.localPosition;
            playerPosition.cameraPosition = PlayerVRSetup.PlayerRig.localPosition;
            playerPosition.cameraRotation = PlayerVRSetup.PlayerRig.localRotation;
            playerPosition.height = PlayerVRSetup.HeightContainer.localPosition.y;
        }
        else
        {
            playerPosition.bodyPosition = PlayerVRSetup.PlayerRig.localPosition;
            playerPosition.cameraPosition = PlayerVRSetup.PlayerCamera.transform.localPosition;
            playerPosition.cameraRotation = PlayerVRSetup.PlayerCamera.transform.localRotation;
        }
    }
    /// <summary>
    /// Requires playerPosition to be set; OnEnable checks this before calling.
    /// </summary>
    public static void LoadPlayerPosition()
    {
        if (PlayerVRSetup.VREnabled)
        {
            PlayerVRSetup.Instance.transform.localPosition = playerPosition.bodyPosition;
            PlayerVRSetup.PlayerRig.localPosition = playerPosition.cameraPosition;
            PlayerVRSetup.PlayerRig.localRotation = playerPosition.cameraRotation;
            Vector3 pos = PlayerVRSetup.HeightContainer.localPosition;
            pos.y = playerPosition.height;
            PlayerVRSetup.HeightContainer.localPosition = pos;
        }
        else
        {
            PlayerVRSetup.PlayerRig.localPosition = playerPosition.bodyPosition;
            PlayerVRSetup.PlayerCamera.transform.localPosition = playerPosition.cameraPosition;
            PlayerVRSetup.PlayerCamera.transform.localRotation = playerPosition.cameraRotation;
        }
    }
}
