/*
 * Runs a boss that repeatedly charges at the player and then drifts back toward the arena centre,
 * all inside one coroutine that SetFightActive starts and stops. Each cycle eases the visual
 * backward as a warning while facing the player, then sweeps a circle cast along a locked
 * direction to find where the charge must stop before a wall. The charge moves the Rigidbody2D in
 * fixed steps and ends in one of three ways: a recoil after a player hit, a shaking stun at a
 * wall, or a plain pause. The fightActive flag is shared state that each loop checks, so the loops
 * also end themselves once it clears.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class BoarBossController : MonoBehaviour, IBossFightController
{
    [Header("References")]
    [SerializeField] private Transform facingRoot;
    [SerializeField] private Transform visualRoot;
    [SerializeField] private Transform arenaCenterPoint;
    [SerializeField] private LayerMask wallLayer;
    [SerializeField] private LayerMask playerLayer;

    [Header("Charge")]
    [SerializeField] private float prepareTime = 0.85f;
    [SerializeField] private float chargeSpeed = 11f;
    /// <summary>
    /// Maximum length of a charge in world units; a wall found within this range shortens it.
    /// </summary>
    [SerializeField] private float chargeDistance = 7f;

    [Header("Timing")]
    [SerializeField] private float recoveryTime = 1.3f;
    /// <summary>
    /// Used only when the charge ended at a wall; charges that end in open space or on the player
    /// wait recoveryTime instead.
    /// </summary>
    [SerializeField] private float wallStunTime = 2.1f;

    [Header("Damage")]
    [SerializeField] private int damage = 1;
    /// <summary>
    /// Radius of the overlap circle, centred on the body, that counts as touching the player during
    /// a charge; it is also drawn as the selection gizmo.
    /// </summary>
    [SerializeField] private float hitRadius = 0.9f;

    [Header("Collision")]
    [SerializeField] private float collisionRadius = 1f;
    /// <summary>
    /// Gap kept between a cast's hit distance and where movement stops, so bodies halt just short
    /// of a wall instead of touching it.
    /// </summary>
    [SerializeField] private float wallPadding = 0.08f;

    [Header("Attack Telegraph")]
    [SerializeField] private float pullBackDistance = 0.3f;

    [Header("Wall Impact")]
    [SerializeField] private float impactShakeAmount = 0.025f;

    [Header("Player Hit")]
    [SerializeField] private float playerKnockbackDistance = 1.2f;
    /// <summary>
    /// Radius of the circle cast that measures how far the player can be shoved before meeting a
    /// wall.
    /// </summary>
    [SerializeField] private float playerPushRadius = 0.3f;

    [Header("Boar Recoil")]
    [SerializeField] private float recoilDistance = 0.6f;
    [SerializeField] private float recoilTime = 0.12f;

    [Header("Reposition")]
    [SerializeField] private float repositionSpeed = 2f;
    [SerializeField] private float repositionDistance = 2f;
    [SerializeField] private float repositionMaxTime = 1f;
    /// <summary>
    /// If the player comes closer than this during a reposition, the reposition is abandoned.
    /// </summary>
    [SerializeField] private float stopRepositionNearPlayer = 1.8f;

    private Rigidbody2D rb;
    private Transform player;

    /// <summary>
    /// Rest pose of visualRoot, captured in Awake; the warning and shake offsets are applied
    /// relative to it, and ResetVisual restores it.
    /// </summary>
    private Vector3 normalVisualPosition;
    private Vector3 normalVisualScale;
    /// <summary>
    /// Handle of the running FightLoop; null means no loop is running, which stops
    /// SetFightActive(true) from starting a second one.
    /// </summary>
    private Coroutine fightRoutine;
    private bool fightActive;
    /// <summary>
    /// Limits one charge to a single hit; it is cleared at the start of each charge.
    /// </summary>
    private bool playerDamagedThisCharge;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        // Without a visual root the rest pose keeps its default values, and every visual routine
        // skips its visualRoot work.
        if (visualRoot != null)
        {
            normalVisualPosition = visualRoot.localPosition;
            normalVisualScale = visualRoot.localScale;
        }
    }

    void Start()
    {
        FindPlayer();
    }

    public void SetArenaCenter(Transform centerPoint)
    {
        arenaCenterPoint = centerPoint;
    }

    public void SetFightActive(bool active)
    {
        fightActive = active;

        // Deactivation stops the loop mid-phase, so velocity and the visual pose are reset here;
        // the interrupted coroutine cannot do it.
        if (!active)
        {
            if (fightRoutine != null)
            {
                StopCoroutine(fightRoutine);
                fightRoutine = null;
            }

            rb.linearVelocity = Vector2.zero;
            ResetVisual();
            return;
        }

        // The player lookup is retried on activation in case no player was found at Start.
        FindPlayer();

        if (fightRoutine == null)
        {
            fightRoutine = StartCoroutine(FightLoop());
        }
    }

    /// <summary>
    /// Caches the first object tagged Player. Once it is found, later calls return at once; if none
    /// exists, player stays null and the fight loop does not run.
    /// </summary>
    void FindPlayer()
    {
        if (player != null)
        {
            return;
        }

        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

        if (playerObject != null)
        {
            player = playerObject.transform;
        }
    }

    IEnumerator FightLoop()
    {
        // Short grace period before the first charge after activation.
        yield return new WaitForSeconds(0.5f);

        // Each cycle is one charge followed by one reposition; the loop ends if the fight is
        // turned off or no player was found.
        while (fightActive && player != null)
        {
            yield return ChargeAttack();

            if (!fightActive)
            {
                break;
            }

            yield return Reposition();
        }

        // Clearing the handle on a natural exit lets a later SetFightActive(true) start a fresh
        // loop.
        fightRoutine = null;
    }

    /// <summary>
    /// Runs the warning, a dash in a locked direction, and the aftermath of one charge. The
    /// direction is taken once, after the warning, so the dash does not track the player.
    /// </summary>
    IEnumerator ChargeAttack()
    {
        if (player == null)
        {
            yield break;
        }

        float time = 0f;

        while (time < prepareTime)
        {
            if (!fightActive)
            {
                yield break;
            }

            // Warning timing is per rendered frame; t goes from 0 to 1 over prepareTime, so the
            // visual reaches the full pullBackDistance offset at the end.
            time += Time.deltaTime;
            FacePlayer();

            float t = Mathf.Clamp01(time / prepareTime);

            if (visualRoot != null)
            {
                visualRoot.localPosition = Vector3.Lerp(
                    normalVisualPosition,
                    normalVisualPosition + Vector3.left * pullBackDistance,
                    t
                );
            }

            yield return null;
        }

        // Restores the rest pose before the dash so the pull-back offset does not carry into the
        // run.
        ResetVisual();

        Vector2 direction = ((Vector2)player.position - rb.position).normalized;
        FaceDirection(direction);

        // Sweeps the body's collision circle along the dash path; a hit gives the travel distance
        // at which the circle first touches a wall.
        RaycastHit2D wallHit = Physics2D.CircleCast(
            rb.position,
            collisionRadius,
            direction,
            chargeDistance,
            wallLayer
        );

        bool willHitWall = false;
        Vector2 targetPosition;

        if (wallHit.collider != null)
        {
            willHitWall = true;

            // Stops short by wallPadding but never moves backward. With a wall hit at 4.5 units
            // and padding 0.08 the boar travels 4.42; a hit closer than the padding gives 0.
            float stopDistance = Mathf.Max(
                0f,
                wallHit.distance - wallPadding
            );

            targetPosition = rb.position + direction * stopDistance;
        }
        else
        {
            targetPosition = rb.position + direction * chargeDistance;
        }

        playerDamagedThisCharge = false;
        bool hitPlayer = false;

        // Each physics step advances chargeSpeed × fixedDeltaTime. With 11 and a 0.02 s step that
        // is 0.22 units, so a full 7-unit charge takes about 32 steps; the 0.05 tolerance ends the
        // loop once the boar is close enough.
        while (fightActive && Vector2.Distance(rb.position, targetPosition) > 0.05f)
        {
            Vector2 next = Vector2.MoveTowards(
                rb.position,
                targetPosition,
                chargeSpeed * Time.fixedDeltaTime
            );

            rb.MovePosition(next);

            // Checked after every step; a successful hit ends the dash where the boar is, not at
            // the target.
            if (CheckPlayerHit(direction))
            {
                hitPlayer = true;
                break;
            }

            yield return new WaitForFixedUpdate();
        }

        // If the fight was turned off mid-dash, the recoil and the waits are skipped.
        if (!fightActive)
        {
            yield break;
        }

        if (hitPlayer)
        {
            yield return Recoil(direction);
            yield return new WaitForSeconds(recoveryTime);
            yield break;
        }

        // Closes the remaining gap of under 0.05 so the boar ends exactly at the computed stop
        // point.
        rb.MovePosition(targetPosition);

        // willHitWall was decided before the dash, so the stun plays whenever the dash reached the
        // target that the wall shortened.
        if (willHitWall)
        {
            yield return WallStun();
        }
        else
        {
            yield return new WaitForSeconds(recoveryTime);
        }
    }

    /// <summary>
    /// Walks the boar a limited way toward the arena centre between charges. It gives up early if
    /// the player comes near, a wall lies ahead or the time cap runs out, and does nothing without
    /// a centre.
    /// </summary>
    IEnumerator Reposition()
    {
        if (arenaCenterPoint == null || player == null)
        {
            yield break;
        }

        float distanceFromCenter = Vector2.Distance(
            rb.position,
            arenaCenterPoint.position
        );

        // Already near center.
        if (distanceFromCenter < 1f)
        {
            yield break;
        }

        Vector2 direction = ((Vector2)arenaCenterPoint.position - rb.position).normalized;

        // Never overshoots the centre: 5 units away gives a 2-unit move with the defaults, while
        // 1.5 units away gives 1.5.
        float actualRepositionDistance = Mathf.Min(
            repositionDistance,
            distanceFromCenter
        );

        Vector2 targetPosition = rb.position + direction * actualRepositionDistance;

        float time = 0f;

        while (
            fightActive &&
            time < repositionMaxTime &&
            Vector2.Distance(rb.position, targetPosition) > 0.05f
        )
        {
            // Stop early if the player comes near the boar.
            if (Vector2.Distance(rb.position, player.position) < stopRepositionNearPlayer)
            {
                yield break;
            }

            // Time advances one fixed step per iteration. At speed 2 with a max time of 1, the
            // boar covers at most about 2 units, so the time cap and the distance limit agree for
            // the defaults.
            time += Time.fixedDeltaTime;

            FaceDirection(direction);

            float moveStep = repositionSpeed * Time.fixedDeltaTime;

            // Looks ahead one step plus padding; any wall within that reach ends the reposition
            // instead of moving partway.
            RaycastHit2D wallHit = Physics2D.CircleCast(
                rb.position,
                collisionRadius,
                direction,
                moveStep + wallPadding,
                wallLayer
            );

            // Do not clip through walls during reposition.
            if (wallHit.collider != null)
            {
                yield break;
            }

            Vector2 next = Vector2.MoveTowards(
                rb.position,
                targetPosition,
                moveStep
            );

            rb.MovePosition(next);
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Returns true only when damage was dealt. A player-layer collider with no Health in its
    /// parents does not count, so the dash continues.
    /// </summary>
    bool CheckPlayerHit(Vector2 chargeDirection)
    {
        if (playerDamagedThisCharge)
        {
            return false;
        }

        Collider2D hit = Physics2D.OverlapCircle(
            rb.position,
            hitRadius,
            playerLayer
        );

        if (hit == null)
        {
            return false;
        }

        Health health = hit.GetComponentInParent<Health>();

        if (health == null)
        {
            return false;
        }

        health.TakeDamage(damage);
        PushPlayer(hit, chargeDirection);

        playerDamagedThisCharge = true;
        return true;
    }

    /// <summary>
    /// Shoves the hit player along one of three candidate directions: straight away from the boar,
    /// or either perpendicular to the charge. It picks the one with the most free room before a
    /// wall; ties keep the earlier candidate, so straight away wins when room is equal.
    /// </summary>
    void PushPlayer(Collider2D playerCollider, Vector2 chargeDirection)
    {
        Rigidbody2D playerRb = playerCollider.GetComponentInParent<Rigidbody2D>();

        if (playerRb == null)
        {
            return;
        }

        Vector2 directAwayFromBoar = (
            playerRb.position - rb.position
        ).normalized;

        // Normalising a near-zero offset yields a zero vector, which happens when the two centres
        // coincide; the charge direction is used instead.
        if (directAwayFromBoar.sqrMagnitude < 0.01f)
        {
            directAwayFromBoar = chargeDirection;
        }

        Vector2 sideNormalA = new Vector2(
            -chargeDirection.y,
            chargeDirection.x
        ).normalized;

        Vector2 sideNormalB = -sideNormalA;

        Vector2 bestDirection = directAwayFromBoar;
        float bestDistance = GetAvailablePushDistance(
            playerRb.position,
            directAwayFromBoar
        );

        float sideDistanceA = GetAvailablePushDistance(
            playerRb.position,
            sideNormalA
        );

        // For example, if straight away is blocked at 0.5 it scores 0.42; if side A is free it
        // scores the full 1.2, so the player is pushed 1.2 along side A.
        if (sideDistanceA > bestDistance)
        {
            bestDistance = sideDistanceA;
            bestDirection = sideNormalA;
        }

        float sideDistanceB = GetAvailablePushDistance(
            playerRb.position,
            sideNormalB
        );

        if (sideDistanceB > bestDistance)
        {
            bestDistance = sideDistanceB;
            bestDirection = sideNormalB;
        }

        // When every candidate has 0.05 or less of room, the player is pinned and is not moved.
        if (bestDistance <= 0.05f)
        {
            return;
        }

        // Velocity is cleared so existing motion does not add to the shove.
        playerRb.linearVelocity = Vector2.zero;
        playerRb.MovePosition(
            playerRb.position + bestDirection * bestDistance
        );
    }

    /// <summary>
    /// Free distance for the player along a direction. It is capped at playerKnockbackDistance,
    /// reduced by wallPadding when a wall is in reach, and never below zero.
    /// </summary>
    float GetAvailablePushDistance(Vector2 startPosition, Vector2 direction)
    {
        RaycastHit2D hit = Physics2D.CircleCast(
            startPosition,
            playerPushRadius,
            direction,
            playerKnockbackDistance,
            wallLayer
        );

        if (hit.collider == null)
        {
            return playerKnockbackDistance;
        }

        return Mathf.Max(0f, hit.distance - wallPadding);
    }

    /// <summary>
    /// Bounces the boar back opposite its charge after a hit, shortened by any wall behind it, and
    /// interpolates over recoilTime in fixed steps; 0.12 s with a 0.02 s step is 6 steps.
    /// </summary>
    IEnumerator Recoil(Vector2 chargeDirection)
    {
        Vector2 start = rb.position;
        Vector2 recoilDirection = -chargeDirection;

        RaycastHit2D wallHit = Physics2D.CircleCast(
            start,
            collisionRadius,
            recoilDirection,
            recoilDistance,
            wallLayer
        );

        float actualRecoilDistance = recoilDistance;

        if (wallHit.collider != null)
        {
            actualRecoilDistance = Mathf.Max(
                0f,
                wallHit.distance - wallPadding
            );
        }

        Vector2 target = start + recoilDirection * actualRecoilDistance;

        float time = 0f;

        while (fightActive && time < recoilTime)
        {
            time += Time.fixedDeltaTime;
            float t = Mathf.Clamp01(time / recoilTime);

            rb.MovePosition(Vector2.Lerp(start, target, t));
            yield return new WaitForFixedUpdate();
        }

        // The final snap reaches the exact target even when the step count does not land t on 1.
        rb.MovePosition(target);
    }

    /// <summary>
    /// Jitters the visual by a random offset of up to impactShakeAmount each frame for wallStunTime
    /// seconds while the body stays still, then restores the rest pose.
    /// </summary>
    IEnumerator WallStun()
    {
        float time = 0f;

        while (fightActive && time < wallStunTime)
        {
            time += Time.deltaTime;

            if (visualRoot != null)
            {
                Vector2 shake = Random.insideUnitCircle * impactShakeAmount;

                visualRoot.localPosition =
                    normalVisualPosition + new Vector3(
                        shake.x,
                        shake.y,
                        0f
                    );
            }

            yield return null;
        }

        ResetVisual();
    }

    void FacePlayer()
    {
        if (player == null)
        {
            return;
        }

        Vector2 direction = ((Vector2)player.position - rb.position).normalized;
        FaceDirection(direction);
    }

    /// <summary>
    /// Sets facing by the sign of the x scale and keeps its magnitude. Nearly vertical directions
    /// keep the current facing, so a straight up or down move does not flip it.
    /// </summary>
    void FaceDirection(Vector2 direction)
    {
        if (facingRoot == null || Mathf.Abs(direction.x) < 0.01f)
        {
            return;
        }

        Vector3 scale = facingRoot.localScale;
        scale.x = Mathf.Abs(scale.x) * Mathf.Sign(direction.x);
        facingRoot.localScale = scale;
    }

    void ResetVisual()
    {
        if (visualRoot == null)
        {
            return;
        }

        visualRoot.localPosition = normalVisualPosition;
        visualRoot.localScale = normalVisualScale;
    }

    /// <summary>
    /// Shows the player-hit radius in the editor; it is centred on the transform, while the hit
    /// test uses the Rigidbody2D position.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, hitRadius);
    }
}
