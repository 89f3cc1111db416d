/*
 * Plays looping background music through one AudioSource, choosing menu, zone or boss clips. Each
 * switch runs a coroutine that fades the current track out over fadeDuration, swaps the clip, and
 * fades back in to the stored volume. A newer request stops the running fade. The volume is saved
 * in PlayerPrefs and loaded in Awake.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
    [Header("Music")]
    [SerializeField] private AudioClip menuMusic;
    [SerializeField] private AudioClip zone1Music;
    [SerializeField] private AudioClip zone2Music;
    [SerializeField] private AudioClip zone3Music;
    [SerializeField] private AudioClip bossMusic;

    [Header("Settings")]
    [Range(0f, 1f)]
    [SerializeField] private float volume = 0.5f;
    [SerializeField] private float fadeDuration = 0.5f;

    private const string MusicVolumeKey = "MUSIC_VOLUME";

    private AudioSource source;
    private Coroutine fadeRoutine;
    private AudioClip currentClip;
    public float Volume => volume;

    private void Awake()
    {
        source = GetComponent<AudioSource>();

        // A saved value takes priority, so the inspector volume is only the default used when
        // nothing is stored.
        volume = PlayerPrefs.GetFloat(
         MusicVolumeKey,
         volume);

        source.loop = true;
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        source.volume = volume;
    }

    public void PlayMenu()
    {
        PlayMusic(menuMusic);
    }

    /// <summary>
    /// Any zone outside 1–3, such as 0 or 4, falls back to zone1Music.
    /// </summary>
    public void PlayZone(int zone)
    {
        AudioClip clip = zone switch
        {
            1 => zone1Music,
            2 => zone2Music,
            3 => zone3Music,
            _ => zone1Music
        };

        PlayMusic(clip);
    }

    public void SetVolume(float value)
    {
        // The value is clamped before saving, so 1.4 is stored as 1. A running fade-in aims at the
        // new value on its next frame.
        volume = Mathf.Clamp01(value);

        PlayerPrefs.SetFloat(
         MusicVolumeKey,
         volume);

        PlayerPrefs.Save();

        if (source != null)
            source.volume = volume;
    }

    public void PlayBoss()
    {
        PlayMusic(bossMusic);
    }

    private void PlayMusic(AudioClip clip)
    {
        if (clip == null)
            return;

        // Asking for the track that is already playing or on its way in does nothing, so the music
        // does not restart.
        if (
         currentClip == clip &&
         source.isPlaying)
            return;

        // An interrupted fade leaves source.volume where it stopped, and the next fade-out starts
        // from that level.
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        currentClip = clip;

        fadeRoutine = StartCoroutine(
            ChangeMusic(clip)
        );
    }

    private IEnumerator ChangeMusic(AudioClip newClip)
    {
        if (source.isPlaying)
        {
            float startVolume = source.volume;
            float time = 0f;

            // Unscaled time keeps fades moving during a pause. If fadeDuration is 0 or less, both
            // loops are skipped and the volume is set directly.
            while (time < fadeDuration)
            {
                time += Time.unscaledDeltaTime;

                source.volume = Mathf.Lerp(
                    startVolume,
                    0f,
                    time / fadeDuration
                );

                yield return null;
            }
        }

        source.Stop();

        source.clip = newClip;

        source.volume = 0f;

        source.Play();

        float fadeTime = 0f;

        while (fadeTime < fadeDuration)
        {
            fadeTime += Time.unscaledDeltaTime;

            source.volume = Mathf.Lerp(
                0f,
                volume,
                fadeTime / fadeDuration
            );

            yield return null;
        }

        source.volume = volume;

        fadeRoutine = null;
    }
}
