using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

// Applies the graphics settings: screen mode and size, supersampling, and the antialiasing,
// ambient occlusion and reflections of the post-processing stack.
public static class GraphicSettingsManager
{
    // Window sizes offered in windowed mode; those larger than the desktop are left out by the menu.
    static readonly int[,] windowSizes =
    {
        { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1280, 1024 }, { 1366, 768 }, { 1440, 900 },
        { 1600, 900 }, { 1680, 1050 }, { 1920, 1080 }, { 1920, 1200 }, { 2560, 1440 }, { 3840, 2160 }
    };

    static bool smaa;
    static float ssaaLevel = 1f;
    static int aoQuality;
    static int ssrQuality;

    // The screen sizes of full screen mode, one for each size, smallest first.
    public static IEnumerable<Resolution> Resolutions
    {
        get
        {
            return Screen.resolutions
                .GroupBy(r => (r.width, r.height))
                .Select(g => g.OrderByDescending(r => r.refreshRate).First())
                .OrderBy(r => r.width).ThenBy(r => r.height)
                .ToList();
        }
    }

    public static IEnumerable<Resolution> WindowedResolutions
    {
        get
        {
            var list = new List<Resolution>();
            for (int i = 0; i < windowSizes.GetLength(0); i++)
            {
                list.Add(new Resolution { width = windowSizes[i, 0], height = windowSizes[i, 1] });
            }
            return list;
        }
    }

    // "1920x1080", or "1920x1080@60" with a refresh rate; an unset resolution (no size) is empty.
    // ParseResolution reads it back.
    public static string ResolutionToString(Resolution resolution, bool fullscreen)
    {
        if (resolution.width <= 0 || resolution.height <= 0)
        {
            return string.Empty;
        }
        string text = resolution.width.ToString(CultureInfo.InvariantCulture) + "x" + resolution.height.ToString(CultureInfo.InvariantCulture);
        if (resolution.refreshRate > 0)
        {
            text += "@" + resolution.refreshRate.ToString(CultureInfo.InvariantCulture);
        }
        return text;
    }

    // Text that does not hold a size gives an unset resolution (no size), which SetFullscreen
    // replaces by the desktop's size in full screen and by the window's size in windowed mode.
    public static Resolution ParseResolution(string text, bool fullscreen)
    {
        Resolution resolution = new Resolution();
        if (string.IsNullOrWhiteSpace(text))
        {
            return resolution;
        }

        string[] sizeAndRate = text.Trim().Split('@');
        string[] size = sizeAndRate[0].Split('x', 'X');
        if (sizeAndRate.Length > 2 || size.Length != 2
            || !int.TryParse(size[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int width)
            || !int.TryParse(size[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int height)
            || width <= 0 || height <= 0)
        {
            return resolution;
        }

        int refreshRate = 0;
        if (sizeAndRate.Length == 2 && (!int.TryParse(sizeAndRate[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out refreshRate) || refreshRate < 0))
        {
            return resolution;
        }

        resolution.width = width;
        resolution.height = height;
        resolution.refreshRate = refreshRate;
        return resolution;
    }

    public static void SetFullscreen(bool fullscreen)
    {
        Resolution resolution = fullscreen ? Settings.FullScreenResolution : Settings.WindowedScreenResolution;
        if (resolution.width <= 0 || resolution.height <= 0)
        {
            resolution = fullscreen ? Screen.currentResolution : new Resolution { width = Screen.width, height = Screen.height };
        }
        Screen.SetResolution(resolution.width, resolution.height, fullscreen);
    }

    // Sets the size in the current mode and keeps it as that mode's setting.
    public static void SetResolution(int width, int height)
    {
        bool fullscreen = Screen.fullScreen;
        Screen.SetResolution(width, height, fullscreen);

        Resolution resolution = new Resolution { width = width, height = height };
        if (fullscreen)
        {
            resolution.refreshRate = Screen.currentResolution.refreshRate;
            Settings.FullScreenResolution = resolution;
        }
        else
        {
            Settings.WindowedScreenResolution = resolution;
        }
    }

    public static void SetSMAA(bool enabled)
    {
        smaa = enabled;
        foreach (PostProcessLayer layer in Object.FindObjectsOfType<PostProcessLayer>())
        {
            ApplySMAA(layer);
        }
    }

    // The rendering scale: 1 is the display's resolution, 2 renders four times the pixels.
    public static void SetSSAALevel(float level)
    {
        ssaaLevel = level;
        XRSettings.eyeTextureResolutionScale = level;
    }

    // 0 off, 1 to 4 low to ultra.
    public static void SetAOQuality(int quality)
    {
        aoQuality = quality;
        foreach (PostProcessVolume volume in Object.FindObjectsOfType<PostProcessVolume>())
        {
            ApplyAO(volume);
        }
    }

    // 0 off, 1 to 7 the presets from lower to overkill.
    public static void SetSSRQuality(int quality)
    {
        ssrQuality = quality;
        foreach (PostProcessVolume volume in Object.FindObjectsOfType<PostProcessVolume>())
        {
            ApplySSR(volume);
        }
    }

    static void ApplySMAA(PostProcessLayer layer)
    {
        layer.antialiasingMode = smaa ? PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing : PostProcessLayer.Antialiasing.None;
    }

    static void ApplyAO(PostProcessVolume volume)
    {
        if (volume.profile.TryGetSettings(out AmbientOcclusion ao))
        {
            ao.enabled.Override(aoQuality > 0);
            if (aoQuality > 0)
            {
                ao.quality.Override((AmbientOcclusionQuality)Mathf.Clamp(aoQuality, (int)AmbientOcclusionQuality.Low, (int)AmbientOcclusionQuality.Ultra));
            }
        }
    }

    static void ApplySSR(PostProcessVolume volume)
    {
        if (volume.profile.TryGetSettings(out ScreenSpaceReflections ssr))
        {
            ssr.enabled.Override(ssrQuality > 0);
            if (ssrQuality > 0)
            {
                ssr.preset.Override((ScreenSpaceReflectionPreset)Mathf.Clamp(ssrQuality - 1, (int)ScreenSpaceReflectionPreset.Lower, (int)ScreenSpaceReflectionPreset.Overkill));
            }
        }
    }

    // The saved settings are applied once the first scene is up, and again to the cameras and
    // volumes of every scene loaded later.
    [RuntimeInitializeOnLoadMethod]
    static void ApplySavedSettings()
    {
        smaa = Settings.SMAA;
        ssaaLevel = Settings.SSAA;
        aoQuality = Settings.AO;
        ssrQuality = Settings.SSR;
        QualitySettings.vSyncCount = Settings.VSync;
        XRSettings.eyeTextureResolutionScale = ssaaLevel;
        ApplyAll();

        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ApplyAll();
    }

    static void ApplyAll()
    {
        foreach (PostProcessLayer layer in Object.FindObjectsOfType<PostProcessLayer>())
        {
            ApplySMAA(layer);
        }
        foreach (PostProcessVolume volume in Object.FindObjectsOfType<PostProcessVolume>())
        {
            ApplyAO(volume);
            ApplySSR(volume);
        }
    }
}
