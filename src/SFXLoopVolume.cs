/*
 * Each frame sets its own AudioSource volume to baseVolume times the SFX master volume. For
 * example, 0.12 at master 0.5 plays at 0.06.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SFXLoopVolume : MonoBehaviour
{
    [Range(0f, 1f)]
    [SerializeField] private float baseVolume = 0.12f;

    private AudioSource source;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (SFXManager.Instance == null)
            return;

        source.volume =
            baseVolume * SFXManager.Instance.MasterVolume;
    }
}  
