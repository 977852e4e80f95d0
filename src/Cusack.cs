/*
 * A networked hidden object that rises into view once a rigidbody whose name starts with "Radio"
 * enters its trigger. Only the server or host sets the synced triggered flag. The hook then
 * reports a secret and starts the rise, and clients that join after triggering start the rise in
 * OnStartClient. Disabling hides the target and puts it back at its resting position.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public partial class Cusack : NetworkBehaviour
{
    private Vector3 originalPosition;
    public GameObject target;

    [SyncVar(hook = "OnTriggered")]
    bool triggered;

    void Awake()
    {
        // The target's resting position is taken here and is used as both the end of the rise and
        // the reset point.
        originalPosition = target.transform.position;
    }

    void OnDisable()
    {
        target.SetActive(false);
        target.transform.position = originalPosition;
    }

    public override void OnStartClient()
    {
        // A client that joins after the event starts the rise here so it also sees the target; a
        // host is excluded by isClientOnly.
        if (isClientOnly && triggered)
            StartCoroutine(Trigger());
    }

    void OnTriggerEnter(Collider other)
    {
        if (triggered || target == null || !enabled || isClientOnly || Settings.RandomEvents < Settings.RandomEventsOption.Low)
            return;

        if (other.attachedRigidbody && other.attachedRigidbody.name.StartsWith("Radio"))
            triggered = true;
    }

    void OnTriggered(bool oldTriggered, bool newTriggered)
    {
        // A change within the first 3 seconds of the level raises the target without reporting a
        // secret.
        if (Time.timeSinceLevelLoad > 3f)
            GameManager.SecretFound();

        StartCoroutine(Trigger());
    }

    IEnumerator Trigger()
    {
        var startPosition = originalPosition - new Vector3(0, 1.7f, 0);

        target.transform.position = startPosition;
        target.SetActive(true);

        do {
            // Each frame covers 3% of the remaining distance. From 1.7 below, it needs 1.7·0.97^n
            // < 0.01, so the loop ends after about 169 frames.
            target.transform.position = Vector3.Lerp(target.transform.position, originalPosition, 0.03f);
            yield return null;
        }
        while (Vector3.Distance(target.transform.position, originalPosition) >= 0.01f);
    }
}
