/*
 * Binds two volume sliders to the audio systems. Start loads the saved values from PlayerPrefs
 * into the sliders, and after that each slider change is passed to the MusicManager or to the
 * SFXManager singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsUI : MonoBehaviour
{
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    private MusicManager musicManager;

    private void Start()
    {
        musicManager =
            FindFirstObjectByType<MusicManager>();

        musicSlider.minValue = 0f;
        musicSlider.maxValue = 1f;

        sfxSlider.minValue = 0f;
        sfxSlider.maxValue = 1f;

        musicSlider.value =
            PlayerPrefs.GetFloat(
                "MUSIC_VOLUME",
                0.5f);

        sfxSlider.value =
            PlayerPrefs.GetFloat(
                "SFX_VOLUME",
                1f);

        // The listeners are added only after the saved values are assigned, so loading those
        // values does not call back into the managers.
        musicSlider.onValueChanged.AddListener(
            SetMusicVolume);

        sfxSlider.onValueChanged.AddListener(
            SetSFXVolume);
    }

    private void SetMusicVolume(
        float value)
    {
        // The scene lookup is tried again here in case no MusicManager existed when Start ran.
        if (musicManager == null)
        {
            musicManager =
                FindFirstObjectByType<
                    MusicManager>();
        }

        musicManager?.SetVolume(value);
    }

    private void SetSFXVolume(
        float value)
    {
        SFXManager.Instance?
            .SetMasterVolume(value);
    }
}
