using UnityEngine;

/// <summary>
/// Plays one clip through an AudioSource.
/// </summary>
public class SoundPlayer : MonoBehaviour
{
    [Header("Audio")]
    [Tooltip("Source the clip is played through")]
    [SerializeField] private AudioSource audioSource;
    [Tooltip("Clip played by PlaySound")]
    [SerializeField] private AudioClip clip;

    /// <summary>
    /// Plays the clip once.
    /// </summary>
    public void PlaySound()
    {
        audioSource.PlayOneShot(clip);
    }
}
