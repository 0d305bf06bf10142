/*
 * Plays an audio clip once at a world position, optionally at a given volume.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static void PlaySound(AudioClip clip, Vector3 position)
    {
        AudioSource.PlayClipAtPoint(clip, position);
    }

    public static void PlaySound(AudioClip clip, float volume, Vector3 position)
    {
        AudioSource.PlayClipAtPoint(clip, position, volume);
    }
}
