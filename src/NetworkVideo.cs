using Mirror;
using UnityEngine;

// The play position of the video a console shows, in seconds. The host's emulator reports it and
// guests get it from the host, unless they run the video themselves.
public class NetworkVideo : NetworkBehaviour
{
    public Retroarch retroarch;

    [SyncVar]
    int hostTime;

    public int time
    {
        get
        {
            if (retroarch != null && retroarch.isRunning)
            {
                return retroarch.videoTime;
            }
            return hostTime;
        }
    }

    void Awake()
    {
        if (retroarch == null)
        {
            retroarch = GetComponentInParent<Retroarch>();
        }
    }

    void Update()
    {
        if (NetworkServer.active && retroarch != null)
        {
            int reported = retroarch.isRunning ? retroarch.videoTime : 0;
            if (hostTime != reported)
            {
                hostTime = reported;
            }
        }
    }
}
