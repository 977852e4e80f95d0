using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Mirror;
using Mirror.LiteNetLib4Mirror;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetplayTests : GameTest
{
    // The netplay tab of the UI scene (a scene asset, not in the repository): the controls its
    // NetplayMenu is given, and a player row template with a kick button. It is kept across scene
    // reloads, as the UI is.
    sealed class Menu
    {
        public NetplayMenu menu;
        public InputField nickname, hostPassword, connectAddress, connectPassword;
        public Slider color;
        public Dropdown showPlayerNames;
        public Image colorHandle;
        public Button resetColor, host, connect;
        public Text status, playerCount, log;
        public Transform players;

        public string HostLabel => host.GetComponentInChildren<Text>().text;
        public string ConnectLabel => connect.GetComponentInChildren<Text>().text;
        public LobbyPlayer[] Rows => players.GetComponentsInChildren<LobbyPlayer>();
    }

    static Button LabelledButton(GameObject parent, string name)
    {
        var go = Child(parent, name, typeof(Button));
        Child(go, "Text", typeof(Text));
        return go.GetComponent<Button>();
    }

    static Menu BuildMenu()
    {
        var root = new GameObject("NetplayMenu");
        root.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(root);
        var m = new Menu();
        InputField Field(string name) => Child(root, name, typeof(InputField)).GetComponent<InputField>();
        Text Label(string name) => Child(root, name, typeof(Text)).GetComponent<Text>();
        m.nickname = Field("Nickname");
        m.hostPassword = Field("HostPassword");
        m.connectAddress = Field("ConnectAddress");
        m.connectPassword = Field("ConnectPassword");
        m.color = Child(root, "Color", typeof(Slider)).GetComponent<Slider>();
        m.showPlayerNames = Child(root, "ShowPlayerNames", typeof(Dropdown)).GetComponent<Dropdown>();
        foreach (string option in new[] { "Never", "With 3+ players", "Always" }) m.showPlayerNames.options.Add(new Dropdown.OptionData(option));
        m.colorHandle = Child(root, "ColorHandle", typeof(Image)).GetComponent<Image>();
        m.resetColor = LabelledButton(root, "ResetColor");
        m.host = LabelledButton(root, "Host");
        m.connect = LabelledButton(root, "Connect");
        m.status = Label("Status");
        m.playerCount = Label("PlayerCount");
        m.log = Label("Log");
        m.players = Child(root, "Players").transform;
        var template = Child(root, "PlayerTemplate");
        template.SetActive(false);
        var row = template.AddComponent<LobbyPlayer>();
        row.playerName = Child(template, "Name", typeof(Text)).GetComponent<Text>();
        row.ping = Child(template, "Ping", typeof(Text)).GetComponent<Text>();
        row.color = Child(template, "Color", typeof(Image)).GetComponent<Image>();
        row.kick = LabelledButton(template, "Kick");
        m.menu = Set(root.AddComponent<NetplayMenu>(),
            ("nickname", m.nickname), ("showPlayerNames", m.showPlayerNames),
            ("color", m.color), ("resetColor", m.resetColor), ("colorHandle", m.colorHandle),
            ("host", m.host), ("hostAddressLabel", Label("HostAddressLabel")), ("hostAddress", Label("HostAddress")),
            ("copyHostAddress", LabelledButton(root, "CopyHostAddress")), ("hostPassword", m.hostPassword), ("connect", m.connect),
            ("connectAddress", m.connectAddress), ("pasteConnectAddress", LabelledButton(root, "PasteConnectAddress")),
            ("connectPassword", m.connectPassword), ("status", m.status), ("playerCount", m.playerCount),
            ("lobbyPlayerTemplate", row), ("playersContainer", m.players),
            ("logScrollRect", Child(root, "LogScroll", typeof(ScrollRect)).GetComponent<ScrollRect>()), ("logText", m.log));
        root.SetActive(true);
        return m;
    }

    // A working folder as the game is installed (the emulator's temp_cache, where the netplay log
    // goes) with the CRC whitelist of shared cores on this machine's file server, then the game as
    // the start builds it, its netplay menu, and the transport on a free port of this machine.
    Menu StartWithMenu(out ushort port, Action room = null)
    {
        port = FreePort();
        Directory.CreateDirectory("Retroarch/temp_cache");
        WriteText("Saved Data/settings.ini", $"crc_whitelist_url = \"http://127.0.0.1:{port}/Saved%20Data/Cache/corecrc.txt\"\r\nname = \"Ann\"");
        Start(room: room);
        Menu m = BuildMenu();
        LiteNetLib4MirrorTransport.Singleton.port = port;
        LiteNetLib4MirrorTransport.Singleton.serverIPv4BindAddress = "127.0.0.1";
        Engine.Frame();
        return m;
    }

    // Frames for the given seconds of real time (sockets take their own time).
    static void Run(float seconds)
    {
        float end = Time.unscaledTime + seconds;
        while (Time.unscaledTime < end - 1e-4f)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(2);
        }
    }

    // What the other games printed, line by line.
    readonly System.Collections.Concurrent.ConcurrentQueue<string> otherOutput = new System.Collections.Concurrent.ConcurrentQueue<string>();

    // Another game on this machine: the start in its own folder under this test's, with the player's
    // name and the transport on the given port (and the tests' room: OtherGameProgram), driven through
    // its standard input.
    Process OtherGame(string name, ushort port, bool room, params string[] lines)
    {
        string folder = Path.Combine(Folder, name);
        WriteText(Path.Combine(folder, "Saved Data/settings.ini"), $"name = \"{name}\"");
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, room ? "Tests.dll" : "Start.dll"), "--port", port.ToString() }) info.ArgumentList.Add(arg);
        Process game = Process.Start(info);
        game.OutputDataReceived += (_, e) => { if (e.Data != null) otherOutput.Enqueue(e.Data); };
        game.ErrorDataReceived += (_, _) => { };
        game.BeginOutputReadLine();
        game.BeginErrorReadLine();
        foreach (string line in lines) game.StandardInput.WriteLine(line);
        return game;
    }

    // The end of its input quits the other game as closing its window does.
    static void Quit(Process game)
    {
        game.StandardInput.Close();
        if (!game.WaitForExit(10000)) game.Kill(true);
        game.Dispose();
    }

    static HttpResponseMessage Get(ushort port, string path)
    {
        using var http = new HttpClient();
        return http.GetAsync("http://127.0.0.1:" + port + path).Result;
    }

    // The other game's file server answers once it hosts.
    static bool Hosting(ushort port)
    {
        try { return (int)Get(port, "/handshake").StatusCode == 264; }
        catch (AggregateException) { return false; }
    }

    [Fact]
    public void HostingOpensThePortAndTheFileServerAndStopHostingClosesThem()
    {
        Menu m = StartWithMenu(out ushort port);
        WriteText("Saved Data/Cache/Games/NES/Duck Hunt.png", "label");

        m.hostPassword.text = "SeCret";
        m.host.onClick.Invoke();
        Run(0.1f);

        Assert.Equal("Hosting", m.status.text);
        Assert.Equal("Stop Hosting", m.HostLabel);
        Assert.False(m.connect.interactable);
        Assert.Equal("secret", NetworkManager.Password);
        Assert.True(LiteNetLib4MirrorTransport.Singleton.ServerActive());
        Assert.Equal("1 player", m.playerCount.text);
        Assert.Same(NetworkPlayer.Instance, Assert.Single(m.Rows).networkPlayer);
        Assert.Equal("Ann", Assert.Single(m.Rows).playerName.text);
        Assert.Contains("You're hosting.", m.log.text);
        Assert.Contains("You're hosting.\r\n", File.ReadAllText(Directory.GetFiles("Retroarch/temp_cache", "*_netplay.log").Single()));
        HttpResponseMessage handshake = Get(port, "/handshake");
        Assert.Equal(264, (int)handshake.StatusCode);
        HttpResponseMessage label = Get(port, "/Saved%20Data/Cache/Games/NES/Duck%20Hunt.png");
        Assert.Equal(HttpStatusCode.OK, label.StatusCode);
        Assert.Equal("image/png", label.Content.Headers.ContentType.MediaType);
        Assert.Equal("label", label.Content.ReadAsStringAsync().Result);

        m.host.onClick.Invoke();
        Run(0.1f);

        Assert.Equal("Offline", m.status.text);
        Assert.Equal("Host", m.HostLabel);
        Assert.True(m.connect.interactable);
        Assert.Contains("You've stopped hosting.", m.log.text);
        Assert.False(LiteNetLib4MirrorTransport.Singleton.ServerActive());
        Assert.Throws<AggregateException>(() => Get(port, "/handshake"));
        Assert.True(NetworkServer.active);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // This game as the guest of another (the start) that hosts with a password: a wrong password is
    // refused and the guest stays in its own room; the right one in other capital letters is let in, the
    // name change goes to the host and comes back, and the host's kick returns the guest to its own room.
    [Fact]
    public void TheHostLetsInTheRightPasswordRunsTheGuestsCommandAndKicks()
    {
        Menu m = StartWithMenu(out ushort port);
        Process host = OtherGame("Dan", port, false, "\"Password:\"=secret", "\"Host\"");
        try
        {
            Assert.True(RunUntil(() => Hosting(port), 20));
            m.connectAddress.text = NetplayMenu.IpToCode("127.0.0.1");
            m.connectPassword.text = "secrets";
            m.connect.onClick.Invoke();
            Assert.True(RunUntil(() => m.log.text.Contains("Could not connect to host.") && NetworkPlayer.Instance != null && NetworkServer.active));

            m.connectPassword.text = "SeCrEt";
            m.connect.onClick.Invoke();
            Assert.True(RunUntil(() => m.status.text == "Connected to Dan" && m.Rows.Length == 2 && NetworkPlayer.Instance.playerName == "Ann"));
            Run(0.05f);
            Assert.Equal("127.0.0.1", NetworkManager.Instance.networkAddress);
            Assert.Equal(new[] { "Ann", "Dan" }, m.Rows.Select(r => r.playerName.text).OrderBy(n => n));
            Assert.False(m.host.interactable);

            m.nickname.onEndEdit.Invoke("Cleo");
            Assert.Equal("Ann", NetworkPlayer.Instance.playerName);
            Assert.True(RunUntil(() => NetworkPlayer.Instance.playerName == "Cleo"));

            host.StandardInput.WriteLine("\"Kick\"");
            Assert.True(RunUntil(() => m.log.text.Contains("You left the server.") && NetworkPlayer.Instance != null && NetworkServer.active));
            Assert.Equal("Offline", m.status.text);
            Assert.True(m.host.interactable);
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }
        finally
        {
            Quit(host);
        }
    }

    // This game as the guest of another (the start) that hosts the start's room, both with the room's game
    // and the emulator: the room comes to the guest at the host's places, the lamp the host throws moves
    // on the guest, and the guest powering the console on starts the emulator in both games.
    [Fact]
    public void TheHostsRoomComesToTheGuestWhosePowerOnReachesBoth()
    {
        foreach (string folder in new[] { ".", "Dan" })
        {
            WriteText(Path.Combine(folder, "Games/SNES/media.txt"), "media = \"SNES\"\r\ncore = \"snes9x_libretro\"");
            File.WriteAllText(Path.Combine(folder, "Games/SNES/Game.sfc"), "game");
            WriteText(Path.Combine(folder, "Retroarch/cores/snes9x_libretro.dll"), "core");
            Directory.CreateDirectory(Path.Combine(folder, "Retroarch/temp_cache"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Emulator")))
                File.Copy(file, Path.Combine(folder, "Retroarch", Path.GetFileName(file)));
        }
        // The arguments of the emulator that a game started.
        string[] Launched(string folder) => Directory.GetFiles(Path.Combine(folder, "Retroarch/temp_cache"), "*_libretro.log")
            .SelectMany(File.ReadAllLines).Where(l => l.StartsWith("argument: ")).Select(l => l.Substring(10)).ToArray();
        CustomTextureTests.WriteImages("Dan");
        Menu m = StartWithMenu(out ushort port, OtherGameProgram.RegisterRoom);
        Process host = OtherGame("Dan", port, true, "\"Host\"");
        try
        {
            // Hosting, with its room's images shared.
            Assert.True(RunUntil(() => Hosting(port) && File.Exists("Dan/Saved Data/Cache/Games/Custom/poster.png"), 20));
            m.connectAddress.text = NetplayMenu.IpToCode("127.0.0.1");
            m.connect.onClick.Invoke();
            string[] things = { "Lamp", "TV", "Console" };
            Assert.True(RunUntil(() => m.status.text == "Connected to Dan" && things.All(n => GameObject.Find(n)?.GetComponent<NetworkIdentity>().netId > 0), 20));
            GameObject lamp = GameObject.Find("Lamp"), console = GameObject.Find("Console");
            Assert.Equal(new[] { new Vector3(0f, 0.85f, 1.2f), new Vector3(-1.5f, 0.5f, 2f), new Vector3(1.5f, 0.25f, 2f) }, things.Select(n => GameObject.Find(n).transform.position));
            Assert.True(RunUntil(() => console.GetComponent<GameSystem>().GameMedium != null));
            // The poster shows the host's image, fetched from it.
            Assert.True(RunUntil(() => CustomTextureTests.PosterImage() != null));
            Assert.Equal(Color.green, Pixels(CustomTextureTests.PosterImage())[0]);

            foreach (string line in new[] { "Mouse0 0.1", "1", "Mouse2 0.05" }) host.StandardInput.WriteLine(line);
            Assert.True(RunUntil(() => lamp.transform.position.z > 2.5f, 20));

            LookAt(console.transform.position);
            Assert.Same(console, SelectableManager.SelectedObject);
            Hold(0.05f, KeyCode.F);
            Assert.True(RunUntil(() => Launched(".").Contains("--connect") && Launched("Dan").Contains("--host"), 30));
            Assert.True(console.GetComponent<Animator>().GetBool("On"));
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }
        finally
        {
            Quit(host);
        }
    }

    // This game in VR as the guest of another (the start) that hosts the start's room: the plug that the
    // guest's hand carries out of the console's socket is drawn on the host by the cable's curve from
    // that plug, and the lamp that the guest trashes is gone on the host too (the host prints what it
    // shows: OtherGameProgram.Report).
    [Fact]
    public void AGuestsCableBeingPluggedAndTrashReachTheHost()
    {
        ushort port = FreePort();
        Process host = OtherGame("Dan", port, true, "\"Host\"");
        try
        {
            VRScene.Start("Oculus", scene: OtherGameProgram.RegisterRoom);
            LiteNetLib4MirrorTransport.Singleton.port = port;
            Assert.True(RunUntil(() => Hosting(port), 20));
            Engine.TypeGUI("Client", "127.0.0.1");
            Engine.Frame();
            Engine.PressGUI("Client");
            Assert.True(RunUntil(() => !NetworkServer.active && new[] { "Lamp", "Console" }.All(n => GameObject.Find(n)?.GetComponent<NetworkIdentity>().netId > 0), 20));
            GameObject lamp = GameObject.Find("Lamp");
            CablePlug plug = GameObject.Find("Console").GetComponentInChildren<CableSocket>().plug;
            HandGrabber hand = HandGrabber.HandGrabbers[(int)HandType.Right];

            // The right hand closes on the plug and carries it up out of its socket.
            VRScene.Reach("R", plug.transform.position + plug.transform.forward * 0.02f);
            Engine.RunFor(0.05f);
            Engine.VRControls["RHandTrigger"] = 1f;
            Engine.Frame();
            Assert.Same(plug.GetComponent<HandGrabbable>(), hand.GrabbedObject);
            VRScene.Reach("R", plug.transform.position + new Vector3(0f, 0.4f, -0.3f));
            // The curve starts 5 cm behind the plug.
            Vector3 DrawnFrom() => otherOutput.LastOrDefault(l => l.StartsWith("curve "))?.Split(' ').Skip(1).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray() is float[] p ? new Vector3(p[0], p[1], p[2]) : Vector3.zero;
            Assert.True(RunUntil(() => Vector3.Distance(DrawnFrom(), plug.transform.position - plug.transform.forward * 0.05f) < 0.001f, 10), "drawn from " + DrawnFrom());

            // Let go in the air, the plug goes; the hand takes the lamp over the trash bin and lets go.
            Engine.VRControls["RHandTrigger"] = 0f;
            Engine.RunFor(0.1f);
            TrashItemButton bin = ObjectScene.TrashBin(new Vector3(0.8f, 1.2f, 0.5f));
            VRScene.Reach("R", lamp.transform.position + Vector3.up * 0.3f);
            Engine.RunFor(0.05f);
            Engine.VRControls["RHandTrigger"] = 1f;
            Engine.Frame();
            Assert.Same(lamp.GetComponent<HandGrabbable>(), hand.GrabbedObject);
            VRScene.Reach("R", bin.transform.position);
            Engine.RunFor(0.2f);
            Assert.Same(lamp, TrashItemButton.TrashingObject);
            Engine.VRControls["RHandTrigger"] = 0f;
            Assert.True(RunUntil(() => otherOutput.Contains("lamp gone"), 10));
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }
        finally
        {
            Quit(host);
        }
    }

    [Fact]
    public void AConnectionAttemptCanBeCancelledAndAnUnreachableHostIsReported()
    {
        Menu m = StartWithMenu(out ushort port);
        m.connectAddress.text = "127.0.0.1";

        m.connect.onClick.Invoke();
        Assert.True(RunUntil(() => NetworkClient.active && !NetworkClient.isLocalClient));
        Run(0.05f);
        Assert.Equal("Cancel Connection Attempt", m.ConnectLabel);
        Assert.Equal("Connecting to 127.0.0.1", m.status.text);
        m.connect.onClick.Invoke();
        Assert.True(RunUntil(() => NetworkServer.active && NetworkPlayer.Instance != null));
        Assert.Contains("Connection Attempt Cancelled.", m.log.text);

        LiteNetLib4MirrorTransport.Singleton.maxConnectAttempts = 2;
        LiteNetLib4MirrorTransport.Singleton.reconnectDelay = 50;
        m.connect.onClick.Invoke();
        Assert.True(RunUntil(() => NetworkClient.active && !NetworkClient.isLocalClient));
        Assert.True(RunUntil(() => NetworkServer.active && NetworkPlayer.Instance != null));
        Assert.Contains("Could not connect to host.", m.log.text);
        Assert.Equal("Offline", m.status.text);

        // A name longer than DNS allows fails before any lookup leaves the machine.
        m.connectAddress.text = new string('a', 300);
        m.connect.onClick.Invoke();
        Assert.True(RunUntil(() => m.log.text.Contains("Could not resolve address.")));
        Assert.True(NetworkClient.isLocalClient);
    }

    // Another game (the start) joins this one's room with its name and a colour the host gives it,
    // renames from its panel, and stopping hosting ends its connection.
    [Fact]
    public void AGuestJoinsThePlayerListAndLeavesWhenHostingStops()
    {
        Menu m = StartWithMenu(out ushort port);
        m.showPlayerNames.value = 2;
        m.host.onClick.Invoke();
        Process guest = OtherGame("Bob", port, false, "\"Client\"=127.0.0.1", "\"Client\"");
        try
        {
            Assert.True(RunUntil(() => m.log.text.Contains("Bob has joined the room.") && m.Rows.Any(r => r.playerName.text == "Bob"), 20));
            Assert.Equal("2 players", m.playerCount.text);
            LobbyPlayer row = m.Rows.Single(r => r.networkPlayer != NetworkPlayer.Instance);
            NetworkPlayer bob = row.networkPlayer;
            Assert.Equal(Color.HSVToRGB(bob.Hue, 0.47f, 1f), row.color.color);
            Assert.True(row.kick.gameObject.activeSelf);
            Assert.True(bob.GetComponentsInChildren<Renderer>(true).Single(r => r.name == "NameTag").gameObject.activeSelf);

            guest.StandardInput.WriteLine("\"Name:\"=Carl");
            Assert.True(RunUntil(() => row.playerName.text == "Carl"));

            m.host.onClick.Invoke();
            Assert.True(RunUntil(() => NetworkPlayer.Players.Count == 1 && NetworkServer.connections.Count == 1 && !LiteNetLib4MirrorTransport.Singleton.ServerActive()));
            Assert.Contains("You've stopped hosting.", m.log.text);
            Assert.DoesNotContain("has stopped hosting.", m.log.text);
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }
        finally
        {
            Quit(guest);
        }
    }

    [Fact]
    public void NameAndColourAreSavedAndSentAndTheirEmptyValuesGetDefaults()
    {
        Menu m = StartWithMenu(out _);
        NetworkPlayer player = NetworkPlayer.Instance;
        Assert.Equal("Ann", m.nickname.text);

        m.nickname.onEndEdit.Invoke("Cleo");
        m.color.value = 0.25f;
        Run(0.05f);
        Assert.Equal("Cleo", Settings.PlayerName);
        Assert.Equal("Cleo", player.playerName);
        Assert.Equal(0.25f, Settings.PlayerHue);
        Assert.Equal(0.25f, player.Hue);
        Assert.True(m.colorHandle.enabled);

        m.nickname.onEndEdit.Invoke("");
        m.resetColor.onClick.Invoke();
        Run(0.05f);
        Assert.Null(Settings.PlayerName);
        Assert.Equal("Player 1", player.playerName);
        Assert.Equal(-1f, Settings.PlayerHue);
        Assert.Equal(0.575f, player.Hue);
        Assert.False(m.colorHandle.enabled);
        Assert.Equal(0.25f, m.color.value);
    }

    [Fact]
    public void TheFileServerGivesTheWhitelistedCoresAndNothingOutsideTheCache()
    {
        foreach (var (system, core) in new[] { ("NES", "fceumm_libretro"), ("SNES", "snes9x_libretro") })
        {
            WriteText($"Games/{system}/media.txt", $"core = \"{core}\"");
            File.WriteAllText($"Games/{system}/Game.rom", "rom");
            WriteText($"Retroarch/cores/{core}.dll", "build of " + core);
        }
        WriteText("Saved Data/Cache/cores/snes9x_libretro.dll", "shared before");
        var crc = new System.IO.Hashing.Crc32();
        crc.Append(Encoding.ASCII.GetBytes("build of fceumm_libretro"));
        File.WriteAllText("Saved Data/Cache/corecrc.txt", "fceumm_libretro.dll 0x" + crc.GetCurrentHashAsUInt32().ToString("X8") + "\n");
        File.WriteAllText("Saved Data/Cache2.txt", "not shared");
        Menu m = StartWithMenu(out ushort port);

        m.host.onClick.Invoke();
        Assert.True(RunUntil(() => File.Exists("Saved Data/Cache/cores/fceumm_libretro.dll") && !File.Exists("Saved Data/Cache/cores/snes9x_libretro.dll")));

        HttpResponseMessage shared = Get(port, "/Saved%20Data/Cache/cores/fceumm_libretro.dll");
        Assert.Equal(HttpStatusCode.OK, shared.StatusCode);
        Assert.Equal("build of fceumm_libretro", shared.Content.ReadAsStringAsync().Result);
        foreach (string path in new[] { "/Saved%20Data/Cache/cores/snes9x_libretro.dll", "/Saved%20Data/settings.ini", "/Saved%20Data/Cache/..%2Fsettings.ini", "/Saved%20Data/Cache/..%2F..%2FSaved%20Data/Cache2.txt" })
        {
            HttpResponseMessage response = Get(port, path);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.EndsWith(" not found.", response.Content.ReadAsStringAsync().Result);
        }
    }

    [Fact]
    public void KeysTypeIntoTheFocusedFieldAndReturnEndsTheEdit()
    {
        Menu m = StartWithMenu(out _);
        var events = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        UnityEngine.Object.DontDestroyOnLoad(events);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(m.nickname.gameObject);
        Run(0.05f);
        Assert.True(NetplayMenu.IsFocusingInputField);

        void Type(params KeyCode[] keys)
        {
            Engine.PressKeys(keys.Take(keys.Length - 1));
            Engine.Frame();
            Engine.PressKeys(keys);
            Engine.Frame();
            Engine.PressKeys(new KeyCode[0]);
            Engine.Frame();
        }
        Type(KeyCode.LeftShift, KeyCode.Z);
        Type(KeyCode.O);
        Type(KeyCode.E);
        Type(KeyCode.RightShift, KeyCode.Minus);
        Type(KeyCode.Keypad7);
        Type(KeyCode.KeypadPeriod);
        Type(KeyCode.KeypadMinus);
        Type(KeyCode.Backspace);
        Assert.Equal("Zoe_7.", m.nickname.text);

        Type(KeyCode.Return);
        Assert.False(NetplayMenu.IsFocusingInputField);
        Assert.Equal("Zoe_7.", Settings.PlayerName);
        Assert.Equal("Zoe_7.", NetworkPlayer.Instance.playerName);
    }

    [Fact]
    public void OnlyAddressesBecomeCodesAndOnlyCodesBecomeAddresses()
    {
        Assert.Equal("[Error]", NetplayMenu.IpToCode("[Error]"));
        Assert.Equal("1.2.3.4", NetplayMenu.CodeToIp("1.2.3.4"));
        Assert.Equal("12345678", NetplayMenu.CodeToIp("12345678"));
        Assert.Equal("myhost12", NetplayMenu.CodeToIp("myhost12"));
    }
}

// The netplay tests' other game with a room: the start, run from this assembly (`dotnet Tests.dll`)
// with the room scene that the tests build, as both games' builds hold the same scene.
static class OtherGameProgram
{
    static int Main(string[] args) => Program.Run(args, () => { RegisterRoom(); Engine.FrameEnded += Report; });

    // Prints what this game shows of its guests' doings when it changes: the first point of the curve
    // drawn for a cable being plugged, and that the lamp is gone.
    static string shown;
    static GameObject lamp;
    static void Report()
    {
        if (lamp is null) lamp = GameObject.Find("Lamp");
        NetworkCable cable = UnityEngine.Object.FindObjectOfType<NetworkCable>();
        Vector3 from = cable != null && cable.GetComponent<LineRenderer>().enabled ? cable.hintControlPoints[0] : Vector3.zero;
        string now = !(lamp is null) && lamp == null ? "lamp gone" : FormattableString.Invariant($"curve {from.x} {from.y} {from.z}");
        if (now != shown) Console.WriteLine(shown = now);
    }

    // The room: a floor lamp where the view rests at the start, a TV, and a console with its game
    // (Games\SNES\Game.sfc on a cartridge of the medium type SNES) cabled to it; a poster and a floor
    // with custom images.
    internal static void RegisterRoom()
    {
        PlayTests.RegisterMedium("SNES");
        GameTest.RegisterRoom(() =>
        {
            GameTest.Thing("Lamp", new Vector3(0f, 0.85f, 1.2f)).transform.localScale = new Vector3(0.3f, 1.7f, 0.3f);
            GameObject tv = PlayTests.BuildTv();
            tv.transform.position = new Vector3(-1.5f, 0.5f, 2f);
            GameObject console = PlayTests.BuildConsole("SNES", "Games\\SNES\\Game.sfc", tv);
            console.transform.position = new Vector3(1.5f, 0.25f, 2f);
            console.transform.localScale = Vector3.one * 0.5f;
            CustomTextureTests.Surfaces();
        });
    }
}
