// Stand-in for UnityEngine.AudioClip and AudioSource (Unity audio, not available here): silent; values kept, a source plays for its clip's length.
namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Channels = 1;
        [SerializeField] int m_Frequency = 44100;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
    }

    public partial class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_audioClip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] bool m_PlayOnAwake = true;
        bool playing, paused;
        float position, playStart;

        // Another clip stops what was playing, as in Unity.
        public AudioClip clip { get => m_audioClip; set { if (value != m_audioClip) Stop(); m_audioClip = value; } }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

        // Playing lasts for the clip's length (forever when looping); a blank clip is over at once.
        public bool isPlaying => playing && m_audioClip != null && (m_Loop || Elapsed() < m_audioClip.length);
        float Elapsed() => position + (playing ? (Time.unscaledTime - playStart) * Mathf.Abs(m_Pitch) : 0f);

        // Play resumes a paused source and otherwise starts from the beginning.
        public void Play()
        {
            if (!paused) position = 0f;
            paused = false; playing = true; playStart = Time.unscaledTime;
        }
        public void Play(ulong delay) => Play();
        public void Stop() { playing = paused = false; position = 0f; }
        public void Pause()
        {
            if (!playing) return;
            position = Elapsed();
            playing = false; paused = true;
        }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}
