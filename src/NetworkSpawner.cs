using Mirror;
using UnityEngine;

// A scene object through which clients ask the server to spawn and destroy networked objects.
public class NetworkSpawner : NetworkBehaviour
{
    public static NetworkSpawner Instance;

    // Parent of the objects spawned from the inventory; null puts them at the scene root.
    public Transform spawnContainer;

    public static Transform SpawnContainer => Instance != null ? Instance.spawnContainer : null;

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

    // Spawns the drawn cable of a client's cable; the client finds its plugs again by the index.
    [Command(ignoreAuthority = true)]
    public void CmdSpawnNetworkCable(int index, float hue, NetworkIdentity owner)
    {
        if (owner == null)
        {
            return;
        }

        NetworkCable networkCable = Instantiate(NetworkCable.Prefab).GetComponent<NetworkCable>();
        networkCable.index = index;
        networkCable.hue = hue;
        NetworkServer.Spawn(networkCable.gameObject, owner.connectionToClient);
    }

    // Destroys the object for everyone: on the server at once, from a client through the server.
    // Objects that are not networked are only destroyed here.
    public static void Destroy(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return;
        }

        if (gameObject.GetComponent<NetworkIdentity>() == null)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else if (NetworkServer.active)
        {
            NetworkServer.Destroy(gameObject);
        }
        else if (Instance != null)
        {
            Instance.CmdDestroy(gameObject);
        }
    }

    [Command(ignoreAuthority = true)]
    void CmdDestroy(GameObject gameObject)
    {
        if (gameObject != null)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
