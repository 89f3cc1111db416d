/*
 * Trigger pickup that heals a Player-tagged collider's parent Health by healAmount and then
 * destroys itself; it stays in place while health is full.
 */
using UnityEngine;

public class HealPickup : MonoBehaviour
{
    [SerializeField] private int healAmount = 2;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        Health health = other.GetComponentInParent<Health>();
        if (health == null) return;
        if (health.CurrentHealth >= health.MaxHealth) return;

        health.Heal(healAmount);

        Destroy(gameObject);
    }
}
