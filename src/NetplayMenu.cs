/*
 * Drives the netplay lobby panel. Awake binds the panel's fields, slider, dropdown and buttons to
 * Settings and to NetworkManager/NetworkPlayer calls. Each frame, Update reads Mirror's
 * NetworkServer and NetworkClient state to relabel buttons, enable or grey out controls and add
 * lobby rows for players. Hosting and connecting both go through NetworkManager; connecting first
 * resolves the typed address on a worker thread inside a coroutine, then calls TryConnection. The
 * host address is fetched once at startup and, when external, shown as an eight-letter code that
 * CodeToIp turns back into an address. NetworkLog is the static sink for status messages, writing
 * to the on-screen log and to a file named after the current day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mirror;

public class NetplayMenu : MonoBehaviour
{
    /// <summary>
    /// Sixteen-letter alphabet with one letter per 4-bit nibble, used by IpToCode and CodeToIp. A
    /// letter's index is its nibble value, so changing the order or length makes codes already
    /// shared decode differently.
    /// </summary>
    private const string CODE_ELEMENTS = "AEIOUBCDFGLMPSTY";
    /// <summary>
    /// Static cache of each button's child Text, so SetText(Button, ...) calls
    /// GetComponentInChildren only once per button. Being static, it outlives this component.
    /// </summary>
    private static Dictionary<Button, Text> buttonTextList = new Dictionary<Button, Text>();

    private static NetplayMenu _instance;
    /// <summary>
    /// Looks up the scene's NetplayMenu on first access and caches it. It stays null while none
    /// exists, which NetworkLog checks before doing anything.
    /// </summary>
    public static NetplayMenu Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<NetplayMenu>(); }
            return _instance;
        }
    }

    private static string logFilePath;

    [SerializeField]
    private InputField nickname;
    [SerializeField]
    private Dropdown showPlayerNames;
    [SerializeField]
    private Slider color;
    [SerializeField]
    private Button resetColor;
    [SerializeField]
    private Image colorHandle;
    [SerializeField]
    private Button host;
    [SerializeField]
    private Text hostAddressLabel;
    [SerializeField]
    private Text hostAddress;
    [SerializeField]
    private Button copyHostAddress;
    [SerializeField]
    private InputField hostPassword;
    [SerializeField]
    private Button connect;
    [SerializeField]
    private InputField connectAddress;
    [SerializeField]
    private Button pasteConnectAddress;
    [SerializeField]
    private InputField connectPassword;
    [SerializeField]
    private Text status;
    [SerializeField]
    private Text playerCount;
    [SerializeField]
    private LobbyPlayer lobbyPlayerTemplate;
    [SerializeField]
    private Transform playersContainer;
    [SerializeField]
    private ScrollRect logScrollRect;
    [SerializeField]
    private Text logText;

    private Text hostText;
    private Text connectText;

    /// <summary>
    /// Every KeyCode value, filled in Awake and scanned by ProcessInputField.
    /// </summary>
    private static KeyCode[] keyCodes;
    /// <summary>
    /// True while one of the four text fields has focus. OnDisable resets it, so it does not stay
    /// set while the menu is hidden.
    /// </summary>
    public static bool IsFocusingInputField = false;

    private void Awake()
    {
        // Resolved against the working directory. The file name carries the current date, so each
        // day gets its own log, which NetworkLog appends to.
        logFilePath = Path.GetFullPath("Retroarch/temp_cache/" + DateTime.Now.ToString("yyyy-MM-dd") + "_netplay.log");

        keyCodes = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));

        nickname.text = Settings.PlayerName;
        nickname.onEndEdit.AddListener(OnNicknameChanged);

        showPlayerNames.value = Settings.ShowPlayerNames;
        showPlayerNames.onValueChanged.AddListener(OnShowPlayerNamesChanged);

        color.onValueChanged.AddListener(OnColorChanged);
        // Applies the saved hue at once, so the slider, handle and player colour match Settings
        // before any user change. A negative saved hue leaves the handle hidden.
        OnColorChanged(Settings.PlayerHue);
        resetColor.onClick.AddListener(OnClickResetColor);

        host.onClick.AddListener(OnClickHost);
        hostPassword.onEndEdit.AddListener(OnHostPasswordChanged);
        copyHostAddress.onClick.AddListener(OnCopyHostAddress);

        connect.onClick.AddListener(OnClickConnect);
        connectAddress.text = Settings.LastAddress;
        pasteConnectAddress.onClick.AddListener(OnClickPasteConnectAddress);

        // Cached labels of the two buttons whose wording Update rewrites.
        hostText = host.GetComponentInChildren<Text>();
        connectText = connect.GetComponentInChildren<Text>();

        logText.text = string.Empty;

        // Runs the host-address lookup once per Awake; hostAddress keeps its previous text until
        // the lookup finishes.
        CoroutineManager.Start(LoadExternalIP());
    }

    private void OnEnable()
    {
        Canvas.ForceUpdateCanvases();
        // The forced layout pass first makes the scroll position apply to the current log height,
        // so reopening the menu shows the newest entries.
        NetplayMenu.Instance.logScrollRect.verticalNormalizedPosition = 0f;
    }

    private void Update()
    {
        #region Display
        // Three states: this process is the server (listening or not), a remote client is
        // connecting or connected, or neither.
        if (NetworkServer.active)
        {
            SetText(hostText, NetworkManager.Listening ? "Stop Hosting" : "Host");
            SetText(connect, "Connect");
            SetText(status, NetworkManager.Listening ? "Hosting" : "Offline");
        }
        else if (NetworkClient.active && !NetworkClient.isLocalClient)
        {
            SetText(hostText, "Host");
            SetText(connect, NetworkClient.isConnected ? "Disconnect" : "Cancel Connection Attempt");
            SetText(status, NetworkClient.isConnected ? "Connected to " + NetworkPlayer.HostPlayer?.playerName : "Connecting to " + (string.IsNullOrEmpty(connectAddress.text) ? "localhost" : connectAddress.text));
        }
        else
        {
            SetText(hostText, "Host");
            SetText(connect, "Connect");
            SetText(status, "Offline");
        }

        // Host stays usable unless a remote client is active; isLocalClient is the in-process
        // client of a local server. The labels, copy button and password field are touched only
        // when this value flips.
        bool hostButtonInteractable = NetworkServer.active || !NetworkClient.active || NetworkClient.isLocalClient;
        if (host.interactable != hostButtonInteractable)
        {
            host.interactable = hostButtonInteractable;
            SetTextAlpha(hostAddressLabel, hostButtonInteractable ? 1f : 0.35f);
            SetTextAlpha(hostAddress, hostButtonInteractable ? 1f : 0.35f);
            SettingsMenu.SetInteractable(copyHostAddress, hostButtonInteractable);
            SettingsMenu.SetInteractable(hostPassword, hostButtonInteractable);
        }

        // Connecting is blocked while this process is listening as a host.
        bool connectButtonInteractable = !NetworkManager.Listening;
        if (connect.interactable != connectButtonInteractable) { connect.interactable = connectButtonInteractable; }

        bool pasteAddressButtonInteractable = !NetworkManager.Listening && NetworkClient.isConnected;
        if (pasteConnectAddress.interactable != pasteAddressButtonInteractable) { pasteConnectAddress.interactable = pasteAddressButtonInteractable; }

        // Address and password become editable only when not listening and the client is the
        // in-process one.
        bool connectAddressInteractable = !NetworkManager.Listening && NetworkClient.isLocalClient;
        if (connectAddress.interactable != connectAddressInteractable)
        {
            SettingsMenu.SetInteractable(connectAddress, connectAddressInteractable);
            SettingsMenu.SetInteractable(connectPassword, connectAddressInteractable);
        }
        // One button serves two actions: it reads "Copy" while connected to a remote host and
        // "Paste" otherwise.
        SetText(pasteConnectAddress, (NetworkClient.isLocalClient || !NetworkClient.isConnected) ? "Paste" : "Copy");

        // The count shows while hosting, or while connected to a remote host that has at least one
        // player. For example, 1 gives "1 player" and 3 gives "3 players".
        if (NetworkManager.Listening || (NetworkClient.isConnected && !NetworkClient.isLocalClient && NetworkPlayer.Players.Count > 0))
        {
            SetText(playerCount, string.Format("{0} player{1}", NetworkPlayer.Players.Count, NetworkPlayer.Players.Count > 1 ? "s" : ""));
        }
        else
        {
            SetText(playerCount, string.Empty);
        }

        // Shows the player list only when the count text is non-empty, and writes the active state
        // only when it changes.
        if (playersContainer.gameObject.activeSelf == string.IsNullOrEmpty(playerCount.text))
        {
            playersContainer.gameObject.SetActive(!string.IsNullOrEmpty(playerCount.text));
        }

        // Rows are added only when there are fewer rows than players. Each player with no row
        // whose networkPlayer matches gets a clone of the template under playersContainer.
        if (playersContainer.childCount < NetworkPlayer.Players.Count)
        {
            foreach (NetworkPlayer p in NetworkPlayer.Players.Values)
            {
                bool found = false;
                foreach (Transform child in playersContainer)
                {
                    if (child.gameObject.GetComponent<LobbyPlayer>().networkPlayer == p)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    LobbyPlayer lobbyPlayer = GameObject.Instantiate(lobbyPlayerTemplate.gameObject, playersContainer).GetComponent<LobbyPlayer>();
                    lobbyPlayer.networkPlayer = p;
                    lobbyPlayer.gameObject.SetActive(true);
                }
            }
        }
        #endregion

        #region Input Control
        // When a field has focus and a key went down this frame, ProcessInputField turns that key
        // into a keyboard Event and pushes it into the field.
        IsFocusingInputField = nickname.isFocused || hostPassword.isFocused || connectAddress.isFocused || connectPassword.isFocused;
        if (IsFocusingInputField && Input.anyKeyDown) { ProcessInputField(); }
        #endregion
    }

    private void OnDisable()
    {
        IsFocusingInputField = false;
    }

    private void OnNicknameChanged(string text)
    {
        Settings.PlayerName = text;
        // The rename reaches the server only when a local NetworkPlayer exists; Settings keeps it
        // in every case.
        NetworkPlayer.Instance?.CmdSetPlayerName(text);
    }

    private void OnShowPlayerNamesChanged(int showPlayerNames)
    {
        Settings.ShowPlayerNames = showPlayerNames;
    }

    private void OnColorChanged(float hue)
    {
        // A negative hue means no chosen colour. The slider keeps its position and the handle is
        // hidden, but the negative value is still stored and sent.
        if (hue >= 0f) { color.value = hue; }
        colorHandle.enabled = hue >= 0f;
        colorHandle.color = Color.HSVToRGB(hue, 0.75f, 0.75f);
        Settings.PlayerHue = hue;
        PlayerVRSetup.PlayerHue = hue;
        // The second argument tells the command whether this process is the server.
        NetworkPlayer.Instance?.CmdSetPlayerHue(hue, NetworkServer.active);
    }

    private void OnClickResetColor()
    {
        // -1 is the "no colour" marker handled by OnColorChanged.
        OnColorChanged(-1f);
    }

    private void OnClickHost()
    {
        // The password is lower-cased, like the connect side and OnHostPasswordChanged, and set
        // before StartListen so it is in force for the first client.
        NetworkManager.Password = hostPassword.text.ToLower();
        if (!NetworkManager.Listening) { NetworkManager.StartListen(); }
        else { NetworkManager.StopListen(); }
    }

    private void OnCopyHostAddress()
    {
        GUIUtility.systemCopyBuffer = hostAddress.text;
        NetworkLog("Address copied to your clipboard: " + hostAddress.text);
    }

    private void OnHostPasswordChanged(string text)
    {
        NetworkManager.Password = text.ToLower();
    }

    private void OnClickConnect()
    {
        // Ignored while hosting. A click during an active remote connection or attempt stops the
        // client and logs which of the two it was. Otherwise any earlier ConnectCoroutine is
        // stopped by name before a new one starts, so only one attempt runs.
        if (!NetworkManager.Listening)
        {
            if (NetworkClient.active && !NetworkClient.isLocalClient)
            {
                if (NetworkClient.isConnected) { NetworkPlayer.NetworkLog("You left the server."); }
                else { NetworkPlayer.NetworkLog("Connection Attempt Cancelled."); }
                NetworkManager.Instance.StopClient();
                return;
            }

            StopCoroutine("ConnectCoroutine");
            StartCoroutine("ConnectCoroutine");
        }
    }

    private IEnumerator ConnectCoroutine()
    {
        // An eight-letter code becomes a dotted address; any other text, such as hostnames, plain
        // IPs or empty input, passes through unchanged.
        string address = CodeToIp(connectAddress.text.Trim());
        bool dnsIsValid = true;
        bool dnsValidationIsDone = false;
        // Dns.GetHostAddresses blocks, so it runs on a worker thread. The lambda captures the two
        // flags, and this coroutine polls them once per frame until dnsValidationIsDone is set.
        // Any exception marks the address as unresolvable.
        new Thread(() =>
        {
            try
            {
                Dns.GetHostAddresses(address);
                dnsValidationIsDone = true;
            }
            catch (Exception)
            {
                dnsIsValid = false;
                dnsValidationIsDone = true;
            }
        }).Start();

        while (!dnsValidationIsDone) { yield return null; }

        if (!dnsIsValid)
        {
            NetworkLog("Could not resolve address.");
            yield break;
        }

        // The typed text, code form included, is remembered outside the editor so Awake can
        // restore it.
        if (!Application.isEditor) { Settings.LastAddress = connectAddress.text.Trim(); }
        NetworkManager.Password = connectPassword.text.ToLower();
        // Empty input falls back to localhost.
        NetworkManager.Instance.networkAddress = !string.IsNullOrEmpty(address) ? address : "localhost";
        NetworkManager.Instance.TryConnection();
    }

    private void OnClickPasteConnectAddress()
    {
        // Pastes the trimmed clipboard only when the client is the in-process one; in every other
        // state the button copies the address text.
        if (NetworkClient.isLocalClient)
        {
            connectAddress.text = GUIUtility.systemCopyBuffer.Trim();
        }
        else
        {
            GUIUtility.systemCopyBuffer = connectAddress.text;
            NetworkLog("Current host's address copied to your clipboard: " + (string.IsNullOrEmpty(connectAddress.text) ? "localhost" : connectAddress.text));
        }
    }

    public static void NetworkLog(string text)
    {
        // Messages sent before a NetplayMenu exists are dropped entirely, including the file
        // write.
        if (!Instance) { return; }

        // Join and leave phrases in the text pick the door sound: true for joins, false for
        // stopped hosting or leaves.
        if (text.Contains(" has joined ") || text.Contains(" have joined ")) { DoorAudio.Play(true); }
        else if (text.Contains("has stopped hosting.") || text.Contains(" left.") || text.Contains("You left ")) { DoorAudio.Play(false); }

        string timestamp = DateTime.Now.ToString("[HH:mm:ss]  ");
        // Every entry after the first is preceded by a small-size pair of newlines as spacing, and
        // the timestamp is coloured with rich-text tags.
        Instance.logText.text += (!string.IsNullOrEmpty(Instance.logText.text) ? "<size=4>\n\n</size>" : "") + "<color=#22BB22>" + timestamp + "</color>" + text;
        Canvas.ForceUpdateCanvases();
        // Scrolls to the bottom after the forced layout, so the new line is visible.
        Instance.logScrollRect.verticalNormalizedPosition = 0f;
        
        // The file copy has newlines flattened to spaces and ends in CRLF, giving one entry per
        // line. A write failure goes only to the Unity console.
        try { File.AppendAllText(logFilePath, timestamp + text.Replace("\n", " ") + "\r\n"); }
        catch (Exception) { Debug.Log("Could not write netplay_log.txt"); }
    }

    /// <summary>
    /// Finds the address shown to would-be clients in three steps: first, up to 20 sequential
    /// requests to a public IP echo service, stopping at the first reply that passes ValidateIP;
    /// then the first IPv4 address of this machine's host entry; then "[Error]". Only the external
    /// result is turned into a letter code, so a local address is shown in dotted form.
    /// </summary>
    private IEnumerator LoadExternalIP()
    {
        string ipAddress = string.Empty;
        bool isExternal = false;

        UnityEngine.Networking.UnityWebRequest www;
        for (int i = 0; i < 20; i++)
        {
            #region Try request via UnityWebRequest
            using (www = UnityEngine.Networking.UnityWebRequest.Get("https://api.ipify.org/"))
            {
                www.SendWebRequest();
                while (!www.isDone) { yield return null; }

                // A network error or a body that is not an IPv4 address leaves ipAddress empty, so
                // the loop tries again.
                if (!www.isNetworkError && ValidateIP(www.downloadHandler.text))
                {
                    ipAddress = www.downloadHandler.text;
                }
            }
            #endregion

            if (!string.IsNullOrEmpty(ipAddress))
            {
                isExternal = true;
                break;
            }
        }

        #region Try Local IP
        if (string.IsNullOrEmpty(ipAddress))
        {
            foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = address.ToString();
                    break;
                }
            }

            if (!string.IsNullOrEmpty(ipAddress))
            {
                // A loopback result means no usable network address was found, so it gets the
                // stronger message.
                if (ipAddress != "127.0.0.1" && ipAddress.ToLower() != "localhost")
                {
                    NetworkLog("Could not detect external IP address. Check your internet connection. Displaying local network IP.");
                }
                else
                {
                    NetworkLog("Could not detect external or local network IP address. Check your network connection.");
                }
            }
        }
        #endregion

        if (string.IsNullOrEmpty(ipAddress))
        {
            ipAddress = "[Error]";
            NetworkLog("Could not detect external or local network IP address. Check your network connection.");
        }
        
        hostAddress.text = isExternal ? IpToCode(ipAddress) : ipAddress;
    }

    /// <summary>
    /// True only for four dot-separated decimal parts, each 0–255, with up to three digits
    /// including leading zeros. IPv6 addresses and hostnames fail.
    /// </summary>
    public static bool ValidateIP(string ip)
    {
        return Regex.IsMatch(ip, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
    }

    public static string IpToCode(string ip)
    {
        if (!ValidateIP(ip)) { return ip; }

        IPAddress address;
        if (!IPAddress.TryParse(ip, out address)) { return ip; }

        long decimalValue = (uint)IPAddress.NetworkToHostOrder((int)IPAddress.Parse(ip).Address);
        byte[] code = new byte[8];
        // Nibble i is bits 4i..4i+3, lowest first. 0x01020304 gives 4,0,3,0,2,0,1,0, which is
        // "UAOAIAEA".
        for (int i = 0; i < code.Length; ++i) { code[i] = (byte)((decimalValue >> i * 4) % 16); }
        char[] letters = new char[8];
        for (int i = 0; i < code.Length; ++i) { letters[i] = CODE_ELEMENTS[code[i]]; }
        return new string(letters);
    }

    public static string CodeToIp(string code)
    {
        if (code.Length != 8 || code.ToUpper().IndexOfAny(CODE_ELEMENTS.ToCharArray()) == -1) { return code; }

        ulong value = 0;
        char[] letters = code.ToUpper().ToCharArray();
        for (int i = 0; i < letters.Length; ++i) { value |= (ulong)CODE_ELEMENTS.IndexOf(letters[i]) << (i * 4); }
        IPAddress address;
        if (IPAddress.TryParse(value.ToString(), out address)) { return address.ToString(); }
        return code;
    }

    #region Helper Methods
    /// <summary>
    /// Assigns only when the text differs, so an unchanged label is not rewritten every frame.
    /// </summary>
    private void SetText(Text text, string value)
    {
        if (text.text != value) { text.text = value; }
    }

    private void SetText(Button button, string value)
    {
        if (!buttonTextList.ContainsKey(button)) { buttonTextList.Add(button, button.GetComponentInChildren<Text>()); }
        Text text = buttonTextList[button];
        if (text.text != value) { text.text = value; }
    }

    private void SetTextAlpha(Text text, float alpha)
    {
        // Changes only the alpha and keeps the Text's existing colour.
        Color color = text.color;
        color.a = alpha;
        text.color = color;
    }

    /// <summary>
    /// Picks the first key pressed this frame, in KeyCode order among the first 300 values, and
    /// turns it into a keyboard Event for whichever field has focus.
    /// </summary>
    private void ProcessInputField()
    {
        for (int i = 0; i < 300; ++i)
        {
            KeyCode code = keyCodes[i];
            if (Input.GetKeyDown(code))
            {
                InputField input = null;
                if (nickname.isFocused) { input = nickname; }
                else if (hostPassword.isFocused) { input = hostPassword; }
                else if (connectAddress.isFocused) { input = connectAddress; }
                else if (connectPassword.isFocused) { input = connectPassword; }

                Event eKey = Event.KeyboardEvent(string.Empty);
                eKey.shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                eKey.control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

                // For printable keys the KeyCode value equals the lower-case ASCII code (A is 97,
                // Alpha0 is 48, Space is 32), so the character is derived from it.
                int c = (int)code;
                switch (code)
                {
                    case KeyCode.Space:
                    case KeyCode.Minus:
                    case KeyCode.KeypadMinus:
                    case KeyCode.Period:
                    case KeyCode.KeypadPeriod:
                    case KeyCode.Alpha0:
                    case KeyCode.Alpha1:
                    case KeyCode.Alpha2:
                    case KeyCode.Alpha3:
                    case KeyCode.Alpha4:
                    case KeyCode.Alpha5:
                    case KeyCode.Alpha6:
                    case KeyCode.Alpha7:
                    case KeyCode.Alpha8:
                    case KeyCode.Alpha9:
                    case KeyCode.Keypad0:
                    case KeyCode.Keypad1:
                    case KeyCode.Keypad2:
                    case KeyCode.Keypad3:
                    case KeyCode.Keypad4:
                    case KeyCode.Keypad5:
                    case KeyCode.Keypad6:
                    case KeyCode.Keypad7:
                    case KeyCode.Keypad8:
                    case KeyCode.Keypad9:
                    case KeyCode.A:
                    case KeyCode.B:
                    case KeyCode.C:
                    case KeyCode.D:
                    case KeyCode.E:
                    case KeyCode.F:
                    case KeyCode.G:
                    case KeyCode.H:
                    case KeyCode.I:
                    case KeyCode.J:
                    case KeyCode.K:
                    case KeyCode.L:
                    case KeyCode.M:
                    case KeyCode.N:
                    case KeyCode.O:
                    case KeyCode.P:
                    case KeyCode.Q:
                    case KeyCode.R:
                    case KeyCode.S:
                    case KeyCode.T:
                    case KeyCode.U:
                    case KeyCode.V:
                    case KeyCode.W:
                    case KeyCode.X:
                    case KeyCode.Y:
                    case KeyCode.Z:
                        {
                            if (code >= KeyCode.A && code <= KeyCode.Z)
                            {
                                // Shift or Caps Lock subtracts 32, turning 'a' (97) into 'A' (65).
                                if (eKey.shift || WindowManager.IsCapsLockOn()) { c -= 'a' - 'A'; }
                            }
                            else if (code == KeyCode.Minus && eKey.shift) { c = '_'; }
                            // Keypad minus and period do not carry ASCII values, so they are
                            // mapped explicitly.
                            if (code == KeyCode.KeypadMinus) { c = '-'; }

                            if (code == KeyCode.KeypadPeriod) { c = '.'; }
                            else if (code >= KeyCode.Keypad0 && code <= KeyCode.Keypad9) { c -= (int)KeyCode.Keypad0 - '0'; }

                            eKey.character = (char)c;
                            break;
                        }
                    case KeyCode.KeypadEnter:
                    case KeyCode.Return:
                    case KeyCode.Escape:
                    case KeyCode.Tab:
                        {
                            // Enter, Escape and Tab end editing by clearing the selection; they
                            // are not forwarded to the field.
                            EventSystem.current.SetSelectedGameObject(null);
                            return;
                        }
                }

                // Other keys, such as Backspace or the arrows, arrive here with no character, only
                // a keyCode, which the field handles as an editing key.
                eKey.keyCode = code;
                input.ProcessEvent(eKey);
                // Redraws the field's displayed text after the injected edit.
                input.ForceLabelUpdate();
                return;
            }
        }
    }
    #endregion
}
