// Stand-in for Post-processing v2's PostProcessLayer and its antialiasing and fog settings (Unity package, not available here): holds its settings, renders nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public partial class PostProcessResources : ScriptableObject { }

    public partial class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing,
        }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public bool stopNaNPropagation = true;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
        public Fog fog = new Fog();

        [SerializeField] PostProcessResources m_Resources;

        public void Init(PostProcessResources resources)
        {
            if (resources != null) m_Resources = resources;
        }
    }

    [Serializable]
    public sealed partial class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }

    [Serializable]
    public sealed partial class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low, Medium, High }

        public Quality quality = Quality.High;
    }

    [Serializable]
    public sealed partial class FastApproximateAntialiasing
    {
        public bool fastMode;
        public bool keepAlpha;
    }

    [Serializable]
    public sealed partial class Fog
    {
        public bool enabled = true;
        public bool excludeSkybox = true;
    }
}
