/*
 * A base class that lets all lights be switched off together and later put back as they were. A
 * static list registers every live emitter. SaveAndDisableLights and RestoreLights must alternate,
 * which lightSaved enforces.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class LightEmitter : NetworkBehaviour
{
    public Light light;
    public GameObject lightObject;

    static List<LightEmitter> lightEmitters = new List<LightEmitter>();
    public static bool lightSaved = false;
    bool wasEnabled;

    void Awake()
    {
        lightEmitters.Add(this);
        // Every emitter starts dark, so one created while lights are saved is restored to off.
        SetLightEnabled(false);
    }

    void OnDestroy()
    {
        if (lightEmitters.Contains(this))
            lightEmitters.Remove(this);
    }

    public void SetLightEnabled(bool enabled)
    {
        if (light)
            light.enabled = enabled;
        if (lightObject)
            lightObject.SetActive(enabled);
    }

    public bool GetLightEnabled()
    {
        // A light counts as on if either the Light component or the object is on; with neither
        // assigned it is off.
        return light && light.enabled || lightObject && lightObject.activeSelf;
    }

    void SaveAndDisableLight()
    {
        wasEnabled = GetLightEnabled();

        SetLightEnabled(false);
    }

    void RestoreLight()
    {
        SetLightEnabled(wasEnabled);
    }

    public static void SaveAndDisableLights()
    {
        // A second save before a restore is ignored, so it cannot overwrite the saved states with
        // all off.
        if (lightSaved)
            return;

        foreach (var emitter in lightEmitters)
            emitter.SaveAndDisableLight();

        lightSaved = true;
    }

    public static void RestoreLights()
    {
        // A restore without an earlier save does nothing.
        if (!lightSaved)
            return;

        foreach (var emitter in lightEmitters)
            emitter.RestoreLight();

        lightSaved = false;
    }
}
