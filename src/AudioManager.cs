using UnityEngine;

/// <summary>
/// Plays the shared sound effects from the scene's audio sources. With no AudioManager in the
/// scene, or no source set, nothing plays. The settings' sound switch mutes them through the
/// listener's volume.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioSource HarpoonHitAudioSource;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Plays the harpoon hit at the given world position.
    /// </summary>
    public static void PlayHarpoonHit(Vector3 position)
    {
        if (Instance == null || Instance.HarpoonHitAudioSource == null)
            return;

        Instance.HarpoonHitAudioSource.transform.position = position;
        Instance.HarpoonHitAudioSource.Play();
    }
}
