/*
 * Shows the lose or victory panel once per scene and pauses the game by setting Time.timeScale to
 * 0. Start hides both panels and subscribes to the Died event of the Health found on or around the
 * Player-tagged object. That event leads to the lose panel, which names the reached zone and
 * stage, while ShowVictory is public for other code to call. The button handlers set timeScale
 * back to 1 before loading a scene or quitting, and OnDestroy removes the subscription.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class GameResultUI : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject losePanel;
    [SerializeField] private GameObject victoryPanel;

    [Header("Lose")]
    [SerializeField] private TMP_Text reachedText;

    private Health playerHealth;
    private StageManager stageManager;
    private bool gameEnded;

    private void Start()
    {
        losePanel.SetActive(false);
        victoryPanel.SetActive(false);

        stageManager = FindFirstObjectByType<StageManager>();

        FindPlayerHealth();
    }

    private void FindPlayerHealth()
    {
        GameObject player =
            GameObject.FindGameObjectWithTag("Player");

        if (player == null)
            return;

        // Health is looked for on the player object and its parents first, then in its children.
        // If neither has one, a death never opens the lose panel.
        playerHealth =
            player.GetComponentInParent<Health>();

        if (playerHealth == null)
        {
            playerHealth =
                player.GetComponentInChildren<Health>();
        }

        if (playerHealth != null)
        {
            playerHealth.Died += OnPlayerDied;
        }
    }

    private void OnPlayerDied(Health health)
    {
        ShowLose();
    }

    private void ShowLose()
    {
        // gameEnded makes the first result final, so a later death or victory call returns here.
        if (gameEnded)
            return;

        gameEnded = true;

        if (stageManager == null)
        {
            stageManager =
                FindFirstObjectByType<StageManager>();
        }

        if (stageManager != null && reachedText != null)
        {
            // For example, zone 2 stage 4 gives "Reached 2-4".
            reachedText.text =
                "Reached " +
                $"{stageManager.CurrentZone}-" +
                $"{stageManager.CurrentStage}";
        }

        losePanel.SetActive(true);

        Time.timeScale = 0f;
    }
    public void ShowVictory()
    {
        StageManager.ResetCheckpoint();
        if (gameEnded)
            return;

        gameEnded = true;

        victoryPanel.SetActive(true);

        Time.timeScale = 0f;
    }

    public void MainMenu()
    {
        // timeScale is global and is not reset by a scene load, so it is restored first to keep
        // the next scene from starting frozen.
        Time.timeScale = 1f;

        SceneManager.LoadScene("MainMenu");
    }
    public void Restart()
    {
        Time.timeScale = 1f;

        SceneManager.LoadScene(
            SceneManager.GetActiveScene().buildIndex);
    }

    public void Quit()
    {
        Time.timeScale = 1f;

        Application.Quit();
    }

    private void OnDestroy()
    {
        if (playerHealth != null)
        {
            playerHealth.Died -= OnPlayerDied;
        }
    }
}
