/*
 * Awake makes this component the shared Instance; PlaySFX plays through sfxSource the first clip
 * in sfxClips with the given name, and does nothing when none matches.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    public AudioSource sfxSource;
    public AudioClip[] sfxClips;

    private void Awake()
    {
        Instance = this;
    }

    public void PlaySFX(string clipName)
    {
        foreach (AudioClip clip in sfxClips)
        {
            if (clip.name == clipName)
            {
                sfxSource.PlayOneShot(clip);
                return;
            }
        }
    }
}
