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

        /// <summary>
        /// This stub only keeps non-null resources; the package's Init also prepares the layer's
        /// rendering state.
        /// </summary>
        public void Init(PostProcessResources resources)
        {
            if (resources != null) m_Resources = resources;
        }
    }

    [Serializable]
    public sealed partial class TemporalAntialiasing
    {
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
    }

    [Serializable]
    public sealed partial class Fog
    {
        public bool enabled = true;
    }
}
