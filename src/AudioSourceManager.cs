using UnityEngine;

/// <summary>
/// Owns the AudioSource that plays the songs; reached through the static instrumental instance.
/// </summary>
public class AudioSourceManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;

    public static AudioSourceManager instrumental;

    private void Awake()
    {
        instrumental = this;
    }

    public AudioSource AudioSource()
    {
        return audioSource;
    }

    /// <summary>
    /// Plays the original song when vocals is set, otherwise the instrumental track.
    /// </summary>
    public void PlaySong(Song song, bool vocals = false)
    {
        audioSource.clip = vocals ? song.song : song.instrumentalTrack;
        audioSource.Play();
    }
}
