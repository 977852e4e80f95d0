using UnityEngine;

// Day and night: follows TimeManager's clock, turns the sun and dims the light by the
// luminosity curve (1 full day, 0 night).
public class SkyManager : MonoBehaviour
{
    public AnimationCurve luminosity = new AnimationCurve();
    public Light sun;
    public float sunIntensity = 1f;
    public float sunYaw = 0f;

    // The clock's time as a fraction of a day, refreshed every frame.
    [System.NonSerialized]
    public float time;

    void Awake()
    {
        time = TimeManager.Time;
    }

    void Update()
    {
        time = TimeManager.Time;
        // Without a curve the light stays full.
        float light = luminosity != null && luminosity.length > 0 ? luminosity.Evaluate(time) : 1f;

        // The sun rises at 0.25 and sets at 0.75.
        if (sun != null)
        {
            sun.transform.rotation = Quaternion.Euler(time * 360f - 90f, sunYaw, 0f);
            sun.intensity = sunIntensity * light;
        }
        RenderSettings.ambientIntensity = light;
    }
}
