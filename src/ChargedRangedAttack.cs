/*
 * Makes an enemy face the player every frame and, when the player is within attackRange and the
 * cooldown has passed, runs a charge-up before firing one projectile at the player. The charge-up
 * grows a charge visual and shakes the facing root. IsAttacking stays set for the whole charge,
 * which blocks new attacks from Update. The cooldown starts only after the shot, so with the
 * defaults shots are at least 0.6 + 1.4 = 2 seconds apart. OnDisable restores the visual state
 * that a stopped charge leaves behind.
 */
using System.Collections;
using UnityEngine;

public class ChargedRangedAttack : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform facingRoot;
    [SerializeField] private Transform firePoint;
    [SerializeField] private Transform chargeVisual;

    [Header("Projectile")]
    [SerializeField] private PaperProjectile projectilePrefab;
    [SerializeField] private float projectileSpeed = 7f;
    [SerializeField] private int damage = 1;

    [Header("Attack")]
    [SerializeField] private float attackRange = 12f;
    [SerializeField] private float chargeTime = 0.6f;
    [SerializeField] private float cooldown = 1.4f;

    [Header("Telegraph")]
    [SerializeField] private float shakeAmount = 0.035f;

    private Transform player;
    private Vector3 chargeFullScale;
    private Vector3 facingStartPosition;

    /// <summary>
    /// Starts at zero, so the first attack can begin as soon as the player is in range.
    /// </summary>
    private float nextAttackTime;

    public bool IsAttacking { get; private set; }

    void Awake()
    {
        chargeFullScale = chargeVisual.localScale;
        chargeVisual.localScale = Vector3.zero;
        chargeVisual.gameObject.SetActive(false);

        facingStartPosition = facingRoot.localPosition;
    }

    void Start()
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");

        if (playerObj != null)
        {
            player = playerObj.transform;
        }
    }

    void Update()
    {
        if (player == null)
        {
            return;
        }

        // Facing keeps updating during a charge, so the enemy turns to follow the player while it
        // winds up.
        UpdateFacing();

        if (IsAttacking)
        {
            return;
        }

        float distanceToPlayer = Vector2.Distance(
            transform.position,
            player.position
        );

        if (distanceToPlayer <= attackRange && Time.time >= nextAttackTime)
        {
            StartCoroutine(AttackRoutine());
        }
    }

    IEnumerator AttackRoutine()
    {
        IsAttacking = true;

        chargeVisual.gameObject.SetActive(true);

        float time = 0f;

        while (time < chargeTime)
        {
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / chargeTime);

            chargeVisual.localScale = Vector3.Lerp(
                Vector3.zero,
                chargeFullScale,
                t
            );

            // Shake grows with charge progress: at half the charge time it reaches half of
            // shakeAmount.
            Vector2 shake = Random.insideUnitCircle * shakeAmount * t;
            facingRoot.localPosition = facingStartPosition + new Vector3(shake.x, shake.y, 0f);

            yield return null;
        }

        facingRoot.localPosition = facingStartPosition;

        Shoot();

        chargeVisual.gameObject.SetActive(false);
        chargeVisual.localScale = Vector3.zero;

        nextAttackTime = Time.time + cooldown;
        IsAttacking = false;
    }

    void Shoot()
    {
        if (player == null)
        {
            return;
        }

        // Aim is taken at release from the fire point, so the shot targets where the player is
        // then, not where the player was when the charge began.
        Vector2 direction =
            ((Vector2)player.position - (Vector2)firePoint.position)
            .normalized;

        PaperProjectile projectile = Instantiate(
            projectilePrefab,
            firePoint.position,
            Quaternion.identity
        );

        projectile.Initialize(
            direction,
            projectileSpeed,
            damage
        );
    }

    void UpdateFacing()
    {
        float dx = player.position.x - transform.position.x;

        // Small dead zone prevents jitter
        if (Mathf.Abs(dx) < 0.05f)
        {
            return;
        }

        Vector3 scale = facingRoot.localScale;

        // Only the sign of the x scale changes, so any authored scale magnitude is kept.
        scale.x = Mathf.Abs(scale.x) *
                  (dx > 0 ? 1f : -1f);

        facingRoot.localScale = scale;
    }

    void OnDisable()
    {
        if (facingRoot != null)
        {
            facingRoot.localPosition = facingStartPosition;
        }

        if (chargeVisual != null)
        {
            chargeVisual.localScale = Vector3.zero;
            chargeVisual.gameObject.SetActive(false);
        }

        // Turning off stops the charge coroutine, so a new attack may start once on again.
        IsAttacking = false;
    }
}
