/*
 * Left-click starts a swing that rotates swordPivot to -swingAngle over swingDuration, checking an
 * overlap circle at attackPoint every frame, and then eases back over cooldown. A per-swing set
 * lets each Health take one hit per swing. isAttacking blocks a new swing until the return
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class SwordAttack : MonoBehaviour
{
    [Header("Sword")]
    [SerializeField] private Transform swordPivot;
    [SerializeField] private Transform attackPoint;
    [SerializeField] private LayerMask enemyLayer;

    [Header("Attack")]
    [SerializeField] private float swingAngle = 75f;
    [SerializeField] private float swingDuration = 0.18f;
    [SerializeField] private float attackRadius = 0.6f;
    [SerializeField] private int damage = 1;
    [SerializeField] private float cooldown = 0.25f;

    private bool isAttacking;

    private void Update()
    {
        // Clicks are ignored during a pause; the swing also uses scaled time, so it freezes too.
        if (Time.timeScale == 0f)
            return;

        if (
            Mouse.current.leftButton.wasPressedThisFrame &&
            !isAttacking)
        {
            StartCoroutine(Swing());
        }
    }

    private IEnumerator Swing()
    {
        SFXManager.Instance?.PlayHit();

        isAttacking = true;

        // A new set for each swing, so the same enemy can be hit again by the next swing.
        HashSet<Health> damagedEnemies = new();

        float time = 0f;

        // ---- фаза удара ----
        while (time < swingDuration)
        {
            time += Time.deltaTime;

            float progress = Mathf.Clamp01(
                time / swingDuration
            );

            // The negative Z angle swings clockwise; with 75 over 0.18 s, halfway is -37.5°.
            swordPivot.localRotation =
                Quaternion.Euler(
                    0f,
                    0f,
                    Mathf.Lerp(
                        0f,
                        -swingAngle,
                        progress
                    )
                );

            DealDamage(damagedEnemies);

            yield return null;
        }

        // финальная проверка попадания
        DealDamage(damagedEnemies);

        // ---- фаза возврата в ИСХОДНУЮ позу ----
        time = 0f;

        // The return phase doubles as the cooldown, so one full swing takes swingDuration +
        // cooldown, 0.43 s by default.
        while (time < cooldown)
        {
            time += Time.deltaTime;

            float progress = Mathf.Clamp01(
                time / cooldown
            );

            swordPivot.localRotation =
                Quaternion.Euler(
                    0f,
                    0f,
                    Mathf.Lerp(
                        -swingAngle,
                        0f,
                        progress
                    )
                );

            yield return null;
        }

        // полностью возвращаем меч в исходное положение
        swordPivot.localRotation = Quaternion.identity;

        isAttacking = false;
    }

    private void DealDamage(
        HashSet<Health> damagedEnemies
    )
    {
        Collider2D[] hits = Physics2D.OverlapCircleAll(
            attackPoint.position,
            attackRadius,
            enemyLayer
        );

        foreach (Collider2D hit in hits)
        {
            // Hits on child colliders reach the parent Health, and several colliders of one enemy
            // collapse into one entry in the set.
            Health health = hit.GetComponentInParent<Health>();

            if (health == null)
                continue;

            // бьём каждого только 1 раз
            if (!damagedEnemies.Add(health))
                continue;

            health.TakeDamage(damage);
        }
    }

    public void ApplyWeapon(WeaponData weapon)
    {
        damage = weapon.damage;
        cooldown = weapon.cooldown;

        attackRadius = weapon.attackRadius;
        swingAngle = weapon.swingAngle;

        // The weapon offset moves attackPoint, so reach depends on both this offset and
        // attackRadius.
        attackPoint.localPosition =
            weapon.attackPointOffset;
    }

    /// <summary>
    /// Draws the hit circle in the editor while the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (attackPoint == null)
            return;

        Gizmos.DrawWireSphere(
            attackPoint.position,
            attackRadius
        );
    }
}
