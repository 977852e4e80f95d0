// Stand-in for UnityEngine's ParticleSystem, ParticleSystemRenderer and ParticleSystemForceField (Unity particles, not available here): play state and values kept, nothing is emitted or drawn.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        public partial struct MinMaxCurve
        {
            [SerializeField] float m_Constant;
            public float constant { get => m_Constant; set => m_Constant = value; }
            public MinMaxCurve(float constant) { m_Constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        bool playing, paused;

        public bool isPlaying => playing;

        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = true; p.paused = false; } }
        public void Pause(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) if (p.playing) { p.playing = false; p.paused = true; } }
        public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = false; p.paused = false; } }
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public partial class ParticleSystemRenderer : Renderer { }

    public partial class ParticleSystemForceField : Behaviour
    {
        [SerializeField] ParticleSystem.MinMaxCurve m_DirectionX;
        [SerializeField] ParticleSystem.MinMaxCurve m_DirectionY;
        [SerializeField] ParticleSystem.MinMaxCurve m_DirectionZ;
        public ParticleSystem.MinMaxCurve directionX { get => m_DirectionX; set => m_DirectionX = value; }
        public ParticleSystem.MinMaxCurve directionZ { get => m_DirectionZ; set => m_DirectionZ = value; }
    }
}
