/*
 * Turns a trigger volume into a trash target for grabbed objects. The trigger callbacks count
 * colliders per held object in candidates. TrashingObject names the current target and moves the
 * SelectableManager socket with it. Update swaps and pulses the icons, and Trash destroys the
 * target. This state is static and shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrashItemButton : MonoBehaviour
{
    public RectTransform normal;
    public RectTransform hover;

    /// <summary>
    /// Set from normal by the most recent Awake, and Trash uses its position.
    /// </summary>
    public static RectTransform trashButton;

    /// <summary>
    /// Counts the colliders of each held object inside the trigger, so an object with several
    /// colliders stays a candidate until the last one leaves.
    /// </summary>
    private static Dictionary<GameObject, int> candidates = new Dictionary<GameObject, int>();
    private static Dictionary<GameObject, float> toDestroy = new Dictionary<GameObject, float>();
    private static Dictionary<Collider, int> toDestroyColliders = new Dictionary<Collider, int>();

    public static GameObject _trashingObject;
    public static GameObject TrashingObject {
        get {
            return _trashingObject;
        }
        set {
            // The socket moves only on a real change, with the old socket removed before the new
            // one is added.
            if (_trashingObject != value)
            {
                if (_trashingObject != null)
                {
                    SelectableManager.RemoveSocket(_trashingObject);
                }
                if (value != null)
                {
                    SelectableManager.AddSocket(value);
                }
                _trashingObject = value;
            }
        }
    }

    private static float scaleTime = 0;

    void Awake() {
        trashButton = normal;
    }

    void Update() {
        // True when the icons disagree with the state. For example, with a target and normal
        // showing, hover is shown, normal is hidden and the pulse restarts.
        if ((TrashingObject != null) == normal.gameObject.activeSelf) {
            hover.gameObject.SetActive(normal.gameObject.activeSelf);
            normal.gameObject.SetActive(!normal.gameObject.activeSelf);
            scaleTime = 0;
        }

        if (TrashingObject) {
            scaleTime += Time.unscaledDeltaTime;
            // Unscaled time keeps the pulse running whatever the time scale. At scaleTime 0, t is
            // 0.5 and the scale is 1.15, and it ranges from 1 to 1.3.
            float t = Mathf.Sin(scaleTime * 8) * 0.5f + 0.5f;
            hover.localScale = Vector3.one * Mathf.Lerp(1, 1.3f, t);
        }
    }

    public static void Trash() {
        if (TrashingObject) {
            if (candidates.ContainsKey(TrashingObject)) {
                candidates.Remove(TrashingObject);
            }
            ObjectDestroyer.Destroy(TrashingObject, trashButton.transform.position);
            TrashingObject = null;
        }
    }

    private void OnDisable() {
        if (TrashingObject) {
            TrashingObject = null;
        }
        if (candidates.Count > 0) {
            candidates.Clear();
        }
    }

    void OnTriggerEnter(Collider other) {
        Selectable selectable = other.attachedRigidbody?.GetComponent<Selectable>();
        if (selectable) {
            // Only objects held by ObjectGrabber or HandGrabber count, and the newest to enter
            // becomes the target.
            if (ObjectGrabber.carriedObject == selectable.gameObject
                || HandGrabber.IsGrabbed(selectable.gameObject)) {
                GameObject go = selectable.gameObject;
                if (candidates.ContainsKey(go)) {
                    candidates[go]++;
                } else {
                    candidates.Add(go, 1);
                }
                TrashingObject = go;
            }
        }
    }

    private void OnTriggerExit(Collider other) {
        Selectable selectable = other.attachedRigidbody?.GetComponent<Selectable>();
        if (selectable && candidates.ContainsKey(selectable.gameObject)) {
            GameObject go = selectable.gameObject;
            candidates[go]--;
            if (candidates[go] <= 0) {
                candidates.Remove(go);
                if (candidates.Count > 0) {
                    // Falls back to any remaining candidate, and the dictionary's order decides
                    // which.
                    foreach (var pair in candidates) {
                        TrashingObject = pair.Key;
                        break;
                    }
                } else {
                    TrashingObject = null;
                }
            }
        }
    }
}
