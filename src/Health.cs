/*
 * Tracks hit points for one object, with damage floored at zero and healing capped at maxHealth.
 * TakeDamage flashes the listed sprites, spawns a particle prefab and plays the player-damage
 * sound on the Player. Reaching zero raises Died once and destroys the object. SetMaxHealthAndHeal
 * resets the pool and clears the dead flag.
 */
using System.Collections;
using UnityEngine;

public class Health : MonoBehaviour
{
    public int CurrentHealth { get; private set; }

    public int MaxHealth => maxHealth;

    public event System.Action<Health> Died;

    [Header("Damage Feedback")]
    [SerializeField] private SpriteRenderer[] flashSprites;

    [Header("Damage Particles")]
    [SerializeField] private ParticleSystem damageParticlesPrefab;

    [SerializeField] private Color damageColor = Color.red;
    [SerializeField] private float flashDuration = 0.08f;

    private Color[] originalColors;
    private Coroutine flashRoutine;
    private bool isDead;

    [SerializeField] private int maxHealth = 3;

    private void Awake()
    {
        CurrentHealth = maxHealth;

        // originalColors is indexed in step with flashSprites so each sprite gets its own color
        // back; null slots are skipped both here and when restoring.
        originalColors = new Color[flashSprites.Length];

        for (int i = 0; i < flashSprites.Length; i++)
        {
            if (flashSprites[i] != null)
            {
                originalColors[i] = flashSprites[i].color;
            }
        }
    }

    public void TakeDamage(int damage)
    {
        if (isDead)
            return;

        // Example: 1 health taking 3 damage gives Max(0, -2) = 0, so the value never goes negative
        // and Die runs.
        CurrentHealth = Mathf.Max(0, CurrentHealth - damage);

        PlayDamageFlash();
        PlayDamageParticles();

        if (CompareTag("Player") || transform.root.CompareTag("Player"))
            SFXManager.Instance?.PlayPlayerDamage();

        if (CurrentHealth <= 0)
            Die();
    }

    public void Heal(int amount)
    {
        if (isDead || amount <= 0)
            return;

        // Example: 2 of 3 healed by 2 gives 3, not 4.
        CurrentHealth = Mathf.Min(
            CurrentHealth + amount,
            MaxHealth
        );
    }

    public void SetMaxHealthAndHeal(int newMaxHealth)
    {
        maxHealth = newMaxHealth;
        CurrentHealth = maxHealth;
        isDead = false;
    }

    private void Die()
    {
        if (isDead)
            return;

        isDead = true;
        // Subscribers run while the object still exists, because Destroy takes effect only at the
        // end of the frame.
        Died?.Invoke(this);
        Destroy(gameObject);
    }

    private void PlayDamageFlash()
    {
        if (flashSprites == null || flashSprites.Length == 0)
            return;

        // A new hit restarts the flash timer instead of stacking flashes, and originalColors still
        // holds the true colors.
        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
        }

        flashRoutine = StartCoroutine(DamageFlashRoutine());
    }

    private void PlayDamageParticles()
    {
        if (damageParticlesPrefab == null)
            return;

        ParticleSystem ps = Instantiate(
            damageParticlesPrefab,
            transform.position,
            Quaternion.identity
        );

        ps.Play();
    }

    private IEnumerator DamageFlashRoutine()
    {
        for (int i = 0; i < flashSprites.Length; i++)
        {
            if (flashSprites[i] != null)
            {
                flashSprites[i].color = damageColor;
            }
        }

        // Realtime wait, so the flash ends even while timeScale is zero.
        yield return new WaitForSecondsRealtime(flashDuration);

        for (int i = 0; i < flashSprites.Length; i++)
        {
            if (flashSprites[i] != null)
            {
                flashSprites[i].color = originalColors[i];
            }
        }

        flashRoutine = null;
    }
}
