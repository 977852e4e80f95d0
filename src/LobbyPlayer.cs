using Mirror;
using UnityEngine;
using UnityEngine.UI;

// One row of the netplay menu's player list: name, colour and ping of a player, and for the host a
// button that kicks a guest. The row removes itself when its player is gone.
public class LobbyPlayer : MonoBehaviour
{
    [System.NonSerialized]
    public NetworkPlayer networkPlayer;

    public Text playerName;
    public Text ping;
    public Image color;
    public Button kick;

    void Awake()
    {
        if (kick != null)
        {
            kick.onClick.AddListener(Kick);
        }
    }

    void Update()
    {
        // A row whose player left (a destroyed object, also while the list was hidden) goes; the
        // template, which never had one, stays.
        if (networkPlayer == null)
        {
            if (!ReferenceEquals(networkPlayer, null))
            {
                Destroy(gameObject);
            }
            return;
        }

        if (playerName != null && playerName.text != networkPlayer.playerName)
        {
            playerName.text = networkPlayer.playerName;
        }

        if (color != null && networkPlayer.Hue >= 0)
        {
            color.color = Color.HSVToRGB(networkPlayer.Hue, 0.47f, 1f);
        }

        if (ping != null)
        {
            // The host has no ping of its own.
            string pingText = networkPlayer == NetworkPlayer.HostPlayer ? string.Empty : Mathf.RoundToInt(networkPlayer.ping * 1000f) + " ms";
            if (ping.text != pingText)
            {
                ping.text = pingText;
            }
        }

        if (kick != null)
        {
            bool canKick = NetworkServer.active && networkPlayer != NetworkPlayer.HostPlayer;
            if (kick.gameObject.activeSelf != canKick)
            {
                kick.gameObject.SetActive(canKick);
            }
        }
    }

    void Kick()
    {
        if (NetworkServer.active && networkPlayer != null && networkPlayer != NetworkPlayer.HostPlayer && networkPlayer.connectionToClient != null)
        {
            networkPlayer.connectionToClient.Disconnect();
        }
    }
}
