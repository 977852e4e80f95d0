/*
 * Applies the winter look to the shared skybox material and quality settings while this object
 * exists, saving the old values in Start and restoring them in OnDestroy. Weather tint strength
 * comes in through the static UpdateWeatherTint. A call made before an instance exists is kept in
 * initValue and applied by Update once Start has run.
 */
using UnityEngine;

public class WinterManager : MonoBehaviour
{
    static WinterManager Instance;
    /// <summary>
    /// Tint strength waiting to be applied; -1 means none is waiting.
    /// </summary>
    static float initValue = -1f;

    public Cubemap cubemap;
    public Color weatherTint = new Color(0.6f, 0.6f, 0.6f, 0f);
    public float weatherTintIntensity = 0.7f;
    Material skybox;
    Cubemap cubemapBackup;
    float sunSizeBackup;
    int shadowQualityBackup;

    void Start()
    {
        Instance = this;
        // RenderSettings.skybox is a shared material, so every change here must be undone in
        // OnDestroy.
        skybox = RenderSettings.skybox;
        if (cubemap)
        {
            cubemapBackup = (Cubemap)skybox.GetTexture("_CubemapTex");
            sunSizeBackup = skybox.GetFloat("_SunSize");
            skybox.SetTexture("_CubemapTex", cubemap);
            skybox.SetFloat("_SunSize", 0.022f);
        }
        skybox.EnableKeyword("_WEATHERTINT");

        shadowQualityBackup = QualitySettings.shadowCascades;
        // The old cascade count is saved first so OnDestroy can put it back.
        QualitySettings.shadowCascades = 0;
    }
    void Update()
    {
        // This keeps retrying until an instance takes the waiting value, because UpdateWeatherTint
        // then resets it to -1.
        if (initValue > -1f)
        {
            UpdateWeatherTint(initValue);
        }
    }
	void OnDestroy()
	{
        // Cubemap and sun size are restored only when Start swapped them and a backup exists.
        if (cubemap && skybox && cubemapBackup)
		{
            skybox.SetTexture("_CubemapTex", cubemapBackup);
            skybox.SetFloat("_SunSize", sunSizeBackup);
        }
        skybox.DisableKeyword("_WEATHERTINT");
        QualitySettings.shadowCascades = shadowQualityBackup;
        Instance = null;
    }

    public static void UpdateWeatherTint(float intensity)
    {
        if (!Instance)
        {
            // With no instance yet, the value is kept for Update to apply later.
            initValue = intensity;
            return;
        }
        initValue = -1f;
        // The alpha carries the strength, e.g. 0.5 with the default 0.7 gives 0.35.
        Instance.weatherTint.a = intensity * Instance.weatherTintIntensity;
        Instance.skybox.SetVector("_WeatherTint", Instance.weatherTint);
    }
}
