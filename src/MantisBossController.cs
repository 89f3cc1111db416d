/*
 * Runs a melee boss fight as one repeating coroutine: approach the player to within a gap band,
 * play a three-strike weapon combo, back away, rest, and repeat. SetFightActive starts and stops
 * that cycle. The movement and swing loops check fightActive at each step, and ResetWeapons
 * restores the idle pose when the fight stops. Swings rotate two pivot transforms relative to the
 * idle angles read in Awake, and DealDamage tests a circle placed toward the player at each
 * strike. Movement goes through Rigidbody2D.MovePosition, guarded by circle casts against
 * wallLayer.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class MantisBossController : MonoBehaviour, IBossFightController
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2.5f;
    [SerializeField] private float attackDistance = 3.2f;

    [Header("Combat Distance")]
    [SerializeField] private float preferredGap = 1.8f;
    /// <summary>
    /// Approach stops once the gap is at most preferredGap + distanceTolerance, which is 1.95 with
    /// the defaults. Below tooCloseGap (1.1) the boss backs off instead.
    /// </summary>
    [SerializeField] private float tooCloseGap = 1.1f;
    [SerializeField] private float distanceTolerance = 0.15f;

    [Header("Combo Telegraph")]
    [SerializeField] private float comboTelegraphTime = 0.4f;
    /// <summary>
    /// Both weapons spread this far from idle as the warning before a combo, the left one in the
    /// positive direction and the right one in the negative.
    /// </summary>
    [SerializeField] private float comboTelegraphAngle = 35f;

    [Header("Combo Timing")]
    [SerializeField] private float firstWindupTime = 0.28f;
    [SerializeField] private float slashTime = 0.11f;
    [SerializeField] private float betweenSlashes = 0.15f;
    [SerializeField] private float finalWindupTime = 0.35f;
    [SerializeField] private float finalSlashTime = 0.14f;
    /// <summary>
    /// Pause after each retreat before the next approach begins.
    /// </summary>
    [SerializeField] private float recoveryTime = 0.85f;

    [Header("Weapon Angles")]
    [SerializeField] private float singleWindupAngle = 50f;
    /// <summary>
    /// A single swing takes the left weapon from idle + windup to idle - slash, and the right
    /// weapon is mirrored. With 50 and 100, each slash sweeps 150 degrees in slashTime.
    /// </summary>
    [SerializeField] private float singleSlashAngle = 100f;
    [SerializeField] private float finalWindupAngle = 70f;
    [SerializeField] private float finalSlashAngle = 125f;

    [Header("Damage")]
    [SerializeField] private int damage = 1;
    [SerializeField] private float hitForwardOffset = 1.8f;
    /// <summary>
    /// The hit circle is centred hitForwardOffset units from the body toward the player and has
    /// radius hitRadius.
    /// </summary>
    [SerializeField] private float hitRadius = 1.7f;

    [Header("Retreat")]
    [SerializeField] private float retreatDistance = 1.6f;
    [SerializeField] private float retreatSpeed = 5f;

    [Header("Collision")]
    [SerializeField] private float collisionRadius = 0.8f;

    [Header("References")]
    [SerializeField] private Transform facingRoot;
    [SerializeField] private Transform leftWeaponPivot;
    [SerializeField] private Transform rightWeaponPivot;
    private Collider2D bossCollider;
    /// <summary>
    /// Used by GetDistanceToPlayer to measure the gap between collider surfaces. playerCollider is
    /// the first Collider2D found on the player or its children.
    /// </summary>
    private Collider2D playerCollider;
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private LayerMask wallLayer;

    private Rigidbody2D rb;
    private Transform player;
    /// <summary>
    /// Handle of the running FightLoop. While it is non-null, repeated SetFightActive(true) calls
    /// start no second loop.
    /// </summary>
    private Coroutine fightRoutine;
    private bool fightActive;

    /// <summary>
    /// Local z rotations of the pivots taken in Awake. All swing targets are offsets from these
    /// values, and ResetWeapons returns to them.
    /// </summary>
    private float leftIdleAngle;
    private float rightIdleAngle;

    private void Awake()
    {
        bossCollider = GetComponent<Collider2D>();
        rb = GetComponent<Rigidbody2D>();
        leftIdleAngle = leftWeaponPivot.localEulerAngles.z;
        rightIdleAngle = rightWeaponPivot.localEulerAngles.z;
    }

    private void Start()
    {
        FindPlayer();
    }

    public void SetFightActive(bool active)
    {
        fightActive = active;

        if (!active)
        {
            if (fightRoutine != null)
            {
                // Only FightLoop stops here; weapon coroutines started from AttackCombo keep
                // running, but each exits on the fightActive check without moving the weapon.
                StopCoroutine(fightRoutine);
                fightRoutine = null;
            }

            rb.linearVelocity = Vector2.zero;
            ResetWeapons();
            return;
        }

        // FindPlayer returns early once a player is known, so it searches again only when none was
        // found yet.
        FindPlayer();

        if (fightRoutine == null)
        {
            fightRoutine = StartCoroutine(FightLoop());
        }
    }

    private void FindPlayer()
    {
        if (player != null)
        {
            return;
        }

        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

        if (playerObject != null)
        {
            player = playerObject.transform;
            playerCollider = player.GetComponentInChildren<Collider2D>();
        }
    }

    private IEnumerator FightLoop()
    {
        yield return new WaitForSeconds(0.5f);

        // The loop ends by itself only when the player reference is gone. It then clears
        // fightRoutine so the fight can be restarted.
        while (fightActive && player != null)
        {
            // Подходим к игроку на удобную дистанцию
            yield return MoveToPlayer();
            if (!fightActive)
            {
                yield break;
            }

            // Атакуем комбо после сближения
            yield return AttackCombo();
            if (!fightActive)
            {
                yield break;
            }

            yield return Retreat();
            if (!fightActive)
            {
                yield break;
            }

            yield return new WaitForSeconds(recoveryTime);
        }

        fightRoutine = null;
    }

    private IEnumerator MoveToPlayer()
    {
        while (fightActive && player != null)
        {
            FacePlayer();

            float distance = GetDistanceToPlayer();

            // Too close: retreat, then return to FightLoop, which goes straight on to the combo.
            // Example: a gap of 0.9 retreats, 1.5 attacks at once, and 2.4 steps closer.
            if (distance < tooCloseGap)
            {
                yield return Retreat();
                yield break;
            }

            if (distance <= preferredGap + distanceTolerance)
            {
                yield break;
            }

            Vector2 direction = ((Vector2)player.position - rb.position).normalized;

            yield return MoveInDirection(direction);
        }
    }

    /// <summary>
    /// Moves one physics step of moveSpeed * fixedDeltaTime, which is 0.05 units with 2.5 and a
    /// 0.02 second fixed step. The cast reaches 0.05 beyond the step. On a wall hit the move is
    /// skipped for that step, but the fixed-update wait still happens, so MoveToPlayer polls again
    /// on the next physics step.
    /// </summary>
    private IEnumerator MoveInDirection(Vector2 direction)
    {
        float step = moveSpeed * Time.fixedDeltaTime;

        RaycastHit2D wallHit = Physics2D.CircleCast(
            rb.position,
            collisionRadius,
            direction,
            step + 0.05f,
            wallLayer
        );

        if (wallHit.collider == null)
        {
            rb.MovePosition(rb.position + direction * step);
        }

        yield return new WaitForFixedUpdate();
    }

    private float GetDistanceToPlayer()
    {
        if (bossCollider != null && playerCollider != null)
        {
            ColliderDistance2D distanceInfo = bossCollider.Distance(playerCollider);

            // Distance is negative when the colliders overlap. Max clamps that to 0, which is
            // below tooCloseGap and so triggers a retreat.
            return Mathf.Max(0f, distanceInfo.distance);
        }

        // Without both colliders this falls back to the distance between centres, so the gap
        // thresholds are then compared with that distance.
        return Vector2.Distance(rb.position, player.position);
    }

    /// <summary>
    /// Plays three strikes: a left single swing, a mirrored right swing, then both weapons slashing
    /// together. It calls DealDamage once per strike and FacePlayer before each. In the parallel
    /// phases two RotateWeapon coroutines start together and the combo yields on both handles, so
    /// the wait lasts as long as the longer of the two.
    /// </summary>
    private IEnumerator AttackCombo()
    {
        FacePlayer();

        Coroutine leftPrepare = StartCoroutine(
            RotateWeapon(leftWeaponPivot, leftIdleAngle + comboTelegraphAngle, comboTelegraphTime)
        );

        Coroutine rightPrepare = StartCoroutine(
            RotateWeapon(rightWeaponPivot, rightIdleAngle - comboTelegraphAngle, comboTelegraphTime)
        );

        yield return leftPrepare;
        yield return rightPrepare;

        // The left windup starts from the telegraph angle (idle + 35), because RotateWeapon reads
        // the weapon's current angle.
        yield return RotateWeapon(
            leftWeaponPivot,
            leftIdleAngle + singleWindupAngle,
            firstWindupTime
        );

        yield return RotateWeapon(
            leftWeaponPivot,
            leftIdleAngle - singleSlashAngle,
            slashTime
        );

        // Damage is tested once, after the slash finishes, so only where the player is at that
        // moment counts.
        DealDamage();

        yield return RotateWeapon(leftWeaponPivot, leftIdleAngle, slashTime);
        yield return new WaitForSeconds(betweenSlashes);

        FacePlayer();

        yield return RotateWeapon(
            rightWeaponPivot,
            rightIdleAngle - singleWindupAngle,
            firstWindupTime
        );

        yield return RotateWeapon(
            rightWeaponPivot,
            rightIdleAngle + singleSlashAngle,
            slashTime
        );

        DealDamage();

        yield return RotateWeapon(rightWeaponPivot, rightIdleAngle, slashTime);
        yield return new WaitForSeconds(betweenSlashes);

        FacePlayer();

        Coroutine leftWindup = StartCoroutine(
            RotateWeapon(
                leftWeaponPivot,
                leftIdleAngle + finalWindupAngle,
                finalWindupTime
            )
        );

        Coroutine rightWindup = StartCoroutine(
            RotateWeapon(
                rightWeaponPivot,
                rightIdleAngle - finalWindupAngle,
                finalWindupTime
            )
        );

        yield return leftWindup;
        yield return rightWindup;

        // Final slash: each weapon sweeps 70 + 125 = 195 degrees in 0.14 seconds with the
        // defaults.
        Coroutine leftSlash = StartCoroutine(
            RotateWeapon(
                leftWeaponPivot,
                leftIdleAngle - finalSlashAngle,
                finalSlashTime
            )
        );

        Coroutine rightSlash = StartCoroutine(
            RotateWeapon(
                rightWeaponPivot,
                rightIdleAngle + finalSlashAngle,
                finalSlashTime
            )
        );

        yield return leftSlash;
        yield return rightSlash;

        // One damage check covers both blades, so the final strike damages the player at most
        // once.
        DealDamage();

        Coroutine leftReturn = StartCoroutine(
            RotateWeapon(leftWeaponPivot, leftIdleAngle, 0.18f)
        );
        Coroutine rightReturn = StartCoroutine(
            RotateWeapon(rightWeaponPivot, rightIdleAngle, 0.18f)
        );

        yield return leftReturn;
        yield return rightReturn;
    }

    /// <summary>
    /// Example: boss at (0, 0) and player at (3, 4) give direction (0.6, 0.8), so the hit centre is
    /// (1.08, 1.44). OverlapCircle returns a single collider, so at most one Health is damaged per
    /// call.
    /// </summary>
    private void DealDamage()
    {
        if (player == null)
        {
            return;
        }

        Vector2 direction = ((Vector2)player.position - rb.position).normalized;
        Vector2 hitCenter = rb.position + direction * hitForwardOffset;

        Collider2D hit = Physics2D.OverlapCircle(
            hitCenter,
            hitRadius,
            playerLayer
        );

        if (hit == null)
        {
            return;
        }

        Health health = hit.GetComponentInParent<Health>();

        if (health == null)
        {
            return;
        }

        health.TakeDamage(damage);
    }

    private IEnumerator Retreat()
    {
        if (player == null)
        {
            yield break;
        }

        // If the boss and the player share a position, the normalized vector is zero, the target
        // equals the current position and the loop is skipped.
        Vector2 backDirection = (rb.position - (Vector2)player.position).normalized;

        RaycastHit2D wallHit = Physics2D.CircleCast(
            rb.position,
            collisionRadius,
            backDirection,
            retreatDistance,
            wallLayer
        );

        float distance = retreatDistance;

        if (wallHit.collider != null)
        {
            // Stops 0.1 short of a wall. Example: with retreatDistance 1.6, a hit at 1.0 gives a
            // 0.9 retreat, and a hit nearer than 0.1 gives 0.
            distance = Mathf.Max(0f, wallHit.distance - 0.1f);
        }

        Vector2 target = rb.position + backDirection * distance;

        // At retreatSpeed 5 and a 0.02 second fixed step, each move covers 0.1 units, so a full
        // 1.6-unit retreat takes about 16 physics steps.
        while (fightActive && Vector2.Distance(rb.position, target) > 0.05f)
        {
            rb.MovePosition(
                Vector2.MoveTowards(
                    rb.position,
                    target,
                    retreatSpeed * Time.fixedDeltaTime
                )
            );

            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator RotateWeapon(Transform weapon, float targetAngle, float duration)
    {
        if (weapon == null)
        {
            yield break;
        }

        // Starts from the current angle, taken within half a turn of the weapon's idle angle, so a
        // swing interrupted earlier carries on smoothly from where it stopped.
        float idleAngle = weapon == leftWeaponPivot ? leftIdleAngle : rightIdleAngle;
        // Example: an idle angle of 10 and a reading of 340 give DeltaAngle -30, so the swing
        // starts from -20 and not from 340.
        float startAngle = idleAngle + Mathf.DeltaAngle(idleAngle, weapon.localEulerAngles.z);

        // A zero or negative duration snaps straight to the target, without checking fightActive.
        if (duration <= 0f)
        {
            SetWeaponAngle(weapon, targetAngle);
            yield break;
        }

        float time = 0f;

        while (fightActive && time < duration)
        {
            time += Time.deltaTime;

            float t = Mathf.Clamp01(time / duration);
            // A plain Lerp sweeps past the idle angle, so the final slash of more than half a turn
            // swings forward and not the short way round the back.
            float angle = Mathf.Lerp(startAngle, targetAngle, t);

            SetWeaponAngle(weapon, angle);
            yield return null;
        }

        // A swing cut short by the end of the fight leaves the weapons as ResetWeapons set them.
        if (fightActive)
        {
            SetWeaponAngle(weapon, targetAngle);
        }
    }

    private void SetWeaponAngle(Transform weapon, float angle)
    {
        // Only z changes; the pivot keeps its x and y rotation.
        Vector3 rotation = weapon.localEulerAngles;
        rotation.z = angle;
        weapon.localEulerAngles = rotation;
    }

    private void ResetWeapons()
    {
        SetWeaponAngle(leftWeaponPivot, leftIdleAngle);
        SetWeaponAngle(rightWeaponPivot, rightIdleAngle);
    }

    private void FacePlayer()
    {
        if (player == null || facingRoot == null)
        {
            return;
        }

        float directionX = player.position.x - transform.position.x;

        // A player almost straight above or below leaves the current facing unchanged.
        if (Mathf.Abs(directionX) < 0.01f)
        {
            return;
        }

        Vector3 scale = facingRoot.localScale;
        // Keeps the size of the scale and only sets its sign, so the facing flips without the boss
        // growing or shrinking.
        scale.x = Mathf.Abs(scale.x) * Mathf.Sign(directionX);
        facingRoot.localScale = scale;
    }

    private void OnDrawGizmosSelected()
    {
        // Drawn only in play mode with a known player, because the direction of the hit circle
        // depends on where the player is.
        if (!Application.isPlaying || player == null)
        {
            return;
        }

        Vector2 direction = ((Vector2)player.position - (Vector2)transform.position).normalized;
        Vector2 hitCenter = (Vector2)transform.position + direction * hitForwardOffset;
        Gizmos.DrawWireSphere(hitCenter, hitRadius);
    }
}
