/*
 * Plays one-shot sound effects through a scene singleton whose master volume is read from and
 * saved to the SFX_VOLUME PlayerPrefs key. Each public Play method passes a clip, a base volume
 * and a fixed or randomised pitch to Play. The array-based effects first pick one clip at random
 * through PlayRandom. Play starts a coroutine that creates a temporary child AudioSource, plays
 * the clip at base volume times master volume, and destroys the object once the clip has finished.
 */
using UnityEngine;
using System.Collections;

public class SFXManager : MonoBehaviour
{
    public static SFXManager Instance { get; private set; }

    [Header("Combat")]
    [SerializeField] private AudioClip[] hitClips;
    [SerializeField] private AudioClip[] damageClips;

    [Header("Movement")]
    [SerializeField] private AudioClip[] footstepClips;

    [Header("World")]
    [SerializeField] private AudioClip projectileClip;
    [SerializeField] private AudioClip glueClip;
    [SerializeField] private AudioClip portalAppearClip;
    [SerializeField] private AudioClip transitionClip;
    [SerializeField] private AudioClip rebuildClip;

    [Header("UI")]
    [SerializeField] private AudioClip uiClickClip;

    private const string SfxVolumeKey = "SFX_VOLUME";

    public float MasterVolume => masterVolume;

    private float masterVolume = 1f;

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns before touching Instance, so
        // the first one stays the singleton.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        masterVolume =
            PlayerPrefs.GetFloat(
                SfxVolumeKey,
                1f);
    }

    public void PlayHit()
    {
        PlayRandom(
            hitClips,
            0.35f,
            0.95f,
            1.05f);
    }

    public void SetMasterVolume(float value)
    {
        // The value is clamped to 0..1 and saved at once so it survives a restart. Sounds already
        // playing keep the volume they started with, because PlayRoutine sets it only once.
        masterVolume = Mathf.Clamp01(value);

        PlayerPrefs.SetFloat(
            SfxVolumeKey,
            masterVolume);

        PlayerPrefs.Save();
    }

    public void PlayPlayerDamage()
    {
        PlayRandom(
            damageClips,
            0.65f,
            0.92f,
            1.08f);
    }

    public void PlayFootstep()
    {
        PlayRandom(
            footstepClips,
            0.15f,
            0.92f,
            1.08f);
    }

    public void PlayProjectile()
    {
        Play(
            projectileClip,
            0.45f,
            Random.Range(0.96f, 1.04f));
    }

    public void PlayGlue()
    {
        Play(
            glueClip,
            0.65f,
            Random.Range(0.95f, 1.05f));
    }

    public void PlayPortalAppear()
    {
        Play(
            portalAppearClip,
            0.65f,
            Random.Range(0.97f, 1.03f));
    }

    public void PlayRebuild()
    {
        Play(
            rebuildClip,
            0.7f,
            Random.Range(0.96f, 1.04f));
    }

    public void PlayTransition()
    {
        Play(
            transitionClip,
            0.7f,
            1f);
    }

    public void PlayUIClick()
    {
        Play(
            uiClickClip,
            0.6f,
            Random.Range(0.97f, 1.03f));
    }

    private void PlayRandom(
        AudioClip[] clips,
        float volume,
        float minPitch,
        float maxPitch)
    {
        if (clips == null || clips.Length == 0)
            return;

        // With int arguments, Random.Range excludes the upper bound, so the index runs from 0 to
        // Length - 1.
        AudioClip clip =
            clips[Random.Range(0, clips.Length)];

        Play(
            clip,
            volume,
            Random.Range(minPitch, maxPitch));
    }

    private void Play(
        AudioClip clip,
        float volume,
        float pitch)
    {
        // A missing clip is skipped without creating a sound object.
        if (clip == null)
            return;

        StartCoroutine(
            PlayRoutine(
                clip,
                volume,
                pitch));
    }

    private IEnumerator PlayRoutine(
        AudioClip clip,
        float volume,
        float pitch)
    {
        GameObject soundObject =
            new GameObject(
                "SFX_" + clip.name);

        soundObject.transform.SetParent(transform);

        AudioSource source =
            soundObject.AddComponent<AudioSource>();

        source.clip = clip;

        source.volume =
            volume * masterVolume;

        source.pitch = pitch;

        // A spatialBlend of 0 makes the sound fully 2D, so its loudness does not depend on where
        // the object sits.
        source.spatialBlend = 0f;

        source.loop = false;

        source.playOnAwake = false;

        source.Play();

        // Playback length scales inversely with pitch: a 1 s clip at pitch 1.05 lasts about 0.95
        // s. The 0.1 s added below is a margin before the object is destroyed.
        float duration =
            clip.length / Mathf.Abs(pitch);

        // A realtime wait lets sounds still be cleaned up while Time.timeScale is 0, as it is on
        // the result panels.
        yield return
            new WaitForSecondsRealtime(
                duration + 0.1f);

        Destroy(soundObject);
    }
}  
