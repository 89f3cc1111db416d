/*
 * Mirrors the player's Health in a slider and a "current / max" label. It finds the player by the
 * "Player" tag and retries every frame until it is found. It then polls current and max health and
 * redraws only when either differs from the cached values, and the Died event forces a zero
 * display.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHealthUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Slider healthSlider;
    [SerializeField] private TMP_Text healthText;

    private Health playerHealth;

    /// <summary>
    /// Both start at -1, so the first comparison differs from any health of zero or more.
    /// </summary>
    private int lastHealth = -1;
    private int lastMaxHealth = -1;

    private void Start()
    {
        FindPlayerHealth();
        Refresh();
    }

    private void Update()
    {
        if (playerHealth == null)
        {
            FindPlayerHealth();
            return;
        }

        if (playerHealth.CurrentHealth != lastHealth ||
            playerHealth.MaxHealth != lastMaxHealth)
        {
            Refresh();
        }
    }

    private void FindPlayerHealth()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");

        if (player == null)
            return;

        // GetComponentInParent checks the tagged object itself first and then its parents, and
        // children are searched only if that finds nothing.
        Health health = player.GetComponentInParent<Health>();

        if (health == null)
            health = player.GetComponentInChildren<Health>();

        if (health == null)
            return;

        // Unsubscribing from the previous Health before switching means a replaced Health no
        // longer calls OnPlayerDied.
        if (playerHealth != null)
            playerHealth.Died -= OnPlayerDied;

        playerHealth = health;
        playerHealth.Died += OnPlayerDied;
    }

    private void Refresh()
    {
        if (playerHealth == null)
            return;

        lastHealth = playerHealth.CurrentHealth;
        lastMaxHealth = playerHealth.MaxHealth;

        healthSlider.minValue = 0;
        healthSlider.maxValue = playerHealth.MaxHealth;
        healthSlider.value = playerHealth.CurrentHealth;

        healthText.text = playerHealth.CurrentHealth + " / " + playerHealth.MaxHealth; 
    }

    private void OnPlayerDied(Health health)
    {
        healthSlider.value = 0;
        healthText.text = $"0 / {health.MaxHealth}";
        // With 0 cached, the next poll redraws only if current health is not 0.
        lastHealth = 0;
    }

    private void OnDestroy()
    {
        if (playerHealth != null)
            playerHealth.Died -= OnPlayerDied;
    }
}
