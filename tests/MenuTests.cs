/*
 * Drives the MainMenu and DropdownSample scenes through Play to check music, the settings panel
 * and its volume sliders, saved volumes, the quit, link and play buttons, a dropdown form, and the
 * button click sound. Named searches the objects that FindObjectsByType returns, which by default
 * leaves out inactive ones, so a null result means that element is hidden. Several checks use this
 * to tell whether the settings panel is open.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuPlaysMusicOpensSettingsQuitsAndStartsTheGame()
    {
        Play.Start("MainMenu");
        Play.Seconds(1f);

        AudioSource music = Play.Find<MusicManager>().GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("menu theme", music.clip.name);
        Assert.Equal(0.5f, music.volume, 3);

        Assert.False(Play.HasButton("Close"));
        Assert.Null(Named<Slider>("Music"));
        Play.Button("Settings");
        Assert.True(Play.HasButton("Close"));
        Assert.NotNull(Named<Slider>("Music"));
        Assert.NotNull(Named<Slider>("SFX"));
        Play.Button("Close");
        Assert.False(Play.HasButton("Close"));
        Assert.Null(Named<Slider>("SFX"));

        // A counting handler is attached to quitting; removing it in finally keeps it from firing
        // in later tests.
        int quits = 0;
        Action quit = () => quits++;
        Application.quitting += quit;

        try
        {
            Play.Button("Quit");
        }
        finally
        {
            Application.quitting -= quit;
        }

        Assert.Equal(1, quits);

        // Time is frozen first so that the check shows starting the game restores normal time.
        Time.timeScale = 0f;
        Play.Button("Play");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.NotNull(Play.Player);
    }

    [Fact]
    public void AudioSlidersStartFromSavedVolumesAndSaveChanges()
    {
        // A file of its own lets the test reopen exactly what was saved.
        string file = Path.Combine(Path.GetTempPath(), $"game-test-{Guid.NewGuid():N}.prefs");
        Play.Start("MainMenu");
        PlayerPrefs.UseFile(file);
        Play.Button("Settings");

        Slider musicSlider = Named<Slider>("Music");
        Slider sfxSlider = Named<Slider>("SFX");
        Assert.Equal(0.5f, musicSlider.value);
        Assert.Equal(1f, sfxSlider.value);
        // A default of -1 shows that neither key is saved yet, so the slider values 0.5 and 1 are
        // defaults.
        Assert.Equal(-1f, PlayerPrefs.GetFloat("MUSIC_VOLUME", -1f));
        Assert.Equal(-1f, PlayerPrefs.GetFloat("SFX_VOLUME", -1f));

        Play.Seconds(1f);
        musicSlider.value = 0.2f;
        sfxSlider.value = 0.7f;
        Play.Frames(1);
        Assert.Equal(0.2f, Play.Find<MusicManager>().GetComponent<AudioSource>().volume, 3);
        Assert.Equal(0.7f, SFXManager.Instance.MasterVolume, 3);

        // Pointing at the same file again before reloading makes the new scene read the volumes
        // just saved, so the sliders and the audio both come back at 0.2 and 0.7.
        PlayerPrefs.UseFile(file);
        Play.Load("MainMenu");
        Play.Button("Settings");
        Play.Seconds(1f);

        Assert.Equal(0.2f, Named<Slider>("Music").value, 3);
        Assert.Equal(0.7f, Named<Slider>("SFX").value, 3);
        Assert.Equal(0.2f, Play.Find<MusicManager>().GetComponent<AudioSource>().volume, 3);
        Assert.Equal(0.7f, SFXManager.Instance.MasterVolume, 3);
        File.Delete(file);
    }

    [Fact]
    public void LinkButtonOpensItsAddress()
    {
        Play.Start("MainMenu");

        string output = Play.Output(() => Play.Button("Link"));

        Assert.Contains("Open URL: https://example.org/origami-dungeon", output);
    }

    [Fact]
    public void DropdownSubmitShowsBothSelectionsOrAsksForOne()
    {
        Play.Start("DropdownSample");
        TMP_Text text = Named<TMP_Text>("Text");
        TMP_Dropdown withPlaceholder = Named<TMP_Dropdown>("DropdownWithPlaceholder");
        Assert.Equal(-1, withPlaceholder.value);

        // With the placeholder dropdown still at -1, submitting asks for a choice.
        Play.Button("Submit");
        Assert.Equal("Error: Please make a selection", text.text);

        // The value setter clamps to the options list, so 2 holds only if that dropdown has at
        // least three options; the text then shows both indices.
        Named<TMP_Dropdown>("Dropdown").value = 1;
        withPlaceholder.value = 2;
        Play.Button("Submit");
        Assert.Equal("Selected values:\n1 - 2", text.text);
    }

    [Fact]
    public void ButtonClickPlaysShortClickSoundAtMasterVolumeEvenWhenPaused()
    {
        Play.Start("MainMenu");
        Play.Button("Settings");
        Named<Slider>("SFX").value = 0.5f;
        Play.Seconds(0.5f);
        Assert.Empty(ClickSounds());

        // The click plays with time frozen, at 0.3 volume. Moving the SFX slider afterwards leaves
        // a click that is already playing unchanged, and 0.3 s later the click is gone.
        Time.timeScale = 0f;
        Play.Button("Settings");

        AudioSource click = Assert.Single(ClickSounds());
        Assert.True(click.isPlaying);
        Assert.Equal("click", click.clip.name);
        Assert.Equal(0.3f, click.volume, 3);
        Named<Slider>("SFX").value = 1f;
        Assert.Equal(0.3f, click.volume, 3);

        Play.Seconds(0.3f);
        Assert.Empty(ClickSounds());
    }

    /// <summary>
    /// Click sources are the objects named SFX_click that sit directly under the SFX manager.
    /// </summary>
    private static AudioSource[] ClickSounds()
    {
        return Array.FindAll(
            Play.FindAll<AudioSource>(),
            source => source.name == "SFX_click" && source.transform.parent == SFXManager.Instance.transform);
    }

    /// <summary>
    /// Returns the first match by name, or null. The search is unsorted, so with duplicate names
    /// the one returned is not fixed.
    /// </summary>
    private static T Named<T>(string name) where T : Component
    {
        foreach (T found in Play.FindAll<T>())
        {
            if (found.name == name)
                return found;
        }

        return null;
    }
}
