/*
 * Drives an enemy that keeps leaping onto the player. BehaviourLoop waits for a turn in a slot
 * shared by every instance. JumpAttack then plays a shake, a squash, a take-off, a hidden flight,
 * a shrinking warning shadow and a fall, and DealLandingDamage hurts any Health inside
 * landingRadius. All motion is drawn on visualRoot, while the Rigidbody2D is moved once per jump
 * to the landing point, so the visual offsets always return to the position and scales stored in
 * Awake. OnDisable puts the visuals, the collider and the shared slot back, so an interrupted jump
 * cannot leave the frog hidden or other frogs waiting on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class FrogJumpAttack : MonoBehaviour
{
    [Header("Timing")]
    [SerializeField] private float prepareTime = 0.35f;
    [SerializeField] private float airTime = 0.9f;
    /// <summary>
    /// This is the last part of airTime, during which the danger shadow is shown. If it exceeds
    /// airTime, the hidden wait becomes zero but the warning still lasts its full length.
    /// </summary>
    [SerializeField] private float warningTime = 0.45f;
    [SerializeField] private float recoveryTime = 1.2f;
    /// <summary>
    /// This pause follows the release of the shared slot and comes before this frog tries to claim
    /// it again. Waiting frogs poll every frame, so one of them can take the slot during this gap.
    /// </summary>
    [SerializeField] private float turnGap = 0.15f;

    [Header("Landing")]
    [SerializeField] private float landingRadius = 1.0f;
    [SerializeField] private int damage = 1;

    [Header("References")]
    [SerializeField] private Transform visualRoot;
    [SerializeField] private Collider2D bodyCollider;
    [SerializeField] private GameObject landingMarkerPrefab;
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private Transform shadow;
    [SerializeField] private SpriteRenderer shadowRenderer;

    [Header("Visual")]
    [SerializeField] private float shakeAmount = 0.04f;
    [SerializeField] private float takeOffDuration = 0.15f;
    [SerializeField] private float landingDuration = 0.12f;
    [SerializeField] private Color normalShadowColor = new Color32(41, 41, 41, 180);
    [SerializeField] private Color dangerShadowColor = new Color32(255, 37, 37, 200);

    [Header("Jump Visual")]
    [SerializeField] private float squashX = 0.75f;
    [SerializeField] private float stretchY = 1.15f;
    [SerializeField] private float jumpHeight = 8f;
    [SerializeField] private float takeOffTime = 0.2f;
    [SerializeField] private float fallTime = 0.3f;
    /// <summary>
    /// Multiplier on the stored shadow scale at the start of the warning. With 1.7 the shadow
    /// begins 70% larger and shrinks to normal size over warningTime.
    /// </summary>
    [SerializeField] private float shadowStartScale = 1.7f;

    // Очередь прыжков между лягушками: прыгает только одна
    // static поле общее для всех лягушек на сцене
    private static FrogJumpAttack activeJumper;

    // Запоминаем размер тени из префаба сцены
    private Vector3 normalShadowScale;
    private Rigidbody2D rb;
    private Transform player;
    private Vector3 normalScale;
    private Vector3 normalLocalPosition;
    /// <summary>
    /// Set for the whole of JumpAttack, so a second call made while a jump runs returns at once.
    /// OnDisable clears it.
    /// </summary>
    private bool attacking = false;

    /// <summary>
    /// Captures the rest pose of visualRoot and of the shadow. Every animation below lerps from, or
    /// snaps back to, these values, so they are read before anything moves the visuals.
    /// </summary>
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        // Запоминаем обычные позицию и масштаб, к которым потом возвращаемся
        normalScale = visualRoot.localScale;
        normalLocalPosition = visualRoot.localPosition;
        normalShadowScale = shadow.localScale;
    }

    private void Start()
    {
        // Ищем игрока по тегу
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

        if (playerObject != null)
        {
            player = playerObject.transform;
        }

        // Started only once. If no object tagged Player was found, BehaviourLoop ends after its
        // first delay and this frog never attacks.
        StartCoroutine(BehaviourLoop());
    }

    private IEnumerator BehaviourLoop()
    {
        // A random start delay of 0.5 to 0.9 seconds, so frogs that start together do not all ask
        // for the slot on the same frame.
        yield return new WaitForSeconds(Random.Range(0.5f, 0.9f));

        while (player != null)
        {
            // Ждём, пока прыгает другая лягушка
            while (activeJumper != null && activeJumper != this)
            {
                // Polled once per frame until the frog holding the shared slot clears it.
                yield return null;
            }

            // Теперь эта лягушка становится активной
            activeJumper = this;

            // Сначала прыжок-атака, затем восстановление
            yield return JumpAttack();

            // The slot is still held during recovery, so other frogs wait through both this frog's
            // jump and its recovery.
            yield return new WaitForSeconds(recoveryTime);

            // Освобождаем очередь для другой лягушки
            if (activeJumper == this)
            {
                activeJumper = null;
            }

            yield return new WaitForSeconds(turnGap);
        }
    }

    private IEnumerator JumpAttack()
    {
        if (attacking)
        {
            yield break;
        }

        attacking = true;

        // Сначала лягушка дрожит перед прыжком

        yield return Shake(prepareTime, shakeAmount);

        // Example: a rest scale of (1, 1, 1) gives (0.75, 1.15, 1), a narrow, tall crouch held
        // just before lift-off.
        Vector3 squashScale = new Vector3(
            normalScale.x * squashX,
            normalScale.y * stretchY,
            normalScale.z
        );
        yield return ScaleVisual(normalScale, squashScale, 0.1f);

        // Во время прыжка лягушка не должна толкать игрока
        bodyCollider.enabled = false;

        // Лягушка взлетает и вытягивается в прыжке
        Vector3 startLocalPosition = normalLocalPosition;
        // Take-off rises jumpHeight units along local up while the scale eases back from the
        // crouch. With the defaults that is 8 units in 0.2 seconds.
        Vector3 airPosition = startLocalPosition + Vector3.up * jumpHeight;
        float time = 0f;

        while (time < takeOffTime)
        {
            time += Time.deltaTime;
            // The clamp stops the final frame from overshooting when deltaTime carries time past
            // takeOffTime.
            float t = Mathf.Clamp01(time / takeOffTime);

            // Двигаем не сам Transform, а визуальный слой
            visualRoot.localPosition = Vector3.Lerp(startLocalPosition, airPosition, t);
            visualRoot.localScale = Vector3.Lerp(squashScale, normalScale, t);

            yield return null;
        }

        // В воздухе лягушка и её тень скрыты.
        visualRoot.gameObject.SetActive(false);
        shadowRenderer.gameObject.SetActive(false);

        // Ждём часть airTime до начала предупреждения
        float waitInAir = Mathf.Max(0f, airTime - warningTime);

        // With the defaults the frog stays hidden for 0.9 - 0.45 = 0.45 seconds before the landing
        // target is read.
        yield return new WaitForSeconds(waitInAir);

        // Место падения берём в конце, потому что игрок мог переместиться
        Vector2 landingPosition = player.position;

        // Физический центр перемещаем сразу, Визуальный слой будет падать отдельно ниже.
        rb.position = landingPosition;

        // Тень показывается на время warningTime
        shadowRenderer.gameObject.SetActive(true);
        shadowRenderer.color = dangerShadowColor;
        // The warning starts from the enlarged shadow so its shrinking shows that the landing is
        // getting close.
        shadowRenderer.transform.localScale = normalShadowScale * shadowStartScale;

        // Лягушка возвращается над тенью.
        visualRoot.gameObject.SetActive(true);
        // The visual reappears jumpHeight above its rest offset and hangs there while the shadow
        // shrinks.
        visualRoot.localPosition = normalLocalPosition + Vector3.up * jumpHeight;
        visualRoot.localScale = normalScale;

        // Тень сжимается до обычного размера
        time = 0f;

        while (time < warningTime)
        {
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / warningTime);
            shadowRenderer.transform.localScale = Vector3.Lerp(
                normalShadowScale * shadowStartScale,
                normalShadowScale,
                t
            );

            yield return null;
        }

        // Лягушка падает на место, куда указывала тень

        Vector3 fallStart = visualRoot.localPosition;

        // Падаем к позиции тени
        time = 0f;

        while (time < fallTime)
        {
            time += Time.deltaTime;
            // Example: halfway through fallTime, linearT is 0.5 and easedT is 0.25. With
            // jumpHeight 8 the frog is still 6 units up, so it covers the other 6 units in the
            // second half.
            float linearT = Mathf.Clamp01(time / fallTime);

            // Квадратичное ускорение: сначала медленно, потом быстро.
            float easedT = linearT * linearT;

            visualRoot.localPosition = Vector3.Lerp(fallStart, normalLocalPosition, easedT);

            yield return null;
        }

        // If fallTime is zero or less, the loop never runs and this line alone lands the visual.
        visualRoot.localPosition = normalLocalPosition;
        shadow.localScale = normalShadowScale;

        // Лягушка приземлилась, включаем коллайдер обратно

        bodyCollider.enabled = true;

        // Damage is checked only after the fall ends, at the spot chosen before the warning. A
        // player who leaves the circle during the warning takes no damage.
        DealLandingDamage();

        shadowRenderer.color = normalShadowColor;
        shadowRenderer.transform.localScale = normalShadowScale;

        // The landing shake is shorter and harder than the one before the jump: 1.8 times
        // shakeAmount for 0.12 seconds.
        yield return Shake(0.12f, shakeAmount * 1.8f);

        attacking = false;
    }

    private void DealLandingDamage()
    {
        // Проверяем круг вокруг фактического падения лягушки
        Collider2D[] hits = Physics2D.OverlapCircleAll(rb.position, landingRadius, playerLayer);

        // у одного игрока может быть несколько коллайдеров
        HashSet<Health> damagedHealths = new HashSet<Health>();

        foreach (Collider2D hit in hits)
        {
            Health health = hit.GetComponentInParent<Health>();

            // Add returns false for a Health that was already hit. A player with several colliders
            // in the circle therefore takes damage only once per landing.
            if (health != null && damagedHealths.Add(health))
            {
                health.TakeDamage(damage);
            }
        }
    }

    /// <summary>
    /// Each frame it moves visualRoot by a random offset of up to amount units in any direction,
    /// then puts it back at rest. It overwrites localPosition, so any other motion of the visual
    /// during a shake is replaced.
    /// </summary>
    private IEnumerator Shake(float duration, float amount)
    {
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            Vector2 offset = Random.insideUnitCircle * amount;
            visualRoot.localPosition = normalLocalPosition + new Vector3(offset.x, offset.y, 0f);

            yield return null;
        }

        visualRoot.localPosition = normalLocalPosition;
    }

    /// <summary>
    /// Lerps the scale of visualRoot over duration, then sets the end value exactly. That last step
    /// also covers a duration of zero or less, where the loop is skipped.
    /// </summary>
    private IEnumerator ScaleVisual(Vector3 from, Vector3 to, float duration)
    {
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / duration);

            visualRoot.localScale = Vector3.Lerp(from, to, t);

            yield return null;
        }

        visualRoot.localScale = to;
    }

    private void OnDrawGizmosSelected()
    {
        // Редактор: радиус урона внутри Scene-окна
        Gizmos.DrawWireSphere(transform.position, landingRadius);
    }

    /// <summary>
    /// Undoes whatever a half-finished jump left behind. It releases the shared slot only if this
    /// frog holds it, and clears attacking so a later JumpAttack is not skipped. It also shows the
    /// visual, the shadow and the collider again in their rest state.
    /// </summary>
    private void OnDisable()
    {
        if (activeJumper == this)
        {
            activeJumper = null;
        }

        attacking = false;

        if (visualRoot != null)
        {
            visualRoot.gameObject.SetActive(true);
            visualRoot.localPosition = normalLocalPosition;
            visualRoot.localScale = normalScale;
        }

        if (bodyCollider != null)
        {
            bodyCollider.enabled = true;
        }

        if (shadowRenderer != null)
        {
            shadowRenderer.gameObject.SetActive(true);
            shadowRenderer.color = normalShadowColor;
            shadowRenderer.transform.localScale = normalShadowScale;
        }
    }
}
