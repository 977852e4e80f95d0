/*
 * Turns costly scene content off while the window's visibility flag is false and back on when it
 * is true. Start fixes the set of managed objects and collects their light probe proxy volumes and
 * particle systems. Update polls WindowVisibility.isVisible and calls SetVisible on each change,
 * and Refresh lets other code re-apply the flag to every manager. Replacement objects are always
 * set to the opposite state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowCullingManager : MonoBehaviour
{
    public List<GameObject> objects;
    public List<GameObject> replacements;
    public static bool reflectionOverriden = false;
    /// <summary>
    /// Objects in this list are left in whatever state their owner set; SeasonLoader fills it with
    /// the objects it hides.
    /// </summary>
    public static List<GameObject> IgnoreList = new List<GameObject>();

    List<LightProbeProxyVolume> proxyVolumes = new List<LightProbeProxyVolume>();
    List<ParticleSystem> particleSystems = new List<ParticleSystem>();
    bool wasVisible;

    void Start()
    {
        // Objects already inactive at Start are dropped for good and will never be switched on.
        objects.RemoveAll((GameObject obj) => !obj.activeSelf);
        foreach (GameObject obj in objects)
		{
            proxyVolumes.AddRange(obj.GetComponentsInChildren<LightProbeProxyVolume>());
            particleSystems.AddRange(obj.GetComponentsInChildren<ParticleSystem>());
        }
        // Objects that are particle systems themselves are taken out, so they are paused and have
        // their renderer disabled rather than being deactivated.
        objects.RemoveAll((GameObject obj) => obj.GetComponent<ParticleSystem>() != null);
        SetVisible(WindowVisibility.isVisible);
    }
    void Update()
    {
        if (wasVisible != WindowVisibility.isVisible)
        {
            SetVisible(WindowVisibility.isVisible);
        }
    }

    public static void Refresh()
	{
        foreach (WindowCullingManager windowCullingManager in UnityEngine.Object.FindObjectsOfType<WindowCullingManager>())
		{
            windowCullingManager.SetVisible(WindowVisibility.isVisible);
        }
	}

    void SetVisible(bool visible)
	{
        // The flag is stored rather than the argument, so Update's comparison stays right even
        // when Refresh calls this.
        wasVisible = WindowVisibility.isVisible;
        foreach (GameObject obj in objects)
		{
            bool shouldIgnore = false;
            // Linear scan for each object, so the cost grows with objects times ignored entries.
            foreach (GameObject ignoredObject in IgnoreList)
			{
                if (obj == ignoredObject)
                {
                    shouldIgnore = true;
                    break;
                }
            }
            if (!shouldIgnore)
            {
                obj.SetActive(visible);
            }
        }
        foreach (GameObject obj in replacements)
        {
            obj.SetActive(!visible);
        }
        if (visible)
        {
            foreach (LightProbeProxyVolume proxyVolume in proxyVolumes)
            {
                // Volumes are refreshed only on becoming visible, because they were not kept up to
                // date while hidden.
                proxyVolume.Update();
			}
        }
        foreach (ParticleSystem particleSystem in particleSystems)
		{
            if (visible)
            {
                particleSystem.Play();
            }
            else
            {
                // Pausing, not stopping, keeps the particles in place so they resume where they
                // left off.
                particleSystem.Pause();
            }
            particleSystem.GetComponent<ParticleSystemRenderer>().enabled = visible;
        }
    }
}
