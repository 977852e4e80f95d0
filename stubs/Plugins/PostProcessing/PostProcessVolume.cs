// Stand-in for Post-processing v2's volumes, profiles, effect settings and parameters (Unity package, not available here): they hold their values, nothing is blended or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public partial class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public float blendDistance;
        public float weight = 1f;
        public float priority;

        PostProcessProfile internalProfile;

        // As in the package, the first read gives this volume its own copy of the shared profile.
        public PostProcessProfile profile
        {
            get
            {
                if (internalProfile == null)
                {
                    internalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                        foreach (PostProcessEffectSettings s in sharedProfile.settings)
                            internalProfile.settings.Add(Instantiate(s));
                }
                return internalProfile;
            }
            set => internalProfile = value;
        }
    }

    public partial class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>
        /// Unlike the package, this stub neither throws when an effect of the same type is already
        /// in the list nor turns the new effect's enabled parameter on, so the effect it returns
        /// starts disabled.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T effect = ScriptableObject.CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => GetSetting<T>() != null;

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
                if (s is T t) return t;
            return null;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    public partial class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };
    }

    [Serializable]
    public partial class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed partial class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed partial class IntParameter : ParameterOverride<int> { }
    [Serializable] public sealed partial class BoolParameter : ParameterOverride<bool> { }

    public enum AmbientOcclusionMode { ScalableAmbientObscurance, MultiScaleVolumetricObscurance }
    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }
    [Serializable] public sealed partial class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode> { }
    [Serializable] public sealed partial class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }

    public sealed partial class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter { value = AmbientOcclusionMode.MultiScaleVolumetricObscurance };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter { value = AmbientOcclusionQuality.Medium };
    }

    public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill, Custom }
    public enum ScreenSpaceReflectionResolution { Downsampled, FullSize, Supersampled }
    [Serializable] public sealed partial class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset> { }
    [Serializable] public sealed partial class ScreenSpaceReflectionResolutionParameter : ParameterOverride<ScreenSpaceReflectionResolution> { }

    public sealed partial class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter { value = ScreenSpaceReflectionPreset.Medium };
        public ScreenSpaceReflectionResolutionParameter resolution = new ScreenSpaceReflectionResolutionParameter { value = ScreenSpaceReflectionResolution.Downsampled };
    }
}
