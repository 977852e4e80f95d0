/*
 * Runs the room-save panel. It shows a warning until the user dismisses it once, creates extra
 * save-slot entries, and keeps a counter of saveable items in the scene. RefreshItemCounter is the
 * static entry point: it restarts the CountItems coroutine on the one registered instance, which
 * scans the scene and fills the counter text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SaveMenu : MonoBehaviour
{

    public GameObject warning;
    public Text counter;

    /// <summary>
    /// Slot {0} is the total; the remaining slots pair a count with a plural suffix for objects,
    /// systems and games.
    /// </summary>
    private const string counterText = "Items in this room: <color=#A7CBD9><b>{0}</b></color>\n<size=12><color=#A7CBD9><b>{1}</b></color> object{2}, <color=#A7CBD9><b>{3}</b></color> system{4} and <color=#A7CBD9><b>{5}</b></color> game{6}.</size>";
    private static SaveMenu instance;

    void Awake()
    {
        instance = this;

        if (warning != null && !Settings.SeenRoomSaveWarning)
        {
            warning.SetActive(true);
        }
        // Clones the second SaveSlot found (index 1) MaxSaveSlots times under the same parent, so
        // at least two SaveSlot children must exist.
        GameObject baseSlot = GetComponentsInChildren<SaveSlot>()[1].gameObject;
        for (int i = 0; i < Settings.MaxSaveSlots; i++)
        {
            Instantiate(baseSlot, baseSlot.transform.parent);
        }
    }

    void OnEnable()
    {
        RefreshItemCounter(false);
    }

    public void WarningClicked()
    {
        Settings.SeenRoomSaveWarning = true;

        if (warning != null)
        {
            warning.SetActive(false);
        }
    }

    public static void RefreshItemCounter(bool delay = false)
    {
        // Skipped when there is no instance or it is inactive, since a coroutine cannot start on
        // an inactive object; OnEnable recounts when the panel is shown. Any count already running
        // is stopped first.
        if(instance != null && instance.isActiveAndEnabled)
        {
            instance.StopAllCoroutines();
            instance.StartCoroutine(instance.CountItems(delay));
        }
    }

    public IEnumerator CountItems(bool delay)
    {
        // Shows placeholders with plural wording until counting finishes.
        counter.text = string.Format(counterText, "...", "...", "s", "...", "s", "...", "s");

        if (delay) { yield return new WaitForSeconds(0.3f); }

        int objects = 0;
        foreach (Selectable selectable in FindObjectsOfType<Selectable>())
        {
            string name = selectable.gameObject.name;
            // Strips the "(Clone)" suffix Unity adds to instantiated objects, so the name matches
            // an inventory prefab name.
            if (name.EndsWith("(Clone)"))
            {
                name = name.Replace("(Clone)", "");
            }
            if (InventoryDatabase.ContainsPrefab(name))
            {
                objects++;
            }
        }

        // Yields a frame between scans to spread the work across frames.
        yield return null;

        foreach (CompoundObject co in FindObjectsOfType<CompoundObject>())
        {
            string name = co.gameObject.name;
            if (name.EndsWith("(Clone)"))
            {
                name = name.Replace("(Clone)", "");
            }
            if (InventoryDatabase.ContainsPrefab(name))
            {
                // A compound object adds the number of its children rather than one.
                objects += co.children.Count;
            }
        }

        yield return null;

        int systems = 0;
        foreach (GameSystem system in FindObjectsOfType<GameSystem>())
        {
            // Systems that carry a ScreenController are not counted.
            if (system.GetComponent<ScreenController>() == null)
            {
                systems++;
            }
        }

        yield return null;

        int discs = FindObjectsOfType<GameMedium>().Length;

        int total = objects + systems + discs;
        // For example, 1 object, 2 systems and 0 games give a total of 3 and read "1 object, 2
        // systems and 0 games."
        counter.text = string.Format(counterText, total, objects, objects == 1 ? "" : "s", systems, systems == 1 ? "" : "s", discs, discs == 1 ? "" : "s");
    }
}
