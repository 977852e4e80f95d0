/*
 * Tests saving, loading and clearing room slots, and loading the auto-load slot as the game
 * starts. Each test writes its settings lines first, starts the game, registers prefabs in the
 * inventory, system and medium databases, and builds the room and UI objects. It then calls
 * SaveSlot's Save, Load or Clear and runs frames so the work can finish. Because a load replaces
 * the scene, KeepRoom rebuilds the room objects after every single-mode load, and a test that goes
 * on using the menu builds the UI again. Results are read from the files written, the spawned
 * objects, Settings, and SaveSlot fields read by reflection.
 */
using System.IO;
using System.Reflection;
using Mirror;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RoomTests : GameTest
{
    [Fact]
    public void SaveLoadAndClearASlot()
    {
        // Must come before Start, which reads the settings file this writes.
        Summer();
        Start();
        KeepRoom();
        GameObject cratePrefab = InventoryPrefab("Crate");
        GameObject crate = Spawn(cratePrefab, new Vector3(1f, 0.5f, 2f));
        Ui ui = BuildUi();
        Engine.RunFor(0.1f);
        // Only the start of the counter is checked here; the full text, with its breakdown by
        // kind, is checked in the auto-load test.
        Assert.StartsWith("Items in this room: <color=#A7CBD9><b>1</b>", ui.Counter.text);

        SaveSlot slot1 = ui.Slot(1);
        // Saving writes files and a thumbnail, so frames run before the result is checked.
        slot1.Save();
        Engine.RunFor(0.2f);

        Assert.True(File.Exists("Saved Data/Rooms\\Slot1.json"));
        Assert.True(File.Exists("Saved Data/Rooms\\Slot1.png"));
        // Saving also makes slot 1 the auto-load level. Clearing it below resets the level to 0.
        Assert.Equal(1, Settings.AutoLoadLevel);
        Assert.Equal("Slot 1 (Auto-load)", Field<Text>(slot1, "title").text);
        Assert.True(Field<RawImage>(slot1, "thumbnail").enabled);
        Assert.Equal(512, Field<RawImage>(slot1, "thumbnail").texture.width);

        // Loading reloads the scene; the room comes back as it was saved, the player stays put.
        crate.transform.position = new Vector3(-3f, 0.5f, 0f);
        PlayerVRSetup.PlayerRig.localPosition = new Vector3(2f, 0f, -1f);
        slot1.Load();
        Engine.RunFor(0.2f);
        Assert.Equal(new Vector3(2f, 0f, -1f), PlayerVRSetup.PlayerRig.localPosition);
        Selectable[] crates = UnityEngine.Object.FindObjectsOfType<Selectable>();
        Assert.Single(crates);
        Assert.Equal(new Vector3(1f, 0.5f, 2f), crates[0].transform.position);
        // A nonzero netId means the loaded crate was spawned on the network, not just
        // instantiated.
        Assert.True(crates[0].GetComponent<NetworkIdentity>().netId != 0);

        // The UI scene comes back with the room; clearing the slot empties it.
        ui = BuildUi();
        Engine.RunFor(0.1f);
        ui.Slot(1).Clear();
        Engine.RunFor(0.1f);
        Assert.False(File.Exists("Saved Data/Rooms\\Slot1.json"));
        Assert.False(File.Exists("Saved Data/Rooms\\Slot1.png"));
        Assert.Equal(0, Settings.AutoLoadLevel);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));

        // A slot file that can't be written (a folder holds its name) is reported, not dropped.
        Directory.CreateDirectory("Saved Data/Rooms\\Slot2.json");
        ui.Slot(2).Save();
        Engine.RunFor(0.2f);
        Assert.Contains(Log, l => l.StartsWith("Exception") && l.Contains("Slot2.json"));
    }

    // A slot set to auto-load is loaded as the game starts: a file of an old version has its ids
    // renamed, unknown ids are skipped, a compound object's parts are put back by name, the start
    // spawns are removed; the slot shows its thumbnail and the menu counts what was loaded.
    [Fact]
    public void AnAutoLoadSlotLoadsAtStart()
    {
        Summer();
        // This must name slot 2 to match the Slot2.json written just below.
        File.AppendAllText("Saved Data/settings.ini", "auto_load_level = \"2\"\r\n");
        Directory.CreateDirectory("Saved Data/Rooms");
        // The file holds old ids (TV_80s, Snack_MMs), an id with no prefab (Lamp), and one
        // compound. Its part Box1 carries its own place and scale; Box2 has no entry.
        File.WriteAllText("Saved Data/Rooms\\Slot2.json", @"{
  ""objects"": [
    { ""id"": ""TV_80s"", ""position"": {""x"": 1, ""y"": 0, ""z"": 0}, ""rotation"": {""x"": 0, ""y"": 0, ""z"": 0, ""w"": 1},
      ""scale"": {""x"": 0.8, ""y"": 0.8, ""z"": 0.8}, ""connection"": -1 },
    { ""id"": ""Snack_MMs"", ""position"": {""x"": 2, ""y"": 0, ""z"": 0}, ""rotation"": {""x"": 0, ""y"": 0, ""z"": 0, ""w"": 1},
      ""scale"": {""x"": 1, ""y"": 1, ""z"": 1}, ""connection"": -1 },
    { ""id"": ""Lamp"", ""position"": {""x"": 3, ""y"": 0, ""z"": 0}, ""rotation"": {""x"": 0, ""y"": 0, ""z"": 0, ""w"": 1},
      ""scale"": {""x"": 1, ""y"": 1, ""z"": 1}, ""connection"": -1 }
  ],
  ""compounds"": [
    { ""id"": ""Boxes"", ""position"": {""x"": 0, ""y"": 0, ""z"": 4}, ""rotation"": {""x"": 0, ""y"": 0, ""z"": 0, ""w"": 1},
      ""scale"": {""x"": 1, ""y"": 1, ""z"": 1},
      ""children"": [ { ""id"": ""Box1"", ""position"": {""x"": 5, ""y"": 1, ""z"": 5}, ""rotation"": {""x"": 0, ""y"": 0, ""z"": 0, ""w"": 1},
                        ""scale"": {""x"": 2, ""y"": 2, ""z"": 2} } ] }
  ]
}");
        // An 8 by 4 PNG, so the thumbnail width of 8 checked later proves the slot image came from
        // this file.
        File.WriteAllBytes("Saved Data/Rooms\\Slot2.png", new Texture2D(8, 4).EncodeToPNG());

        // The prefabs are registered before BuildRoom and the frames that follow, so the load
        // finds them.
        Program.Setup();
        RegisterRoom();
        InventoryPrefab("TV_70s (Small)");
        // Plain TV_70s is registered too, so the test shows that TV_80s becomes "TV_70s (Small)"
        // and not this one.
        InventoryPrefab("TV_70s");
        InventoryPrefab("M&M's");
        CompoundPrefab("Boxes", "Box1", "Box2");
        BuildRoom(startSpawns: true);
        Engine.RunFor(0.5f);

        // Instantiate adds "(Clone)" to the name, so these lookups find the loaded copies.
        Assert.Equal(new Vector3(1f, 0f, 0f), GameObject.Find("TV_70s (Small)(Clone)").transform.position);
        Assert.Equal(new Vector3(0.8f, 0.8f, 0.8f), GameObject.Find("TV_70s (Small)(Clone)").transform.localScale);
        Assert.NotNull(GameObject.Find("M&M's(Clone)"));
        // Lamp has no registered prefab and is skipped without an exception; plain TV_70s is never
        // created.
        Assert.Null(GameObject.Find("TV_70s(Clone)"));
        CompoundObject boxes = UnityEngine.Object.FindObjectOfType<CompoundObject>();
        Assert.Equal(new Vector3(0f, 0f, 4f), boxes.transform.position);
        Assert.Equal(new Vector3(5f, 1f, 5f), boxes.children[0].position);
        Assert.Equal(new Vector3(2f, 2f, 2f), boxes.children[0].localScale);
        // Box2 has no saved entry and keeps its prefab place: local z 1 under the compound at z 4
        // gives world z 5.
        Assert.Equal(new Vector3(0f, 0f, 5f), boxes.children[1].position);
        Assert.True(boxes.GetComponent<NetworkIdentity>().netId != 0);
        // Both start spawns go, their holders stay.
        Assert.Null(GameObject.Find("StartTV"));
        Assert.Null(GameObject.Find("StartCrate"));
        Assert.NotNull(GameObject.Find("StartTVs"));

        Ui ui = BuildUi();
        Engine.RunFor(0.1f);
        SaveSlot slot2 = ui.Slot(2);
        Assert.Equal("Slot 2 (Auto-load)", Field<Text>(slot2, "title").text);
        Assert.Equal(Color.green, Field<Image>(slot2, "panelImage").color);
        RawImage thumbnail = Field<RawImage>(slot2, "thumbnail");
        Assert.True(thumbnail.enabled);
        Assert.Equal(8, thumbnail.texture.width);
        // Slot 1 has no file, so it shows no thumbnail and its load button is disabled.
        Assert.False(Field<RawImage>(ui.Slot(1), "thumbnail").enabled);
        Assert.False(Field<Button>(ui.Slot(1), "loadButton").interactable);
        Assert.True(Field<Button>(slot2, "loadButton").interactable);
        Assert.Equal("Items in this room: <color=#A7CBD9><b>4</b></color>\n<size=12><color=#A7CBD9><b>4</b></color> objects, <color=#A7CBD9><b>0</b></color> systems and <color=#A7CBD9><b>0</b></color> games.</size>", ui.Counter.text);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // With no file in the auto-load slot nothing is loaded and the start spawns stay, unless the
    // setting for their kind turns them off.
    [Fact]
    public void StartSpawnsStayWhenNoRoomLoads()
    {
        Summer();
        // Level 3 has no slot file. start_spawn "0" removes only the TV-mode spawn, as the asserts
        // below show.
        File.AppendAllText("Saved Data/settings.ini", "auto_load_level = \"3\"\r\nstart_spawn = \"0\"\r\n");

        Program.Setup();
        RegisterRoom();
        InventoryPrefab("Crate");
        BuildRoom(startSpawns: true);
        Engine.RunFor(0.5f);

        Assert.Null(GameObject.Find("StartTV"));
        Assert.NotNull(GameObject.Find("StartCrate"));
        // No children under the container means nothing was loaded into it.
        Assert.Equal(0, GameObject.Find("LevelSerializerContainer").transform.childCount);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // A console keeps its screen through the connection number, a screen its volume, a loose game
    // its place; a console whose media have no games is not brought back.
    [Fact]
    public void ConsolesKeepTheirScreensAndGamesTheirPlaces()
    {
        Summer();
        // Only NES has a game file. SNES has none, so its console is expected to be gone after the
        // load.
        WriteText("Games/NES/Quest.nes", "rom");
        Start();
        KeepRoom();
        GameObject tvPrefab = ScreenPrefab("TV_90s");
        GameObject nes = SystemPrefab("NES");
        GameObject snes = SystemPrefab("SNES");
        MediumPrefab("NES");
        Ui ui = BuildUi();

        GameObject tv = Spawn(tvPrefab, new Vector3(0f, 1f, 3f));
        tv.GetComponent<ScreenController>().volume = 0.4f;
        // The console is instantiated here instead of through Spawn, so its Screen is set before
        // NetworkServer.Spawn.
        GameObject console = UnityEngine.Object.Instantiate(nes, new Vector3(1f, 0.5f, 3f), Quaternion.Euler(0f, 90f, 0f));
        console.GetComponent<GameSystem>().Screen = tv;
        NetworkServer.Spawn(console);
        Spawn(snes, new Vector3(-1f, 0.5f, 3f));
        // GetMedium builds a game medium for the file written above; it is moved before spawning
        // so its saved place is known.
        GameMedium game = GamesManager.GetMedium("Games\\NES\\Quest.nes");
        game.transform.position = new Vector3(2f, 0.2f, 1f);
        NetworkServer.Spawn(game.gameObject);
        Engine.RunFor(0.1f);

        ui.Slot(4).Save();
        Engine.RunFor(0.1f);
        ui.Slot(4).Load();
        Engine.RunFor(0.3f);

        GameSystem[] systems = UnityEngine.Object.FindObjectsOfType<GameSystem>();
        GameSystem loaded = Assert.Single(systems);
        Assert.Equal("NES", loaded.systemName);
        Assert.Equal(new Vector3(1f, 0.5f, 3f), loaded.transform.position);
        // The rotation is compared by angle with a tolerance, because it passes through float data
        // on save and load.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), loaded.transform.rotation) < 0.01f);
        ScreenController screen = UnityEngine.Object.FindObjectOfType<ScreenController>();
        // The loaded console points at the loaded TV object, not the destroyed original, so the
        // saved connection is restored.
        Assert.Same(screen.gameObject, loaded.Screen);
        Assert.Equal(0.4f, screen.volume);
        Assert.Equal(new Vector3(2f, 0.2f, 1f), Assert.Single(UnityEngine.Object.FindObjectsOfType<GameMedium>()).transform.position);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // ---- scene building ----

    class Ui
    {
        public Text Counter;
        public Transform Content;
        /// <summary>
        /// Index 0 is the "Default" child, so Slot(1) is the first child after it. Indices above 1
        /// need more children under Content than the two BuildUi creates.
        /// </summary>
        public SaveSlot Slot(int index) => Content.GetChild(index).GetComponent<SaveSlot>();
    }

    // Season 1 (summer) rather than the date's season, whose decorations are not built here.
    static void Summer()
    {
        Directory.CreateDirectory("Saved Data");
        File.AppendAllText("Saved Data/settings.ini", "season = \"1\"\r\n");
    }

    // The room scene's objects that the job looks up, built into the main scene now and each time it
    // is loaded again, and spawned by the host as scene objects are.
    static void KeepRoom()
    {
        foreach (GameObject go in BuildRoom()) NetworkServer.Spawn(go);
        // Only single-mode loads rebuild the room; additive loads are left alone. The handler
        // stays registered for the rest of the test.
        SceneManager.sceneLoaded += (scene, mode) => { if (mode == LoadSceneMode.Single) BuildRoom(); };
    }

    static GameObject[] BuildRoom(bool startSpawns = false)
    {
        var season = new GameObject("SeasonManager", typeof(NetworkIdentity), typeof(SeasonManager));
        // Without start spawns, only the SeasonManager is built.
        if (!startSpawns) return new[] { season };
        var tvs = new GameObject("StartTVs", typeof(StartSpawnController));
        // StartTVs uses TV mode and StartObjects uses Objects mode, so a setting for one kind can
        // remove one spawn and keep the other.
        tvs.GetComponent<StartSpawnController>().mode = StartSpawnController.Mode.TV;
        Child(tvs, "StartTV", typeof(NetworkIdentity));
        var objects = new GameObject("StartObjects", typeof(StartSpawnController));
        objects.GetComponent<StartSpawnController>().mode = StartSpawnController.Mode.Objects;
        Child(objects, "StartCrate", typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable));
        return new[] { season, tvs, objects };
    }

    // A TV: a screen the inventory offers, with its screen mesh.
    static GameObject ScreenPrefab(string name)
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject(name, typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable), typeof(ScreenController));
            ScreenMesh(go, 0.5f, 0.5f, 0f, Vector3.back);
            return go;
        });
        InventoryDatabase.Instance.screens.Add(prefab);
        return prefab;
    }

    // A console of the system database, for the medium type of the same id.
    static GameObject SystemPrefab(string id)
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject(id, typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable), typeof(GameSystem));
            go.GetComponent<GameSystem>().systemName = id;
            return go;
        });
        SystemDatabase.Instance.systems.Add(new SystemData { id = id, Prefab = prefab });
        return prefab;
    }

    static GameObject MediumPrefab(string id)
    {
        // The medium type's id matches the system id used by SystemPrefab, which ties consoles to
        // their games.
        GameObject prefab = Engine.BuildAsset(() => new GameObject(id + " Cartridge", typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable), typeof(GameMedium)));
        MediumDatabase.Instance.media.Add(new MediumData { id = id, Prefab = prefab });
        return prefab;
    }

    // A prop made of parts, each part one unit further along z.
    static GameObject CompoundPrefab(string name, params string[] parts)
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject(name, typeof(NetworkIdentity), typeof(CompoundObject));
            for (int i = 0; i < parts.Length; i++)
            {
                var part = Child(go, parts[i], typeof(Rigidbody), typeof(BoxCollider));
                // Part i sits i units along z. The auto-load test relies on this to predict where
                // an unsaved part ends up.
                part.transform.localPosition = new Vector3(0f, 0f, i);
                // The parts list is filled in build order, so children[0] is the first name given.
                go.GetComponent<CompoundObject>().children.Add(part.transform);
            }
            return go;
        });
        InventoryDatabase.Instance.objects.Add(prefab);
        return prefab;
    }

    static GameObject InventoryPrefab(string name)
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject(name, typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable));
            return go;
        });
        InventoryDatabase.Instance.objects.Add(prefab);
        return prefab;
    }

    static GameObject Spawn(GameObject prefab, Vector3 position)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        // Spawning gives the object a netId and makes it part of the networked room that a save
        // records.
        NetworkServer.Spawn(go);
        return go;
    }

    // The UI scene's save menu, thumbnail camera and main menu, as the scene holds them.
    static Ui BuildUi()
    {
        var root = new GameObject("UI");
        // The root stays inactive while its components are added and wired. Their Awake and
        // OnEnable then run only at SetActive(true), after every reference is set.
        root.SetActive(false);

        var mainMenu = Child(root, "MainMenu", typeof(MainMenu));
        mainMenu.GetComponent<MainMenu>().container = Child(mainMenu, "Container");

        var camera = Child(root, "ThumbnailCamera", typeof(Camera), typeof(ThumbnailCamera));
        camera.GetComponent<Camera>().targetTexture = new RenderTexture(256, 256, 24);
        // The thumbnail camera is given its own Camera component as the one it renders with.
        camera.GetComponent<ThumbnailCamera>().isometricCamera = camera.GetComponent<Camera>();

        var menuGo = Child(root, "SaveMenu", typeof(RectTransform));
        var counter = Child(menuGo, "Counter", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        var warning = Child(menuGo, "Warning", typeof(RectTransform));
        warning.SetActive(false);
        var scroll = Child(menuGo, "Scroll", typeof(RectTransform), typeof(ScrollRect));
        var viewport = Child(scroll, "Viewport", typeof(RectTransform));
        var content = Child(viewport, "Content", typeof(RectTransform));
        // The ScrollRect's content and viewport are set through its serialized field names,
        // m_Content and m_Viewport.
        Set(scroll.GetComponent<ScrollRect>(), ("m_Content", content.GetComponent<RectTransform>()), ("m_Viewport", viewport.GetComponent<RectTransform>()));
        Slot(content, "Default");
        // Only "Default" and "Slot" are built here; Ui.Slot counts the Default child as index 0.
        Slot(content, "Slot");
        var menu = menuGo.AddComponent<SaveMenu>();
        menu.counter = counter;
        menu.warning = warning;

        root.SetActive(true);
        return new Ui { Counter = counter, Content = content.transform };
    }

    static void Slot(GameObject parent, string name)
    {
        var slot = Child(parent, name, typeof(RectTransform), typeof(Image));
        var buttons = Child(slot, "Buttons", typeof(RectTransform));
        Button ButtonOf(string n) => Child(buttons, n, typeof(RectTransform), typeof(Image), typeof(Button), typeof(InteractableUIController)).GetComponent<Button>();
        var flash = Child(slot, "Flash", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        // Flash and thumbnail start disabled. A slot with no saved image keeps the thumbnail off,
        // as the auto-load test checks for slot 1.
        flash.enabled = false;
        var thumbnail = Child(slot, "Thumbnail", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
        thumbnail.enabled = false;
        // Fields are set by name, including private ones. autoLoadColor green is the panel color
        // the auto-load test expects on slot 2.
        Set(slot.AddComponent<SaveSlot>(),
            ("title", Child(slot, "Title", typeof(RectTransform), typeof(Text)).GetComponent<Text>()),
            ("panelImage", slot.GetComponent<Image>()),
            ("thumbnail", thumbnail),
            ("buttonsPanel", buttons.GetComponent<RectTransform>()),
            ("saveButton", ButtonOf("Save")), ("loadButton", ButtonOf("Load")), ("clearButton", ButtonOf("Clear")),
            ("saveDialog", Dialog(slot, "SaveDialog")), ("loadDialog", Dialog(slot, "LoadDialog")), ("clearDialog", Dialog(slot, "ClearDialog")),
            ("flash", flash), ("flashAudio", slot.AddComponent<AudioSource>()),
            ("highlightColor", Color.white), ("autoLoadColor", Color.green));
    }

    /// <summary>
    /// Dialogs start inactive, so a slot opens with none of its confirm dialogs showing.
    /// </summary>
    static RectTransform Dialog(GameObject parent, string name)
    {
        var go = Child(parent, name, typeof(RectTransform));
        go.SetActive(false);
        return go.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Reads public or private instance fields. A wrong field name makes GetField return null, and
    /// GetValue then throws NullReferenceException.
    /// </summary>
    static T Field<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
}
