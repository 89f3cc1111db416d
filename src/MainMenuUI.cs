/*
 * Starts menu music when a MusicManager exists, keeps the settings panel hidden until asked for,
 * and loads the game scene or quits.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuUI : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject settingsPanel;

    private MusicManager musicManager;

    private void Start()
    {
        musicManager = FindFirstObjectByType<MusicManager>();

        if (musicManager != null)
            musicManager.PlayMenu();

        if (settingsPanel != null)
            settingsPanel.SetActive(false);
    }

    public void Play()
    {
        // Setting the scale back to 1 before loading stops the game scene from starting frozen
        // when time was left at 0.
        Time.timeScale = 1f;
        SceneManager.LoadScene("Game");
    }

    public void OpenSettings()
    {
        if (settingsPanel != null)
            settingsPanel.SetActive(true);
    }

    public void CloseSettings()
    {
        if (settingsPanel != null)
            settingsPanel.SetActive(false);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
