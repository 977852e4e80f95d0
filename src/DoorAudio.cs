/*
 * Keeps one persistent player for door open and close sounds, limiting each sound to one play
 * every 0.3 seconds.
 */
using UnityEngine;

public class DoorAudio : MonoBehaviour
{
    static DoorAudio Instance;

    static float[] lastPlayedTime = new[] { 0f, 0f };

    [SerializeField]
    AudioSource audioSource;
    [SerializeField]
    AudioClip doorOpen;
    [SerializeField]
    AudioClip doorClose;

    void Awake()
    {
        // A later copy destroys itself, so only the first instance plays sounds.
        if (Instance) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Unparenting is needed because DontDestroyOnLoad applies only to root objects.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
    }

    public static void Play(bool open)
    {
        if (!Instance)
            return;

        var soundIndex = open ? 0 : 1;

        // Each sound has its own slot. An open at 1.0 s plays, a second open at 1.2 s is dropped,
        // and a close at 1.2 s still plays.
        if (Time.realtimeSinceStartup - lastPlayedTime[soundIndex] > 0.3f) {
            lastPlayedTime[soundIndex] = Time.realtimeSinceStartup;
            Instance.audioSource.PlayOneShot(open ? Instance.doorOpen : Instance.doorClose);
        }
    }
}
