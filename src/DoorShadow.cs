/*
 * Shows a pair of feet sliding 1.3 units along local x near a door. A server loop checks every 10
 * seconds and rolls against probability, while each client's Update rolls 10% when the player
 * starts holding a Selectable object inside the box collider. Both need RandomEvents at least 2
 * and the night curve at least 1. Either path calls CmdMove, which the server relays to every
 * client as RpcMove to run Move. Each completed slide flips direction, so the feet alternate
 * between going out and coming back.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorShadow : NetworkBehaviour
{
    public AnimationCurve nightCurve;
    /// <summary>
    /// A value of 0 or below means OnStartServer never starts the periodic loop.
    /// </summary>
    public float probability = -1;
    public Transform[] feet;

    bool forward = true;
    BoxCollider boxCollider;
    /// <summary>
    /// OverlapBoxNonAlloc fills at most these 100 slots; further hits are dropped.
    /// </summary>
    Collider[] colliders = new Collider[100];
    List<GameObject> foundObjects = new List<GameObject>();
    WaitForSeconds slowUpdateWait = new WaitForSeconds(10f);
    GameObject lastGrabbed;
    HandGrabbable[] lastHandGrabbeds = new HandGrabbable[2];

    /// <summary>
    /// The feet's resting local positions, which are the lerp origin for every move.
    /// </summary>
    Vector3[] positions = new Vector3[2];

    void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();

        // Needs at least two feet; they start hidden and are shown only during a move.
        for (var i = 0; i < 2; ++i) {
            positions[i] = feet[i].localPosition;
            feet[i].gameObject.SetActive(false);
        }
    }

    public override void OnStartServer()
    {
        if (probability > 0) {
            // Stopping by name first keeps a repeated OnStartServer from running two loops.
            StopCoroutine("SlowUpdate");
            StartCoroutine("SlowUpdate");
        }
    }

    void OnDisable()
    {
        StopCoroutine("SlowUpdate");
    }

    IEnumerator SlowUpdate()
    {
        // The first roll comes 12 to 20 seconds after start: a random 2 to 10 second delay plus
        // the 10 second wait.
        yield return new WaitForSeconds(Random.Range(2f, 10f));

        while (true) {
            yield return slowUpdateWait;

            if (Settings.RandomEvents >= 2) {
                if (nightCurve.Evaluate(TimeManager.Time) >= 1) {
                    if (Random.Range(0f, 1f) <= probability)
                        CmdMove();
                }
            }
        }
    }

    void Update()
    {
        if (Settings.RandomEvents < 2 || boxCollider == null || nightCurve.Evaluate(TimeManager.Time) < 1)
            return;

        GameObject grabbed = null;
        // Only a change from holding nothing to holding something counts as a grab; swapping
        // directly between objects does not.
        if (lastGrabbed != ObjectGrabber.carriedObject) {
            if (lastGrabbed == null && ObjectGrabber.carriedObject != null)
                grabbed = ObjectGrabber.carriedObject;

            lastGrabbed = ObjectGrabber.carriedObject;
        }

        if (PlayerVRSetup.VREnabled) {
            for (var i = 0; i < 2; ++i) {
                // The same empty-to-held check runs for each VR hand; if both hands grab in one
                // frame, the second hand's object is used.
                if (lastHandGrabbeds[i] != HandGrabber.HandGrabbers[i].GrabbedObject) {
                    if (lastHandGrabbeds[i] == null && HandGrabber.HandGrabbers[i].GrabbedObject != null)
                        grabbed = HandGrabber.HandGrabbers[i].GrabbedObject.gameObject;

                    lastHandGrabbeds[i] = HandGrabber.HandGrabbers[i].GrabbedObject;
                }
            }
        }

        if (grabbed) {
            // The box in its own frame: OverlapBox takes half sizes and the box's rotation.
            var count = Physics.OverlapBoxNonAlloc(boxCollider.transform.TransformPoint(boxCollider.center), Vector3.Scale(boxCollider.size, boxCollider.transform.lossyScale) * 0.5f, colliders, boxCollider.transform.rotation);

            foundObjects.Clear();

            for (var i = 0; i < count; ++i) {
                // Only Selectable bodies are considered, and foundObjects skips bodies already
                // seen through another of their colliders.
                if (colliders[i].attachedRigidbody && !foundObjects.Contains(colliders[i].attachedRigidbody.gameObject) &&
                        colliders[i].attachedRigidbody.GetComponent<Selectable>()) {
                    // Reaching the grabbed object ends the scan, with one 10% roll per grab.
                    if (grabbed == colliders[i].attachedRigidbody.gameObject) {
                        if (Random.Range(0f, 1f) <= 0.1f)
                            CmdMove();

                        break;
                    }
                    else {
                        foundObjects.Add(colliders[i].attachedRigidbody.gameObject);
                    }
                }
            }
        }
    }

    [Command(ignoreAuthority = true)]
    void CmdMove()
    {
        RpcMove();
    }

    [ClientRpc]
    void RpcMove()
    {
        StopCoroutine("Move");
        StartCoroutine("Move");
    }

    IEnumerator Move()
    {
        var targets = new Vector3[2];

        for (var i = 0; i < 2; ++i) {
            feet[i].gameObject.SetActive(true);

            targets[i] = positions[i];
            targets[i].x += 1.3f;
        }

        // t grows by twice the frame time, so the slide takes about half a second, roughly 30
        // frames at 60 fps.
        for (var t = 0f; t <= 1f; t += Time.deltaTime * 2f) {
            for (var i = 0; i < 2; ++i)
                feet[i].localPosition = Vector3.Lerp(positions[i], targets[i], forward ? t : 1 - t);

            yield return null;
        }

        for (var i = 0; i < 2; ++i)
            feet[i].gameObject.SetActive(false);

        // The direction flips only when a move completes; a move restarted by RpcMove keeps the
        // old direction.
        forward = !forward;
    }
}
