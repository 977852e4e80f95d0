/*
 * A knob that ends the client session when a player picks it up.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class DoorKnob : MonoBehaviour
{
    IEnumerator Start()
    {
        while (!NetworkPlayer.IsLoaded)
            yield return null;

        // The host removes the knob once loading finishes, so only pure clients can grab it.
        if (NetworkServer.active)
            Destroy(gameObject);
    }

    void Update()
    {
        if (ObjectGrabber.carriedObject == gameObject || HandGrabber.IsGrabbed(gameObject)) {
            // Grabbing logs an analytics event, then disconnects and removes the knob.
            AnalyticsEvent.Custom("Stats", new Dictionary<string, object>
            {
                { "random_events", "door" }
            });

            NetworkManager.Instance.StopClient();
            Destroy(gameObject);
        }
    }
}
