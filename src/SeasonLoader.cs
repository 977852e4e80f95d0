/*
 * Swaps a season's look in and out. A component without a prefab swaps the main texture on listed
 * materials in Start and puts the originals back in OnDestroy. Load hides the listed scene
 * objects, puts them on the window culling ignore list so culling cannot reactivate them, and
 * instantiates the season prefab. Unload reverses all of this and asks culling to re-apply
 * visibility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SeasonLoader : MonoBehaviour, ISeason
{
    [Serializable]
    public class MaterialSwitch
    {
        public Material material;
        public Texture albedo;
        [NonSerialized]
        public Texture albedoOrig;
    }

    [SerializeField] GameObject prefab;
    [SerializeField, Space] List<GameObject> hiddenObjects;
    [SerializeField] List<MaterialSwitch> materialSwitches;

    GameObject loadedPrefab;

    void Start()
    {
        // A component with a prefab is only a loader and must not touch the materials.
        if (prefab)
        {
            return;
        }

        // Materials might be shared after this, so we gotta manually swap the textures
        foreach (MaterialSwitch materialSwitch in materialSwitches)
        {
            materialSwitch.albedoOrig = materialSwitch.material.mainTexture;
            materialSwitch.material.mainTexture = materialSwitch.albedo;
        }
    }

    public void Load()
    {
        foreach (GameObject hiddenObject in hiddenObjects)
        {
            hiddenObject.SetActive(false);
        }
        WindowCullingManager.IgnoreList.Clear();
        // Clearing the list before adding means only this loader's objects are ignored, which
        // holds as long as one loader is loaded at a time.
        WindowCullingManager.IgnoreList.AddRange(hiddenObjects);
        loadedPrefab = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
    }
    public void Unload()
    {
        foreach (GameObject hiddenObject in hiddenObjects)
        {
            hiddenObject.SetActive(true);
        }
        WindowCullingManager.IgnoreList.Clear();
        // Once the ignore list is empty, Refresh lets culling set the restored objects to match
        // the current window visibility.
        WindowCullingManager.Refresh();
        if (loadedPrefab)
        {
            DestroyImmediate(loadedPrefab);
        }
    }

    void OnDestroy()
    {
        // Reset swapped materials to their orignal textures
        foreach (MaterialSwitch materialSwitch in materialSwitches)
        {
            // Only switches that Start changed are restored, and nulling the field keeps a second
            // restore from happening.
            if (materialSwitch.albedoOrig)
            {
                materialSwitch.material.mainTexture = materialSwitch.albedoOrig;
                materialSwitch.albedoOrig = null;
            }
        }
    }
}
