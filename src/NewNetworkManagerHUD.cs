/*
 * Draws an immediate-mode control panel next to the NetworkManager. The panel handles hosting,
 * connecting, a password, the player's name and colour, and a player list with ping and kick
 * buttons. Awake loads the saved name, hue and last address, and Start fetches the public address
 * once from a web service. OnGUI calls Buttons on every GUI event to lay everything out in a
 * 200-pixel column. Name and hue edits are written to Settings at once, and are also sent to the
 * server through the local NetworkPlayer when one exists.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;
using System.ComponentModel;

#pragma warning disable 618
[HelpURL("https://mirror-networking.com/docs/Components/NetworkManagerHUD.html")]
[EditorBrowsable(EditorBrowsableState.Never)]
[RequireComponent(typeof(NetworkManager))]
[DisallowMultipleComponent]
public class NewNetworkManagerHUD : MonoBehaviour
{
    NetworkManager manager;

    public bool showGUI = true;
    public int offsetX = 0;
    public int offsetY = 0;

    bool showIP;
    string yourIP = "?.?.?.?";

    /// <summary>
    /// Holds a value in 0..1, or -1 when no colour has been chosen.
    /// </summary>
    float hue = 0;
    Texture hueTexture;

    string playerName;
    /// <summary>
    /// Static, so a typed address survives the HUD being recreated; in the editor it is never
    /// loaded from or saved to Settings.
    /// </summary>
    static string lastIP = "localhost";

    bool showPassword = false;
    void Awake()
    {
        manager = GetComponent<NetworkManager>();
        // Outside the editor the saved address replaces the static value, and a null saved value
        // becomes an empty string.
        if (!Application.isEditor)
            lastIP = Settings.LastAddress ?? "";
        // A blank texture used only as a colour swatch; its visible colour comes entirely from
        // GUI.color while it is drawn in Buttons.
        hueTexture = new Texture2D(32, 22);
        hue = Settings.PlayerHue;
        playerName = Settings.PlayerName;
        showIP = true;
    }
    IEnumerator Start()
    {
        if (!showIP)
            yield break;
        // The public address is looked up once at start. On a network or HTTP error it stays
        // "?.?.?.?".
        using (UnityWebRequest www = UnityWebRequest.Get("https://api.ipify.org/"))
        {
            yield return www.SendWebRequest();
            if (!www.isNetworkError && !www.isHttpError)
            {
                yourIP = www.downloadHandler.text;
            }
        }
    }

    void OnGUI()
    {
        if (!showGUI) return;
        // Skips drawing the whole panel for Tab key events.
        if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t') return;

        // The 9999 height leaves the area effectively unbounded, so the column of controls is
        // never clipped at the bottom.
        GUILayout.BeginArea(new Rect(10 + offsetX, 10 + offsetY, 200, 9999)); // all the wonderful GUI stuff is in here

        Buttons();

        GUILayout.EndArea(); // end of the area for GUI.
    }

    #region Buttons
    void Buttons()
    {
        // Server Buttons
        if (NetworkServer.active)
        {
            GUILayout.BeginHorizontal();

            // The copy button beside this label always copies the public address, even when the
            // label shows NetworkManager.Address instead.
            GUILayout.Label((NetworkManager.Listening ? "Hosting: " : "IP:   ") + (showIP ? yourIP : NetworkManager.Address));

            if (GUILayout.Button(" C", GUILayout.Width(22)))
            {
                GUIUtility.systemCopyBuffer = yourIP;
            }

            GUILayout.EndHorizontal();

            if (!NetworkManager.Listening)
            {
                if (GUILayout.Button("Host"))
                    NetworkManager.StartListen();
            }
            else if (GUILayout.Button("Stop Host"))
                NetworkManager.StopListen();
        }

        // Client Buttons
        if (NetworkClient.isConnected && !NetworkClient.isLocalClient)
        {
            GUILayout.Label("Connected to:\t" + manager.networkAddress);
        }

        if (!NetworkManager.Listening)
        {
            if (NetworkServer.active)
            {
                GUILayout.BeginHorizontal();
                // Pressing Enter in the address box puts a newline into lastIP, which starts a
                // connection just like clicking Client; the newline is stripped before the address
                // is used.
                if (GUILayout.Button("Client") || lastIP.Contains("\n"))
                {
                    lastIP = lastIP.Replace("\n", "");

                    if (!Application.isEditor)
                        Settings.LastAddress = lastIP;

                    // Only the address used for connecting falls back to localhost; the value
                    // saved just above can stay empty.
                    lastIP = string.IsNullOrEmpty(lastIP) ? "localhost" : lastIP;

                    manager.networkAddress = lastIP;
                    manager.TryConnection();
                }

                // The returned text may contain a newly typed newline; the Client check above
                // picks it up on the next GUI event.
                lastIP = GUILayout.TextArea(lastIP.Trim());

                if (GUILayout.Button(" P", GUILayout.Width(22)))
                {
                    lastIP = GUIUtility.systemCopyBuffer.Trim();
                }

                GUILayout.EndHorizontal();
            }
            // The password row appears only when a local player exists and it is not a client-only
            // player.
            if (NetworkPlayer.Instance && !NetworkPlayer.IsClientOnly)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Password:", GUILayout.Width(78));
                // The masked field caps input at 8 characters, and the toggle beside it switches
                // to a plain text field.
                NetworkManager.Password = showPassword ? GUILayout.TextField(NetworkManager.Password) : GUILayout.PasswordField(NetworkManager.Password, '*', 8);
                showPassword = GUILayout.Toggle(showPassword, "", GUILayout.Width(22));
                GUILayout.EndHorizontal();
            }
        }

        // Connecting
        if (NetworkClient.active && !NetworkClient.isConnected)
        {
            GUILayout.Label("Connecting to " + manager.networkAddress + "..");
            if (GUILayout.Button("Cancel Connection Attempt"))
            {
                manager.StopClient();
            }
        }

        // Stop Client
        if (NetworkClient.isConnected && !NetworkClient.isLocalClient)
        {
            if (GUILayout.Button("Stop Client"))
                manager.StopClient();
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Name:", GUILayout.Width(78));
        string newName = GUILayout.TextField(playerName);
        // Runs on every edit, so each keystroke is saved to Settings and sent to the server.
        if (playerName != newName)
        {
            playerName = newName;
            Settings.PlayerName = playerName;
            if (NetworkPlayer.Instance)
                NetworkPlayer.Instance.CmdSetPlayerName(playerName);
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        GUILayout.Label("", GUILayout.Height(1));
        // The minimum sits just below zero so that the far-left end of the slider acts as a "no
        // colour" position.
        float newHue = GUILayout.HorizontalSlider(hue, -0.0001f, 1f);
        if (hue != newHue)
        {
            // For example, dragging fully left gives -0.0001, which is stored as -1; any value of
            // 0 or more is kept as is.
            hue = newHue < 0 ? -1 : newHue;
            Settings.PlayerHue = hue;
            PlayerVRSetup.PlayerHue = hue;
            if (NetworkPlayer.Instance)
                NetworkPlayer.Instance.CmdSetPlayerHue(hue, NetworkServer.active);
        }
        GUILayout.EndVertical();
        Color c = GUI.color;
        Color newColor = Color.HSVToRGB(hue, 0.88f, 1);
        // The "no colour" hue draws the swatch fully transparent.
        if (hue < 0)
            newColor.a = 0;
        GUI.color = newColor;
        GUILayout.Label(hueTexture, GUILayout.Width(22), GUILayout.Height(32));
        // Restoring the saved colour keeps later widgets from being tinted.
        GUI.color = c;
        GUILayout.EndHorizontal();

        // The player list is shown only while hosting or while connected as a client-only player.
        if (NetworkManager.Listening || NetworkPlayer.IsClientOnly)
            foreach (NetworkPlayer player in NetworkPlayer.Players.Values)
            {
                GUILayout.BeginHorizontal();
                string n = player.playerName;
                // The host tag takes precedence, so the local player who is also the host shows
                // "(Host)" rather than "(You)".
                if (player == NetworkPlayer.HostPlayer)
                    n += " (Host)";
                else if (player == NetworkPlayer.Instance)
                    n += " (You)";
                // The name column is narrower when a server is active, leaving room for the
                // 40-pixel Kick column.
                GUILayout.Label(n, GUILayout.Width(NetworkServer.active ? 100 : 150));
                GUILayout.FlexibleSpace();
                // Ping is in seconds; for example, 0.0456 is truncated to 45 ms.
                GUILayout.Label((int)(player.ping * 1000) + " ms");
                if (NetworkServer.active)
                {
                    // The host's row gets an empty 40-pixel label instead of a Kick button, so
                    // every row stays aligned.
                    if (player != NetworkPlayer.HostPlayer)
                    {
                        if (GUILayout.Button("Kick", GUILayout.Width(40)))
                            player.connectionToClient.Disconnect();
                    }
                    else
                        GUILayout.Label("", GUILayout.Width(40));
                }
                GUILayout.EndHorizontal();
            }
    }
    #endregion
}
#pragma warning restore 618
