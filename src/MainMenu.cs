using UnityEngine;

// The main menu of the UI scene: a panel shown in front of the player, with tabs (one of them the
// netplay menu). Other players see where it is open.
public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance;

    // The panel that is shown and placed in front of the player.
    public GameObject container;
    public TabButton netplayTab;

    // Distance from the head at player scale 1, for the menu distance setting 0 and 1.
    public float minDistance = 0.4f;
    public float maxDistance = 1.2f;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public bool GetVisible()
    {
        return container != null && container.activeSelf;
    }

    void SetVisible(bool visible)
    {
        if (container == null)
        {
            return;
        }
        if (visible)
        {
            Place(HeadForward());
        }
        container.SetActive(visible);
        SendState();
    }

    // Opens the menu on its netplay tab, or closes it.
    public static void ShowNetplayMenu(bool shown)
    {
        if (Instance == null)
        {
            return;
        }
        if (shown && Instance.netplayTab != null)
        {
            Instance.netplayTab.SetSelected(true);
        }
        Instance.SetVisible(shown);
    }

    // Keeps an open menu at the head's height, after the player was rescaled.
    public static void UpdateHeight()
    {
        if (Instance == null || !Instance.GetVisible())
        {
            return;
        }
        Transform head = Head();
        if (head == null)
        {
            return;
        }
        Vector3 position = Instance.container.transform.position;
        position.y = head.position.y;
        Instance.container.transform.position = position;
        Instance.SendState();
    }

    // Moves an open menu to the distance of the setting, in the direction it already has.
    public static void UpdateDistance()
    {
        if (Instance == null || !Instance.GetVisible())
        {
            return;
        }
        Transform head = Head();
        if (head == null)
        {
            return;
        }
        Vector3 direction = Instance.container.transform.position - head.position;
        direction.y = 0f;
        Instance.Place(direction.sqrMagnitude > 1e-6f ? direction.normalized : HeadForward());
        Instance.SendState();
    }

    void Place(Vector3 direction)
    {
        Transform head = Head();
        if (head == null)
        {
            return;
        }
        float distance = Mathf.Lerp(minDistance, maxDistance, Settings.MenuDistance) * PlayerVRSetup.PlayerScale;
        container.transform.position = head.position + direction * distance;
        container.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
    }

    void SendState()
    {
        Transform menu = container.transform;
        NetworkPlayer.ShowMenu(container.activeSelf, menu.position, menu.rotation);
    }

    static Transform Head()
    {
        if (PlayerVRSetup.PlayerCamera != null)
        {
            return PlayerVRSetup.PlayerCamera.transform;
        }
        return Camera.main != null ? Camera.main.transform : null;
    }

    // The head's forward direction along the floor.
    static Vector3 HeadForward()
    {
        Transform head = Head();
        Vector3 forward = head != null ? head.forward : Vector3.forward;
        forward.y = 0f;
        return forward.sqrMagnitude > 1e-6f ? forward.normalized : Vector3.forward;
    }
}
