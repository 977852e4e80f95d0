/*
 * Drives seasonal decorations that switch on at night and off by day. A component with a prefab
 * assigned only instantiates it on Load and skips all setup. A component without one collects its
 * tree lights, houses and candle parts into groups in Awake and sets them to the current night
 * state at once. Update then watches the night curve and, on each day/night flip, restarts a
 * coroutine that switches the groups in random order, one group every tenth of a second of real
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SeasonDecorationLoader : MonoBehaviour, ISeason
{
	/// <summary>
	/// Emission colour written to candle renderers at night; the black colour below turns their
	/// glow off by day.
	/// </summary>
	static Color emissiveEnabled = Color.white * 1.6f;
	static Color emissiveDisabled = Color.black;


    [SerializeField] GameObject prefab;
    [SerializeField, Space] AnimationCurve nightCurve;
    [SerializeField] GameObject gargoyle;
    [SerializeField] GameObject treeLights;
    [SerializeField] string treePath;
    [SerializeField] GameObject[] houses;
    [SerializeField] GameObject[] candles;

    /// <summary>
    /// Instance created by Load under this transform, kept so Unload can destroy it.
    /// </summary>
    GameObject loadedPrefab;
    /// <summary>
    /// Last TimeManager.Time seen by Update, so the curve is only evaluated again when the time
    /// moves; the starting -1 forces a check on the first frame.
    /// </summary>
    float lastTime = -1f;
    bool isNight = true;
    WaitForSecondsRealtime lightsWait = new WaitForSecondsRealtime(0.1f);
    /// <summary>
    /// Each inner list is switched together as one step of the staggered sequence, and may hold
    /// GameObjects to toggle or Renderers to re-tint.
    /// </summary>
    List<List<Object>> groups = new List<List<Object>>();
    /// <summary>
    /// Reused buffers filled by GetComponentsInChildren for each candle, so no new list is made per
    /// candle.
    /// </summary>
    List<Renderer> tempRenderers = new List<Renderer>();
    List<Light> tempLights = new List<Light>();

    public void Load()
    {
        loadedPrefab = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
    }
    public void Unload()
    {
        if (loadedPrefab)
        {
            Destroy(loadedPrefab);
        }
    }

    void Awake()
    {
        // A component with a prefab is only a loader, so it needs none of the lighting setup
        // below.
        if (prefab)
        {
            return;
        }

        // It counts as night only where the curve gives exactly 1; any value below that counts as
        // day.
        isNight = nightCurve.Evaluate(TimeManager.Time) == 1f;

        GameObject tree = GameObject.Find(treePath);
        if (tree)
        {
            // The lights are re-parented onto the tree found by path and reset to its local
            // origin, so they follow the tree instead of this object.
            treeLights.transform.SetParent(tree.transform);
            treeLights.transform.localPosition = Vector3.zero;
            treeLights.transform.localRotation = Quaternion.identity;
            treeLights.transform.localScale = Vector3.one;
            groups.Add(new List<Object>() { treeLights });
        }
        else
        {
            // With no tree in the scene the lights have nowhere to go and are removed.
            Destroy(treeLights);
        }

        foreach (GameObject house in houses)
        {
            groups.Add(new List<Object>() { house });
        }

        foreach (GameObject candle in candles)
        {
            List<Object> list = new List<Object>();
            candle.GetComponentsInChildren<Renderer>(tempRenderers);
            foreach (Renderer renderer in tempRenderers)
            {
                // Flame objects are toggled whole, while renderers using the candle body material
                // stay active and only get their emission changed. Renderers with any other
                // material are left alone.
                if (renderer.sharedMaterial.name == "Candle_Flame2D")
                {
                    list.Add(renderer.gameObject);
                }
                else if (renderer.sharedMaterial.name == "Candle")
                {
                    list.Add(renderer);
                }
            }
            candle.GetComponentsInChildren<Light>(tempLights);
            foreach (Light light in tempLights)
            {
                list.Add(light.gameObject);
            }
            // Candles with nothing to switch add no empty group, so the coroutine spends no wait
            // on them.
            if (list.Count > 0)
            {
                groups.Add(list);
            }
        }

        // Applies the starting state at once, without the stagger, so nothing starts in the wrong
        // state.
        foreach (List<Object> group in groups)
        {
            foreach (Object item in group)
            {
                SetLight(item);
            }
        }
        if (gargoyle)
        {
            gargoyle.SetActive(isNight);
        }
    }
    void Update() {
        // With no groups there is nothing to animate, so the curve is not checked at all.
        if (groups.Count > 0 && lastTime != TimeManager.Time)
        {
            bool night = nightCurve.Evaluate(TimeManager.Time) == 1f;
            if (isNight != night)
            {
                isNight = night;
                // Stopping the running sequence first keeps a half-done pass from working against
                // the new state. Both calls use the string name, so the stop matches the start.
                StopCoroutine("SetLights");
                StartCoroutine("SetLights");
            }
            lastTime = TimeManager.Time;
        }
    }

    IEnumerator SetLights()
    {
        if (gargoyle)
        {
            gargoyle.SetActive(isNight);
        }
        // Sorting the indices by a random key shuffles them, e.g. 3 groups may run 2, 0, 1, so
        // lights come on in a different order each time.
        int[] order = Enumerable.Range(0, groups.Count).OrderBy(b => Random.value).ToArray();
        for (int i = 0; i < order.Length; i++)
        {
            foreach (Object item in groups[order[i]])
            {
                SetLight(item);
            }
            // The gargoyle has already switched, and the groups follow one per wait, so three
            // groups take about 0.3 s.
            yield return lightsWait;
        }
    }
    void SetLight(Object item)
    {
        if (item is GameObject)
        {
            (item as GameObject).SetActive(isNight);
        }
        else if (item is Renderer) 
        {
            Renderer renderer = item as Renderer;
            // Writing the emission through a property block changes only this renderer and leaves
            // the shared material untouched.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            block.SetColor("_EmissionColor", isNight ? emissiveEnabled : emissiveDisabled);
            renderer.SetPropertyBlock(block);
        }
    }

    void OnDestroy()
    {
        // The tree lights were moved under another object, so they would not be destroyed along
        // with this one.
        if (treeLights)
        {
            Destroy(treeLights);
        }
    }
}
