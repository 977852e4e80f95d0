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

    void Update()
    {
        // The console adds its Retroarch in its Start, after this component has woken.
        if (retroarch == null)
        {
            retroarch = GetComponentInParent<Retroarch>();
        }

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
