/*
 * Launches and supervises an external retroarch.exe process for one game system, talking to it
 * through redirected standard input and output. Open either launches at once through OpenInternal
 * or, for network clients, first waits in OpenClient for a remote core download. OpenInternal
 * builds the command line, starts the process and starts a once-per-second TTL coroutine. While it
 * runs, Update forwards keyboard, virtual gamepad and resync input as text commands through
 * SendCommand, and DataReceived reads lines the process writes back. Close, the Exited handler and
 * OnDestroy end the run and release the system's port, and static helpers apply host-mode changes
 * or closing to every instance in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mirror;
using UnityEngine;
using UnityEngine.Analytics;

public class Retroarch : MonoBehaviour
{
    /// <summary>
    /// Absolute Retroarch folder, set once in StaticInit; it is both the process working directory
    /// and where the exe is found.
    /// </summary>
    private static string retroarchFolder;
    private static string tempCache;
    /// <summary>
    /// Last seen value of PlayerVRSetup.HasInputFocus, so Update sends SETINPUT only when focus
    /// changes.
    /// </summary>
    private bool lastAllowInput = true;
    private static bool riftAudio = false;
    /// <summary>
    /// Every KeyCode value, cached once because Update scans the whole list each frame.
    /// </summary>
    private static KeyCode[] keyCodes;
    private GameSystem gameSystem;
    /// <summary>
    /// Stops a second OpenClient from running while one is still waiting.
    /// </summary>
    private bool loadingCore;
    private Process process;
    /// <summary>
    /// One reused one-second realtime wait for SendTTLUpdate, so the interval ignores
    /// Time.timeScale.
    /// </summary>
    private WaitForSecondsRealtime ttlWait = new WaitForSecondsRealtime(1);
    /// <summary>
    /// Passed right after --emuvr without quoting; Start sets it to "EmuVR" when empty.
    /// </summary>
    public string sharingName;
    public Game game;
    public bool isRunning;
    /// <summary>
    /// Last value from a "VRCMD TIME n" line; Update sets it to 0 whenever nothing is running.
    /// </summary>
    [NonSerialized]
    public int videoTime;

    /// <summary>
    /// Resync hold state is static and so shared by all instances; a time of -1 means no hold is
    /// being timed.
    /// </summary>
    private static bool resyncPressed = false;
    private static float resyncPressedTime = -1;
    /// <summary>
    /// The setter sends SETINPUT even when the value is unchanged, and Update relies on that to
    /// resend the stored state.
    /// </summary>
    public bool InputEnabled
    {
        get
        {
            return _inputEnabled;
        }
        set
        {
            _inputEnabled = value;
            SendCommand("SETINPUT " + (value ? "1" : "0"));
        }
    }
    /// <summary>
    /// A game with only a url and an empty path does not count, so Open and OpenInternal refuse it.
    /// </summary>
    public bool HasGame
    {
        get
        {
            return game != null && !String.IsNullOrEmpty(game.path);
        }
    }
    public bool HasLightgunGame
    {
        get
        {
            return HasGame && game.lightgun;
        }
    }
    /// <summary>
    /// Example: with RATolerance 5 and a launch at t=100, a stopped process reads false at t=104
    /// and true at t=106.
    /// </summary>
    public bool HasStoppedAfterTolerance
    {
        get
        {
            return !isRunning && Time.unscaledTime - lastRunTime > Settings.RATolerance;
        }
    }

    /// <summary>
    /// Runs before the first scene loads, so the paths and key list are ready before any instance
    /// exists.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void StaticInit()
    {
        retroarchFolder = Path.GetFullPath("Retroarch/");
        tempCache = retroarchFolder + "temp_cache";
        keyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        // clean up old log files
        try
        {
            // Log names begin with a yyyy-MM-dd_HH-mm-ss_ stamp, so sorting puts the oldest first;
            // with 13 core logs, the first 3 leave the keep list and 10 remain.
            List<string> coreLogs = new List<string>(Directory.GetFiles(tempCache, "*_libretro.log"));
            if (coreLogs.Count > 10)
            {
                coreLogs.Sort();
                coreLogs.RemoveRange(0, coreLogs.Count - 10);
            }

            List<string> netplayLogs = new List<string>(Directory.GetFiles(tempCache, "*_netplay.log"));
            if (netplayLogs.Count > 5)
            {
                netplayLogs.Sort();
                netplayLogs.RemoveRange(0, netplayLogs.Count - 5);
            }

            // Every file in temp_cache that is not on a keep list is deleted, whatever its type.
            foreach (string path in Directory.GetFiles(tempCache))
            {
                if (!coreLogs.Contains(path) && !netplayLogs.Contains(path))
                {
                    File.Delete(path);
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    void Awake()
    {
        gameSystem = GetComponent<GameSystem>();
    }

    void Start()
    {
        if (String.IsNullOrEmpty(sharingName))
        {
            sharingName = "EmuVR";
        }
    }

    public void Open(bool inputEnabled = false)
    {
        if (isRunning || !HasGame)
            return;

        // Network clients wait for the core download unless the core is ffmpeg or a random event
        // URL is set. The coroutine runs on PlayerVRSetup.Instance rather than on this component.
        if (NetworkPlayer.IsClientOnly && game?.core != "ffmpeg_libretro" && string.IsNullOrEmpty(gameSystem.randomEventUrl))
        {
            // download any core we don't have
            // wait until event is triggered from gamesystem before opening
            PlayerVRSetup.Instance.StartCoroutine(OpenClient(inputEnabled));
        }
        else
        {
            OpenInternal(inputEnabled);
        }
    }

    IEnumerator OpenClient(bool inputEnabled)
    {
        if (loadingCore)
        {
            yield break;
        }

        loadingCore = true;

        // Keeps the Game being loaded so a game swapped in during the download is detected and not
        // launched.
        Game tempGame = game;
        RemoteCoreManager.RemoteCore remoteCore = RemoteCoreManager.GetRemoteCore(game.core);
        // wait for the core to download
        while (!remoteCore.isDone)
        {
            yield return null;
        }

        // The downloaded core path is stored on the original game even when no launch follows.
        tempGame.corePath = remoteCore.corePath;

        if (tempGame == game)
        {
            float startTime = Time.realtimeSinceStartup;
            // Waits at most 5 realtime seconds for the system to report that it wants Retroarch
            // running.
            while (!gameSystem.retroarchIsRunning && (Time.realtimeSinceStartup - startTime < 5))
            {
                yield return null;
            }

            if (gameSystem.retroarchIsRunning)
            {
                OpenInternal(inputEnabled);
            }
        }

        // wait for it to open
        yield return new WaitForSeconds(2);
        // After 2 scaled seconds, a process started here is closed if the system no longer wants
        // it running.
        if (isRunning && !gameSystem.retroarchIsRunning)
        {
            Close();
        }

        loadingCore = false;
    }

    public void OpenInternal(bool inputEnabled)
    {
        if (isRunning || !HasGame)
            return;

        // While hosting or joining netplay, cores on the netplay blacklist are not launched at
        // all.
        if ((NetworkServer.active && NetworkManager.Listening || NetworkPlayer.IsClientOnly) && GamesManager.netplaySystemBlacklist.Contains(game.core))
        {
            return;
        }

        // The url wins over the path. "Games\" paths get "..\" in front because the working
        // directory is the Retroarch folder, so "Games\snes\x.sfc" becomes "..\Games\snes\x.sfc".
        string path = String.IsNullOrEmpty(game.url) ? game.path : game.url;
        if (path.StartsWith("Games\\"))
        {
            path = "..\\" + path;
        }

        // The game's extra entries are added as they are; the regex below treats the result as a
        // list of entries split by "|".
        string appendConfig = "emuvr_override.cfg" + game.appendConfig;
        // Network clients read core options from the file kept in temp_cache instead of the local
        // override.
        string appendOptions = (NetworkPlayer.IsClientOnly ? "temp_cache\\network-core-options.cfg" : "emuvr_core_override.cfg") + game.appendOptions;
        riftAudio = PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus && !Settings.DisableRiftHeadphones;
        // The time stamp keeps log names sortable for StaticInit's cleanup, and four GUID
        // characters keep launches in the same second apart.
        string logFileCommand = QuoteArgument("./temp_cache/" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_") + Guid.NewGuid().ToString().Substring(0, 4) + "_" + game.core + ".log");

        string playerName = NetworkPlayer.Instance.playerName?.Replace("\"", "");
        // Each system gets its own port, for example portIndex 2 with base port 7777 gives 7780.
        string netplayArgs = $"--nick {QuoteArgument(playerName)} --port {(gameSystem.portIndex + NetworkManager.Port + 1)} ";
        if (NetworkServer.active && NetworkManager.Listening)
        {
            netplayArgs += "--host";
        }
        else if (NetworkPlayer.IsClientOnly)
        {
            netplayArgs += "--connect " + QuoteArgument(NetworkManager.Instance.networkAddress);
        }

        if (!NetworkManager.Listening)
        {
            // Without a listening netplay session, each "|..." entry ending in
            // emuvr_netplay_ex_override.cfg is removed, so "a.cfg|x/emuvr_netplay_ex_override.cfg"
            // becomes "a.cfg".
            appendConfig = Regex.Replace(appendConfig, @"\|[^\|]+emuvr_netplay_ex_override\.cfg", string.Empty);
            appendOptions = Regex.Replace(appendOptions, @"\|[^\|]+emuvr_netplay_ex_override\.cfg", string.Empty);
        }

        // A random event URL replaces the content path, drops all netplay arguments and empties
        // the core path below.
        if (!String.IsNullOrEmpty(gameSystem.randomEventUrl))
        {
            path = gameSystem.randomEventUrl;
            netplayArgs = "";
            if (!Application.isEditor && Settings.RandomGameChance < 0.5f && Uri.TryCreate(path, UriKind.Absolute, out Uri uri))
            {
                string filename = Path.GetFileNameWithoutExtension(uri.LocalPath);
                if (!string.IsNullOrEmpty(filename))
                {
                    AnalyticsEvent.Custom("Stats", new Dictionary<string, object>
                    {
                        { "random_events", filename }
                    });
                }
            }
        }

        // Empty slots leave only extra spaces, which the command-line split ignores. --ttl is
        // omitted when RATTL is 6, the ffmpeg core never gets netplay arguments, and Oculus audio
        // passes 2 at 72 Hz and 1 otherwise.
        string arguments = string.Format(
            "--emuvr {0} -L {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12}",
                sharingName,
                QuoteArgument(String.IsNullOrEmpty(gameSystem.randomEventUrl) ? game.corePath : ""),
                QuoteArgument(path),
                inputEnabled ? "--enable-input" : "",
                Settings.HasDebugMode(Settings.DebugMode.Retroarch) ? "--show-window" : "",
                riftAudio ? "--oculus-audio " + (UnityEngine.XR.XRDevice.refreshRate == 72 ? "2" : "1") : "",
                game.keyboard ? "--game-focus" : "",
                game.lightgun ? "--lightgun" : "",
                Settings.RATTL != 6 ? "--ttl " + Settings.RATTL : "",
                "--log-file " + logFileCommand,
                "--appendconfig " + QuoteArgument(appendConfig),
                "--appendoptions " + QuoteArgument(appendOptions),
                game.core == "ffmpeg_libretro" ? "" : netplayArgs);

        if (Settings.HasDebugMode(Settings.DebugMode.Retroarch))
        {
            GUIUtility.systemCopyBuffer = "retroarch.exe " + arguments.Replace(sharingName, "test123");
        }

        // Standard input is always redirected because every command goes through it; outside debug
        // mode, output is redirected too and the window is hidden.
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
        };

        if (!Settings.HasDebugMode(Settings.DebugMode.Retroarch))
        {
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
        }

        startInfo.WorkingDirectory = retroarchFolder;
        startInfo.FileName = retroarchFolder + "retroarch.exe";
        startInfo.Arguments = arguments;

        // The previous process object is only disposed here, not killed.
        process?.Dispose();
        process = new Process();
        process.StartInfo = startInfo;
        // Required for Exited to fire; Exited and OutputDataReceived are raised on thread-pool
        // threads, not Unity's main thread.
        process.EnableRaisingEvents = true;
        process.OutputDataReceived += new DataReceivedEventHandler(DataReceived);
        process.Exited += new EventHandler(onExited);
        process.Start();

        if (Settings.RAPriority)
        {
            process.PriorityClass = ProcessPriorityClass.High;
        }

        if (!Settings.HasDebugMode(Settings.DebugMode.Retroarch))
        {
            // Only called when output is redirected, because BeginOutputReadLine throws otherwise.
            process.BeginOutputReadLine();
        }

        process.StandardInput.WriteLine(" ");

        // Stopping by name first leaves only one TTL loop, since StopCoroutine with a string stops
        // only coroutines started by that name.
        StopCoroutine("SendTTLUpdate");
        StartCoroutine("SendTTLUpdate");
        isRunning = true;

        lastRunTime = Time.unscaledTime;
    }

    /// <summary>
    /// Quotes one argument by the Windows command-line rules: backslashes before a quote are
    /// doubled plus one, trailing ones are doubled, and null becomes "". For example, C:\dir\
    /// becomes "C:\dir\\" and a"b becomes "a\"b".
    /// </summary>
    private static string QuoteArgument(string value)
    {
        StringBuilder sb = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char c in value ?? "")
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            backslashes = 0;
            sb.Append(c);
        }
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>
    /// Does nothing once isRunning is false, so after onExited has already released the port, the
    /// port is not released a second time.
    /// </summary>
    public void Close()
    {
        if (isRunning)
        {
            StopCoroutine("SendTTLUpdate");
            isRunning = false;
            if (process != null && !process.HasExited)
            {
                process.Kill();
            }
            gameSystem.ReleasePort();
        }
    }

    public void SendReset()
    {
        if (isRunning)
        {
            // Sent without the VRCMD prefix, unlike the other commands.
            SendCommand("RESET", false);
        }
    }

    private void onExited(object sender, EventArgs e)
    {
        isRunning = false;
        gameSystem.ReleasePort();
    }

    /// <summary>
    /// Only lines starting with "VRCMD " are handled. For "VRCMD TIME 1234", videoTime becomes
    /// 1234, and a value that fails to parse sets it to 0 through TryParse.
    /// </summary>
    void DataReceived(object sender, DataReceivedEventArgs eventArgs)
    {
        if (eventArgs.Data == null || !eventArgs.Data.StartsWith("VRCMD "))
        {
            return;
        }

        string[] result = eventArgs.Data.Split(' ');
        if (result.Length < 2)
        {
            return;
        }

        if (result[1] == "TIME" && result.Length > 2)
        {
            int.TryParse(result[2], out videoTime);
        }
        else if (result[1] == "PRINT" && result.Length > 2)
        {
            print(eventArgs.Data.Replace("VRCMD PRINT ", "[Retroarch] "));
        }
        else
        {
            print(eventArgs.Data.Replace("VRCMD ", ""));
        }
    }

    float lastRunTime;
    bool _inputEnabled;

    void Update()
    {
        // A process that has exited while isRunning is still set is only marked stopped once more
        // than half of RATolerance has passed since the launch.
        if (isRunning && process != null && process.HasExited)
        {
            if (Time.unscaledTime - lastRunTime > Settings.RATolerance / 2)
            {
                isRunning = false;
            }
        }

        if (lastAllowInput != PlayerVRSetup.HasInputFocus)
        {
            if (PlayerVRSetup.HasInputFocus)
            {
                // Assigning the property to itself resends the stored input state once focus
                // returns; losing focus below sends SETINPUT 0 without changing that state.
                InputEnabled = InputEnabled;
            }
            else
            {
                SendCommand("SETINPUT 0");
            }

            lastAllowInput = PlayerVRSetup.HasInputFocus;
        }

        if (isRunning && InputEnabled && PlayerVRSetup.HasInputFocus && GameSystem.ControlledCanReceiveCommand)
        {
            foreach (KeyCode code in keyCodes)
            {
                // Only codes below JoystickButton0, which are keyboard and mouse keys, are sent,
                // using their integer enum values.
                if (code < KeyCode.JoystickButton0)
                {
                    if (Input.GetKeyDown(code))
                    {
                        SendCommand("KEYINPUT DOWN " + (int)code);
                    }
                    if (Input.GetKeyUp(code))
                    {
                        SendCommand("KEYINPUT UP " + (int)code);
                    }
                }
            }

            // lightgun games use the mouse
            if (PlayerVRSetup.VREnabled && !game.lightgun)
            {
                for (int i = 0; i < VirtualGamepadInput.BUTTON_COUNT; i++)
                {
                    if (VirtualGamepadInput.GetButtonDown(i))
                    {
                        SendCommand("BINPUT DOWN " + i);
                    }
                    if (VirtualGamepadInput.GetButtonUp(i))
                    {
                        SendCommand("BINPUT UP " + i);
                    }
                }

                for (int i = 0; i < VirtualGamepadInput.AXIS_COUNT; i++)
                {
                    int value = VirtualGamepadInput.GetAxis(i, true);
                    // Axes that return -999999 are not sent.
                    if (value != -999999)
                    {
                        SendCommand("AINPUT " + i + " " + value);
                    }
                }
            }

            if (NetworkManager.Listening || NetworkPlayer.IsClientOnly)
            {
                // Netplay resync is triggered by any one of these button combinations, held down
                // for two seconds.
                bool pressed = (PlayerVRSetup.VREnabled && VirtualGamepadInput.GetButton((int)VirtualGamepadInput.Button.Back) && VirtualGamepadInput.GetAxis((int)VirtualGamepadInput.Axis.RTrigger, false) >= VirtualGamepadInput.AXIS_MAX_VALUE) ||
                    (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && !SteamVRInput.TouchMode && SteamVRInput.Get(SteamVRInput.Button.RPadDown) && SteamVRInput.Get(SteamVRInput.Button.LTrigger)) ||
                    Input.GetKey(KeyCode.F9) || (XInput.Get(XInput.Button.Back) && XInput.Get(XInput.Button.RIndexTrigger));

                if (resyncPressed != pressed)
                {
                    // Starts timing at 0 on press and sets -1 on release; after RESYNC fires, the
                    // time is -1, so it fires again only after a release and a new press.
                    resyncPressedTime = pressed ? 0 : -1;
                    resyncPressed = pressed;
                }
                if (resyncPressed)
                {
                    if (resyncPressedTime >= 0)
                    {
                        // Time.deltaTime is scaled time, unlike the realtime waits used elsewhere.
                        resyncPressedTime += Time.deltaTime;
                    }
                }
                if (resyncPressedTime >= 2)
                {
                    resyncPressedTime = -1;
                    SendCommand("RESYNC");
                }
            }
        }

        if (!isRunning)
        {
            videoTime = 0;
        }
    }

    public void SendCommand(string cmd, bool vrcmd = true)
    {
        // Commands are dropped silently when there is no process or it has exited.
        if (process != null && !process.HasExited)
        {
            process.StandardInput.WriteLine((vrcmd ? "VRCMD " : "") + cmd);
        }
    }

    public static void SetHostMode(bool host)
    {
        foreach (Retroarch ra in FindObjectsOfType<Retroarch>())
        {
            if (host)
            {
                // When hosting starts, a blacklisted core's system is powered off; otherwise
                // netplay hosting is requested unless the system runs ffmpeg or a random event.
                if (GamesManager.netplaySystemBlacklist.Contains(ra.game?.core))
                {
                    ra.gameSystem.SystemState.Power(false);
                }
                else if (ra.game?.core != "ffmpeg_libretro" && string.IsNullOrEmpty(ra.gameSystem.randomEventUrl))
                {
                    ra.SendCommand("NETPLAY HOST");
                }
            }
            else
            {
                ra.SendCommand("NETPLAY STOP");
            }

            // A running game whose config holds the netplay override is restarted after a delay,
            // because OpenInternal keeps or strips that file depending on whether netplay is
            // listening.
            if (ra.isRunning && ra.game?.appendConfig != null && ra.game.appendConfig.Contains("emuvr_netplay_ex_override.cfg"))
            {
                // only restart if override .cfg is added because we're adding a NETPLAY HOST/STOP cmd
                if (!GamesManager.netplaySystemBlacklist.Contains(ra.game?.core))
                {
                    ra.StartCoroutine(ra.gameSystem.SystemState.RestartDelayed());
                }
            }
        }
    }

    public static void CloseAll()
    {
        foreach (Retroarch ra in FindObjectsOfType<Retroarch>())
        {
            ra.Close();
        }
    }

    IEnumerator SendTTLUpdate()
    {
        while (true)
        {
            // The loop keeps running after the process exits and only stops when Close or a new
            // launch stops it.
            if (process != null && !process.HasExited)
            {
                SendCommand("TTL");
            }
            yield return ttlWait;
        }
    }

    void OnDestroy()
    {
        // Kills the process and releases the port whatever the value of isRunning.
        if (process != null && !process.HasExited)
        {
            process.Kill();
        }
        gameSystem.ReleasePort();
    }
}
