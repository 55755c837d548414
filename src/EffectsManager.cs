using UnityEngine;

/// <summary>
/// Plays the game's sound effects, chosen by index into soundEffects, from where they happen.
/// </summary>
public class EffectsManager : MonoBehaviour
{
    public static EffectsManager instance;

    public AudioClip[] soundEffects;
    [SerializeField] private AudioSource audioSource;

    private void Awake()
    {
        instance = this;
    }

    public void PlayNewSoundEffect(int clip, float volume, float pitch, bool loop, Vector3 position, int layer = 1)
    {
        audioSource.transform.position = position;
        audioSource.clip = soundEffects[clip];
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSource.loop = loop;
        audioSource.Play();
    }
}
