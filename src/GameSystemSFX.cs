/*
 * Plays one-shot sound effects for a console's buttons and lid, chosen by the Sounds enum, with
 * slight random pitch and volume. Awake reuses or adds an AudioSource and builds a clip array in
 * enum order, so PlaySound can index it by the enum value.
 */
using UnityEngine;

public class GameSystemSFX : MonoBehaviour
{
    public enum Sounds { powerButton, resetButton, ejectButton, open, close, insert, remove }

    const float MIN_VOLUME = 0.9f;
    const float MAX_VOLUME = 1.0f;

    const float MIN_PITCH = 0.9f;
    const float MAX_PITCH = 1.05f;

    [SerializeField] AudioClip powerButton;
    [SerializeField] AudioClip resetButton;
    [SerializeField] AudioClip ejectButton;
    [SerializeField] AudioClip open;
    [SerializeField] AudioClip close;
    [SerializeField] AudioClip insert;
    [SerializeField] AudioClip remove;

    /// <summary>
    /// Order must match the Sounds enum, since PlaySound casts the enum to an index.
    /// </summary>
    AudioClip[] clips;
    float[] lastPlayTimes;
    AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = MIN_VOLUME;
        }

        audioSource.playOnAwake = false;

        clips = new AudioClip[] { powerButton, resetButton, ejectButton, open, close, insert, remove };
        lastPlayTimes = new float[clips.Length];
    }

    public void PlaySound(Sounds sound)
    {
        var index = (int)sound;

        // Repeats of the same sound within 0.04 seconds are dropped; each sound is timed
        // separately.
        if (Time.time - lastPlayTimes[index] < 0.04f) return; // prevent clipping on a same, heavy clip

        lastPlayTimes[index] = Time.time;

        var clip = clips[index];

        // A missing clip still updates the last-play time but plays nothing.
        if (clip != null)
        {
            audioSource.pitch = UnityEngine.Random.Range(MIN_PITCH, MAX_PITCH);
            audioSource.volume = UnityEngine.Random.Range(MIN_VOLUME, MAX_VOLUME);
            audioSource.PlayOneShot(clip);
        }
    }
}
