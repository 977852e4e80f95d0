/*
 * Ties an emulated console object to its Retroarch component, its screen and the game medium
 * inserted in it, and keeps these in sync over a Mirror network. The server resolves the starting
 * medium and screen in Start and stores their net ids in SyncVars. Clients wait in LateStart until
 * those ids have spawned locally before attaching them. Setting Screen runs ConnectScreen, which
 * detaches the previous ScreenController and hands the Retroarch texture share to the new one. A
 * static ControlledSystem marks the single system that receives player input, and Update maps
 * engage-button long presses to power on, power off or taking control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System.Linq;
using EmuVR.InputManager;
using System;

public class GameSystem : NetworkBehaviour
{
    [SyncVar]
    [SerializeField] public string systemName;
    /// <summary>
    /// Path of the loaded game, set by the Game setter (empty when the game is null) or by
    /// SetStartingGame; the server reads it in Start to spawn the matching medium.
    /// </summary>
    [SerializeField][Space] string gamePath;
    /// <summary>
    /// Slot claimed in the static portSlots table, or -1 when none is held.
    /// </summary>
    [NonSerialized]
    [SyncVar] public int portIndex = -1;
    /// <summary>
    /// GUID created in Start; the screen's SharingName is built from it, so each system's texture
    /// share has a distinct name.
    /// </summary>
    string sharingName;
    ScreenController screenController;
    Retroarch retroarch;
    Selectable selectable;
    CableSocket avCableSocket;
    /// <summary>
    /// True when this object carries its own ScreenController; set only on the server in Start and
    /// read by ConnectScreen to re-enable a system whose built-in screen is released.
    /// </summary>
    bool hasOwnScreen = false;
    LongPressControl longPressControl;

    /// <summary>
    /// Set by the server at the end of Start; LateStart on clients waits for it before reading
    /// screenNetId and gameMediumObjectNetId.
    /// </summary>
    [SyncVar] bool isReady = false;
    [NonSerialized]
    [SyncVar] public bool retroarchIsRunning = false;

    /// <summary>
    /// Chosen by RandomEvent on the server; null means no event.
    /// </summary>
    [NonSerialized]
    [SyncVar] public string randomEventUrl;

    Game _game;
    public GameSystemState SystemState { get; private set; }
    /// <summary>
    /// Connected means ConnectScreen found a ScreenController on the current Screen.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            return screenController != null;
        }
    }
    /// <summary>
    /// With no state component yet, the socket counts as available.
    /// </summary>
    public bool IsSocketAvailable
    {
        get
        {
            return SystemState == null || SystemState.IsSocketAvailable;
        }
    }

    public ScreenController ScreenController
    {
        get
        {
            return screenController;
        }
    }
    public Game Game
    {
        get
        {
            return _game;
        }
        // Changing the game while Retroarch runs asks SystemState to power off, passing whether
        // this instance is a pure client.
        set
        {
            _game = value;

            if (retroarch)
            {
                retroarch.game = value;

                if (retroarch.isRunning)
                {
                    SystemState.Power(false, isClientOnly);
                }
            }

            gamePath = value == null ? string.Empty : value.path;
        }
    }

    /// <summary>
    /// Net id of the inserted medium, written only on the server; 0 means no medium or one without
    /// a NetworkIdentity, and clients resolve it in LateStart.
    /// </summary>
    [SyncVar] uint gameMediumObjectNetId;
    GameObject gameMediumObject;

    GameMedium _gameMedium;
    public GameMedium GameMedium
    {
        get
        {
            return _gameMedium;
        }
        // Also sets Game, which updates gamePath and Retroarch; on the server the medium's net id
        // is synced and a new random event is rolled.
        set
        {
            _gameMedium = value;
            Game = value ? value.game : null;
            gameMediumObject = value ? value.gameObject : null;

            if (isServer)
            {
                if (gameMediumObject && gameMediumObject.GetComponent(out NetworkIdentity identity))
                {
                    gameMediumObjectNetId = identity.netId;
                }
                else
                {
                    gameMediumObjectNetId = 0;
                }

                RandomEvent();
            }
        }
    }

    public string GamePath
    {
        get
        {
            return gamePath;
        }
    }

    public bool HasMouseInput
    {
        get
        {
            return Game != null && Game.mouse;
        }
    }
    public bool HasKeyboardInput
    {
        get
        {
            return Game != null && Game.keyboard;
        }
    }
    public bool HasLightgun
    {
        get
        {
            return Game != null && Game.lightgun;
        }
    }

    /// <summary>
    /// Screen as of the last ConnectScreen call, compared against Screen to detect a change and
    /// tear down the old ScreenController.
    /// </summary>
    [Space]
    GameObject _previousScreen;
    /// <summary>
    /// Net id of the screen, written only on the server; 0 means none.
    /// </summary>
    [SyncVar] uint screenNetId;
    [SerializeField] GameObject _screen;
    public GameObject Screen
    {
        get
        {
            return _screen;
        }
        // ConnectScreen runs only in play mode, so assigning in the editor just stores the object.
        set
        {
            _screen = value;

            if (isServer)
            {
                if (_screen && _screen.GetComponent(out NetworkIdentity identity))
                {
                    screenNetId = identity.netId;
                }
                else
                {
                    screenNetId = 0;
                }
            }

            if (Application.isPlaying)
            {
                ConnectScreen();
            }
        }
    }


    /// <summary>
    /// Static, so at most one system in the scene receives input at a time.
    /// </summary>
    static GameSystem _controlledSystem;
    public static GameSystem ControlledSystem
    {
        get
        {
            return _controlledSystem;
        }
        // The old system's input is disabled first; when clearing, the cursor lock is released. A
        // new system gets input enabled, any manually selected plug is cleared, the window is
        // activated for mouse or keyboard games, and the cursor is locked for mouse or light gun.
        set
        {
            if (_controlledSystem && _controlledSystem.retroarch) _controlledSystem.retroarch.InputEnabled = false;

            if (value == null && _controlledSystem != null)
            {
                if (!PlayerVRSetup.VREnabled && (_controlledSystem.HasMouseInput || _controlledSystem.HasLightgun))
                {
                    PlayerController.SetLockedCursor(false, false);
                }

                if (PlayerVRSetup.VREnabled)
                {
                    PlayerController.SetLockedCursor(false, false);
                    PlayerController.SetLockedCursor(false, false, false);
                }
            }

            _controlledSystem = value;

            if (_controlledSystem)
            {
                if (_controlledSystem.retroarch) _controlledSystem.retroarch.InputEnabled = true;

                CablePlug.ManualSelectedPlug = null;

                if (_controlledSystem.HasMouseInput || _controlledSystem.HasKeyboardInput)
                {
                    WindowManager.ActivateWindow();
                }

                if (_controlledSystem.HasMouseInput || _controlledSystem.HasLightgun)
                {
                    PlayerController.SetLockedCursor(true);
                }

                if (_controlledSystem.HasLightgun)
                {
                    Analytics.lightGun = true;
                }

                Analytics.SendSystem(_controlledSystem.Game?.media);
            }
        }
    }
    public static bool ControlledHasMouseInput
    {
        get
        {
            return ControlledSystem != null && ControlledSystem.HasMouseInput;
        }
    }
    public static bool ControlledHasKeyboardInput
    {
        get
        {
            return ControlledSystem != null && ControlledSystem.HasKeyboardInput;
        }
    }
    public static bool ControlledHasLightgunInput
    {
        get
        {
            return ControlledSystem != null && ControlledSystem.HasLightgun;
        }
    }
    /// <summary>
    /// True only while the controlled system's screen is receiving the shared texture.
    /// </summary>
    public static bool ControlledCanReceiveCommand
    {
        get
        {
            return ControlledSystem != null && ControlledSystem.ScreenController != null && ControlledSystem.ScreenController.receivingTexture;
        }
    }

    /// <summary>
    /// Points every female AV Socket child back to this system, keeps the last system-side AV
    /// CableSocket found, then reuses or adds a GameSystemState linked back here.
    /// </summary>
    void Awake()
    {
        foreach (var socket in GetComponentsInChildren<Socket>().Where(socket => socket.socketType == Socket.SocketType.AV && socket.isFemale))
        {
            socket.gameSystem = this;
        }

        foreach (var socket in GetComponentsInChildren<CableSocket>())
        {
            if (socket.isSystem && socket.socketType == CableSocket.SocketType.AV)
            {
                avCableSocket = socket;
            }
        }

        SystemState = gameObject.GetComponent(out GameSystemState state) ? state : gameObject.AddComponent<GameSystemState>();
        SystemState.gameSystem = this;
    }

    /// <summary>
    /// Retroarch is added here at runtime, so it is null until Start has run; the server then
    /// spawns the starting medium, resolves the screen and sets isReady.
    /// </summary>
    void Start()
    {
        // Sharing name for Retroarch
        sharingName = Guid.NewGuid().ToString();
        retroarch = gameObject.AddComponent<Retroarch>();
        retroarch.sharingName = sharingName;

        selectable = GetComponent<Selectable>() ?? GetComponentInChildren<Selectable>();

        longPressControl = new LongPressControl(this);

        if (isServer)
        {
            if (!string.IsNullOrEmpty(gamePath))
            {
                GameMedium medium = GamesManager.GetMedium(gamePath);

                if (medium)
                {
                    NetworkServer.Spawn(medium.gameObject);

                    NetworkPlayer.AttachMediumLocal(gameObject, medium.gameObject);
                }
            }

            // Re-assigning the serialized screen runs the setter, so screenNetId is written from
            // the object and ConnectScreen is called.
            Screen = Screen;// for desynced netIds order

            hasOwnScreen = GetComponent<ScreenController>() != null;

            // A system with its own ScreenController and no external screen uses itself.
            if (Screen == null && hasOwnScreen)
            {
                Screen = gameObject;
            }

            ManualConnectScreenCable();

            isReady = true;
        }

        StartCoroutine(LateStart());
    }
    /// <summary>
    /// Does work only on clients: it waits a frame, then until GamesManager and isReady are set,
    /// then until each synced net id appears in NetworkIdentity.spawned, so nothing is attached
    /// before it exists locally.
    /// </summary>
    IEnumerator LateStart()
    {
        if (!isServer)
        {
            yield return null;

            while (!GamesManager.IsReady || !isReady)
            {
                yield return null; // wait for medium
            }


            // A zero id means the server had no screen with a NetworkIdentity, so nothing is
            // awaited.
            if (screenNetId > 0)
            {
                NetworkIdentity identity;
                while (!NetworkIdentity.spawned.TryGetValue(screenNetId, out identity))
                {
                    yield return null; // wait for screen
                }

                Screen = identity.gameObject;
                ConnectScreen();
                ManualConnectScreenCable();
            }

            if (gameMediumObjectNetId > 0)
            {
                NetworkIdentity identity;
                while (!NetworkIdentity.spawned.TryGetValue(gameMediumObjectNetId, out identity))
                {
                    yield return null; // wait for medium
                }

                gameMediumObject = identity.gameObject;
                var medium = gameMediumObject.GetComponent<GameMedium>();


                // The medium is attached only once its game has a non-empty path.
                while (string.IsNullOrEmpty(medium.game.path))
                {
                    yield return null; // wait for path
                }

                NetworkPlayer.AttachMediumLocal(this.gameObject, gameMediumObject);
            }

            for (var i = 0; i < 3; ++i) yield return null; // Waiting some framess to see if TV has to be open.


            // A client that joins while the synced state is on powers the system on locally too.
            if (isClientOnly && SystemState.IsOn)
            {
                SystemState.Power(true, true);
            }
        }
    }

    void Update()
    {
        // Only the server powers off after Retroarch reports it stopped past its tolerance.
        if (isServer && retroarch.HasStoppedAfterTolerance && SystemState.IsOn)
        {
            SystemState.Power(false, false);
        }

        if (InputManager.GetButtonDown(Button.DisengageSystem))
        {
            EmptyControlledSystem();
        }

        // Engage handling applies when the system, its medium or its screen is selected, or when
        // the system or screen is carried.
        if (selectable.Selected || (gameMediumObject != null && SelectableManager.SelectedObject == gameMediumObject) || ObjectGrabber.carriedObject == gameObject
            || Screen != null && (SelectableManager.SelectedObject == Screen || ObjectGrabber.carriedObject == Screen)
        )
        {
            // On press start, a running Retroarch starts the long-press timer; otherwise a
            // connected screen powers the system on.
            if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Begin))
            {
                if (retroarch.isRunning)
                {
                    longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.StartTimer);
                }
                else if (screenController)
                {
                    SystemState.Power(true, SystemState.IsOn);
                }
            }
            // A completed long press powers the system off.
            if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Triggered))
            {
                SystemState.Power(false, false);
            }
            // A short press on a running system turns on a screen whose TV is off when the screen
            // is the target, and otherwise takes control.
            if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Canceled) && retroarch.isRunning)
            {
                if (SelectableManager.SelectedObject == Screen || ObjectGrabber.carriedObject == Screen)
                {
                    if (!screenController.tvOn)
                    {
                        screenController.TVToggle(true);
                    }
                    else
                    {
                        ControlledSystem = this;
                    }
                }
                else
                {
                    ControlledSystem = this;
                }
            }
        }

        if (selectable.Selected || ObjectGrabber.carriedObject == gameObject || (gameMediumObject != null && SelectableManager.SelectedObject == gameMediumObject))
        {
            if (InputManager.GetButtonDown(Button.ToggleTV))
            {
                SystemState.ToggleOpen();
            }
        }


        // Only the active server writes the SyncVar, and only when it differs; a stop also clears
        // randomEventUrl through RandomEvent(true).
        if (NetworkServer.active)
        {
            if (retroarchIsRunning != (retroarch && retroarch.isRunning))
            {
                retroarchIsRunning = retroarch && retroarch.isRunning;

                if (!retroarchIsRunning)
                {
                    RandomEvent(true);
                }
            }
        }
    }

    /// <summary>
    /// Turning off always closes Retroarch and returns true; turning on opens it only when it has a
    /// game, else returns false. A successful power-on on a non-client-only instance may also
    /// switch the screen's TV on.
    /// </summary>
    public bool Power(bool on)
    {
        bool result = false;

        if (!on)
        {
            retroarch.Close();
            result = true;
        }
        else
        {
            if (retroarch.HasGame)
            {
                retroarch.Open();
                result = true;
            }
        }

        if (on && result && screenController != null && screenController.tvOn != enabled && !isClientOnly)
        {
            screenController.TVToggle(true);
        }

        return result;
    }

    public void ResetSystem()
    {
        retroarch.SendReset();
    }

    public void EmptyControlledSystem()
    {
        if (ControlledSystem == this)
        {
            ControlledSystem = null;
        }
    }

    /// <summary>
    /// Releases control and, on the server, powers the state off if it was on.
    /// </summary>
    public void OnLostRetroarch()
    {
        EmptyControlledSystem();
        if (isServer && SystemState.IsOn)
        {
            SystemState.Power(false, false);
        }
    }

    /// <summary>
    /// Draws a debug line only to an external screen; a built-in screen gets none.
    /// </summary>
    void DrawCable()
    {
        if (Screen != null && Screen != gameObject)
        {
            Debug.DrawLine(Screen.transform.position, transform.position, Color.magenta);
        }
    }

    /// <summary>
    /// Cached so DelayedStopSystem reuses one wait object.
    /// </summary>
    WaitForSeconds emptyScreenShutdownWait = new WaitForSeconds(10);
    /// <summary>
    /// Any screen change drops control. The old ScreenController gets a dummy share name and off
    /// texture; if the old screen is a disabled system with its own screen, it is re-enabled and
    /// takes itself back as its screen.
    /// </summary>
    void ConnectScreen()
    {
        if (_previousScreen != Screen)
        {
            EmptyControlledSystem();
        }

        if (_previousScreen != null && _previousScreen != Screen)
        {
            screenController.connectedGameSystem = null;
            screenController.retroarch = null;
            screenController.SharingName = "EmuVR dummy";
            screenController.EnableOffTexture();

            GameSystem system = _previousScreen.GetComponent<GameSystem>();

            if (system && system.hasOwnScreen && !system.enabled && system != this)
            {
                screenController.connectedGameSystem = system;
                system.enabled = true;
                system.Screen = system.gameObject;
            }
        }

        // A system living on the new screen object is detached and disabled, so only one system
        // drives that ScreenController.
        if (Screen != null)
        {
            GameSystem system = Screen.GetComponent<GameSystem>();

            if (system && system.enabled && system != this)
            {
                system.Screen = null;
                system.enabled = false;
            }

            screenController = Screen.GetComponent<ScreenController>();

            if (screenController && sharingName != "")
            {
                screenController.SharingName = "EmuVR " + sharingName;
                screenController.retroarch = retroarch;
            }

            // If the emulator already runs, texture sharing restarts on the new screen and its TV
            // is switched on.
            if (retroarch && retroarch.isRunning)
            {
                screenController.OnTextureShareStart(null);

                if (!screenController.tvOn)
                {
                    screenController.TVToggle(true);
                }
            }

            screenController.connectedGameSystem = this;
        }
        else
        {
            // With no screen, a running Retroarch gets an all-zero PAN command, and a shutdown is
            // scheduled in case the system stays screenless for 10 seconds.
            if (screenController)
            {
                screenController.retroarch = null;
            }

            screenController = null;

            if (retroarch && retroarch.isRunning)
            {
                retroarch.SendCommand("PAN 0 0 0 0", true);
            }

            // Stopping by name first keeps only one pending shutdown; starting by name is what
            // lets StopCoroutine match it.
            StopCoroutine("DelayedStopSystem");
            StartCoroutine("DelayedStopSystem");
        }

        _previousScreen = Screen;
    }

    IEnumerator DelayedStopSystem()
    {
        yield return emptyScreenShutdownWait;

        if (Screen == null && retroarch && retroarch.isRunning)// Short delayed checkup because Screen.Equals is too expensive on each frame
        {
            SystemState.Power(false, false);
        }
    }

    /// <summary>
    /// Connects this system's AV socket to the last non-system AV CableSocket under an external
    /// screen; built-in screens are skipped.
    /// </summary>
    void ManualConnectScreenCable()
    {
        if (avCableSocket != null && Screen != null && Screen != gameObject)
        {
            CableSocket screenSocket = null;

            foreach (var socket in Screen.GetComponentsInChildren<CableSocket>())
            {
                if (!socket.isSystem && socket.socketType == CableSocket.SocketType.AV)
                {
                    screenSocket = socket;
                }
            }

            if (screenSocket != null)
            {
                avCableSocket.ManualConnect(screenSocket);
            }
        }
    }

    /// <summary>
    /// Requires a connected screen, since screenController is null otherwise.
    /// </summary>
    public GameObject GetScreenMeshObject()
    {
        return screenController.GetScreen();
    }

    public void SetStartingGame(string path)
    {
        gamePath = path;
    }

    /// <summary>
    /// Static table shared by every GameSystem; true marks a taken slot.
    /// </summary>
    static bool[] portSlots = new bool[100]; // 100 slots max is more than enough
    /// <summary>
    /// Releases any held slot first, then claims the lowest free index, e.g. with slots 0 and 1
    /// taken portIndex becomes 2; if every slot is taken, portIndex is left unchanged.
    /// </summary>
    public void GetAvailablePort()
    {
        if (portIndex >= 0) ReleasePort();

        for (var i = 0; i < portSlots.Length; ++i)
        {
            if (portSlots[i] == false)
            {
                portSlots[i] = true;
                portIndex = i;
                return;
            }
        }
    }
    /// <summary>
    /// Only the server frees the slot.
    /// </summary>
    public void ReleasePort()
    {
        if (isServer && portIndex >= 0)
        {
            portSlots[portIndex] = false;
            portIndex = -1;
        }
    }

    /// <summary>
    /// Server only. A reset or missing game clears the URL; otherwise a roll happens only when
    /// Settings.RandomEvents is at least 2 and a uniform draw does not exceed RandomGameChance,
    /// e.g. a chance of 0.25 passes about a quarter of rolls.
    /// </summary>
    void RandomEvent(bool reset = false)
    {
        if (!isServer) return;

        if (Game == null || reset)
        {
            randomEventUrl = null;
            return;
        }

        if (Settings.RandomEvents < 2 || Settings.RandomGameChance < UnityEngine.Random.Range(0.0000001f, 1f)) return;

        // Video media pick one of four URLs, and the last covers draws 3 and 4, so it is twice as
        // likely. PlayStation picks one of two evenly, and other media keep the previous value.
        if (Game.media.StartsWith("Video ("))
        {
            int rand = UnityEngine.Random.Range(0, 5);

            if (rand == 0)
            {
                randomEventUrl = "https://media.example/ee/sp1.mp4";
            }
            else if (rand == 1)
            {
                randomEventUrl = "https://media.example/ee/sp2.mp4";
            }
            else if (rand == 2)
            {
                randomEventUrl = "https://media.example/ee/sp3.mp4";
            }
            else
            {
                randomEventUrl = "https://media.example/ee/r1.mp4";
            }
        }
        else if (Game.media == "PlayStation")
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                randomEventUrl = "https://media.example/ee/p1.mp4";
            }
            else
            {
                randomEventUrl = "https://media.example/ee/p2.mp4";
            }
        }
    }

    /// <summary>
    /// Any focus change releases control of a system that uses mouse or keyboard.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (ControlledHasMouseInput || ControlledHasKeyboardInput)
        {
            ControlledSystem = null;
        }
    }
}
