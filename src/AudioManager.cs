/*
 * Registers itself as the shared instance and gives each configured Sound its own AudioSource on
 * this object, so other scripts can play or stop clips by name. Three serialized randomisers cover
 * varied pop, slap and wood sounds.
 */
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;

    [Range(0f, 1f)]
    public float volume;
    [Range(0.1f, 3f)]
    public float pitch;
    public bool loop;

    [HideInInspector]
    public AudioSource source;
}
public class AudioManager : MonoBehaviour
{

    public Sound[] sounds;
    public static AudioManager Instance;

    [SerializeField] private SoundRandomiser popRandomiser;
    [SerializeField] private SoundRandomiser slapRandomiser;
    [SerializeField] private SoundRandomiser woodRandomiser;

    private void Awake()
    {
        // The last instance to run Awake wins, and callers reach it through Instance only after
        // Awake.
        Instance = this;
        foreach (Sound s in sounds)
        {
            // Each entry gets its own source so named sounds can overlap. The settings are copied
            // once here, so later edits to a Sound's fields do not reach its source.
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.volume = s.volume;
            s.source.pitch = s.pitch;
            s.source.loop = s.loop;
        }

    }
    public void Play(string name)
    {
        // Array.Find returns null when no name matches exactly.
        Sound s = System.Array.Find(sounds, sound => sound.name == name);

        s.source.Play();
    }

    public void StopPlaying(string sound)
    {
        Sound s = System.Array.Find(sounds, item => item.name == sound);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + sound + " not found!");
            return;
        }

        // Volume and pitch are scaled by a factor drawn within half their own value. For example,
        // volume 0.4 gives a factor between 0.8 and 1.2.
        s.source.volume = s.volume * (1f + UnityEngine.Random.Range(-s.volume / 2f, s.volume / 2f));
        s.source.pitch = s.pitch * (1f + UnityEngine.Random.Range(-s.pitch / 2f, s.pitch / 2f));
        s.source.Stop();
    }

    public void RandomisePop()
    {
        popRandomiser.RandomiseSFX();
    }

    public void RandomiseSlap()
    {
        slapRandomiser.RandomiseSFX();
    }

    public void RandomiseWoodDestroy()
    {
        woodRandomiser.RandomiseSFX();
    }
}
