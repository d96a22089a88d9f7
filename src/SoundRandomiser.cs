using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one clip picked at random from its list through its AudioSource on each RandomiseSFX.
/// </summary>
public class SoundRandomiser : MonoBehaviour
{
    [SerializeField] private AudioSource source;
    [SerializeField] private List<AudioClip> clips;

    public void RandomiseSFX()
    {
        source.clip = clips[Random.Range(0, clips.Count)];
        source.Play();
    }
}
