/*
 * Enemy that keeps repositioning and then firing a three-shot spread at the Player. Start finds
 * the Player by tag and runs BehaviourLoop. After a short delay, that loop repeats a move, a
 * charge-and-shoot and a cooldown for as long as the player reference exists. Moves try to keep
 * the distance between minDistance and maxDistance. The charge grows chargeVisual and shakes
 * facingRoot before firing. Update turns the facing toward the player on its own, and OnDisable
 * restores visuals a charge may have left changed.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class ScorpionController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform facingRoot;
    [SerializeField] private Transform firePoint;
    [SerializeField] private Transform chargeVisual;

    [Header("Projectile")]
    [SerializeField] private PaperProjectile projectilePrefab;
    [SerializeField] private float projectileSpeed = 5f;
    [SerializeField] private int damage = 1;

    [Header("Attack")]
    [SerializeField] private float chargeTime = 0.7f;
    [SerializeField] private float attackCooldown = 0.8f;
    [SerializeField] private float spreadAngle = 20f;

    [Header("Movement")]
    [SerializeField] private float moveSpeed = 3f;
    [SerializeField] private float moveDistance = 3f;
    [SerializeField] private float minDistance = 3.5f;
    [SerializeField] private float maxDistance = 7f;
    [SerializeField] private LayerMask solidLayer;

    [Header("Telegraph")]
    [SerializeField] private float shakeAmount = 0.035f;

    [SerializeField] private float collisionRadius = 0.6f;
    [SerializeField] private float wallPadding = 0.15f;

    private Rigidbody2D rb;
    private Transform player;

    private Vector3 chargeFullScale;
    private Vector3 facingStartPosition;

    private bool busy;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // The authored scale becomes the full charge size, and the visual is hidden so it grows
        // from zero on each charge.
        chargeFullScale = chargeVisual.localScale;
        chargeVisual.localScale = Vector3.zero;
        chargeVisual.gameObject.SetActive(false);
        // Saved so the shake can be undone by resetting to this offset.
        facingStartPosition = facingRoot.localPosition;
    }

    private void Start()
    {
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

        if (playerObject != null)
        {
            player = playerObject.transform;
        }

        StartCoroutine(BehaviourLoop());
    }

    private void Update()
    {
        if (player != null)
        {
            UpdateFacing();
        }
    }

    private IEnumerator BehaviourLoop()
    {
        yield return new WaitForSeconds(0.5f);

        // A destroyed Player compares equal to null, which ends the loop; if no Player was found,
        // the loop never runs.
        while (player != null)
        {
            yield return MoveToNewPosition();
            yield return ChargeAndShoot();

            yield return new WaitForSeconds(attackCooldown);
        }
    }

    private IEnumerator MoveToNewPosition()
    {
        Vector2 direction = ChooseMoveDirection();
        Vector2 currentPosition = rb.position;

        // Example: at (0,0) moving right with moveDistance 3, the target is (3,0). A wall hit at
        // (2,0) pulls it back to (1.5,0).
        Vector2 target = currentPosition + direction * moveDistance;

        RaycastHit2D hit = Physics2D.Raycast(currentPosition, direction, moveDistance, solidLayer);

        if (hit.collider != null)
        {
            target = hit.point - direction * 0.5f;
        }

        float moveTimer = 0f;
        float maxMoveTime = 2f;

        // The move stops within 0.05 units or after 2 seconds of fixed steps, so a blocked body
        // cannot stall the loop.
        while (Vector2.Distance(rb.position, target) > 0.05f && moveTimer < maxMoveTime)
        {
            moveTimer += Time.fixedDeltaTime;

            Vector2 newPosition = Vector2.MoveTowards(
                rb.position,
                target,
                moveSpeed * Time.fixedDeltaTime);

            rb.MovePosition(newPosition);

            yield return new WaitForFixedUpdate();
        }
    }

    private Vector2 ChooseMoveDirection()
    {
        Vector2 directionToPlayer = (Vector2)player.position - rb.position;
        float distance = directionToPlayer.magnitude;

        Vector2 directionNormalized = directionToPlayer.normalized;

        if (distance < minDistance)
        {
            return -directionNormalized;
        }

        if (distance > maxDistance)
        {
            return directionNormalized;
        }

        // The player's direction rotated 90°: a player due east gives north, or south after the
        // random flip.
        Vector2 sideDirection = new Vector2(-directionNormalized.y, directionNormalized.x);

        if (Random.value < 0.5f)
        {
            sideDirection *= -1f;
        }

        return sideDirection.normalized;
    }

    private IEnumerator ChargeAndShoot()
    {
        busy = true;

        chargeVisual.gameObject.SetActive(true);

        float time = 0f;

        // Scaled time freezes the charge during a pause. The shake radius grows with progress, so
        // at half charge it reaches half of shakeAmount.
        while (time < chargeTime)
        {
            time += Time.deltaTime;

            float progress = Mathf.Clamp01(time / chargeTime);

            chargeVisual.localScale = Vector3.Lerp(Vector3.zero, chargeFullScale, progress);

            Vector2 shake = Random.insideUnitCircle * shakeAmount * progress;

            facingRoot.localPosition =
                facingStartPosition + new Vector3(shake.x, shake.y, 0f);

            yield return null;
        }

        facingRoot.localPosition = facingStartPosition;

        ShootSpread();

        chargeVisual.localScale = Vector3.zero;
        chargeVisual.gameObject.SetActive(false);

        busy = false;
    }

    private void ShootSpread()
    {
        // A player destroyed during the charge leaves nothing to aim at.
        if (player == null)
        {
            return;
        }

        Vector2 directionToPlayer =
            ((Vector2)player.position - (Vector2)firePoint.position).normalized;

        // The centre shot aims at the player, and the other two are rotated by ±spreadAngle; with
        // 20 that gives -20°, 0° and 20°.
        ShootProjectile(RotateDirection(directionToPlayer, -spreadAngle));
        ShootProjectile(directionToPlayer);
        ShootProjectile(RotateDirection(directionToPlayer, spreadAngle));
    }

    private void ShootProjectile(Vector2 direction)
    {
        PaperProjectile projectile = Instantiate(
            projectilePrefab,
            firePoint.position,
            Quaternion.identity);

        projectile.Initialize(
            direction,
            projectileSpeed,
            damage);
    }

    private Vector2 RotateDirection(Vector2 direction, float angle)
    {
        // A positive angle about Z turns the vector counterclockwise in the XY plane.
        Quaternion rotation = Quaternion.Euler(0f, 0f, angle);

        return rotation * direction;
    }

    private void UpdateFacing()
    {
        float dx = player.position.x - transform.position.x;

        // Below 0.05 units of horizontal offset the facing is left alone, which avoids flicker
        // when the player is directly above or below.
        if (Mathf.Abs(dx) < 0.05f)
        {
            return;
        }

        Vector3 scale = facingRoot.localScale;
        scale.x = Mathf.Abs(scale.x) * (dx > 0f ? 1f : -1f);
        facingRoot.localScale = scale;
    }

    /// <summary>
    /// Deactivating the object mid-charge stops the coroutine before its own reset, so the unshaken
    /// pose and hidden charge visual are restored here.
    /// </summary>
    private void OnDisable()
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
    }
}
