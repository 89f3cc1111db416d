/*
 * A spinning-free damage projectile. Initialize aims it, and two of its overloads also set its
 * velocity, one of them its damage as well. It is then removed when a trigger contact with the
 * Player tag damages it, when it touches a solidLayer object, or when lifeTime runs out.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PaperProjectile : MonoBehaviour
{
    [Header("Projectile")]
    [SerializeField] private float lifeTime = 5f;
    [SerializeField] private float rotationSpeed = 500f;

    [Header("Collision")]
    [SerializeField] private LayerMask solidLayer;

    private Rigidbody2D rb;
    /// <summary>
    /// Set here only by the three-argument Initialize.
    /// </summary>
    public int damage;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        // The timer starts in Start, so lifeTime counts from the projectile's first active frame.
        Destroy(gameObject, lifeTime);
    }

    /// <summary>
    /// Only rotates the projectile; no velocity is set here.
    /// </summary>
    public void Initialize(Vector2 direction)
    {
        direction.Normalize();
        FaceDirection(direction);
    }

    public void Initialize(Vector2 direction, float speed)
    {
        direction.Normalize();

        FaceDirection(direction);
        rb.linearVelocity = direction * speed;
    }

    public void Initialize(Vector2 direction, float speed, int newDamage)
    {
        damage = newDamage;
        Initialize(direction, speed);
    }

    private void FaceDirection(Vector2 direction)
    {
        // Поворачиваем снаряд в сторону полёта.

        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);

        // При полёте влево отражаем спрайт по Y, чтобы он не оказался перевёрнутым.
        SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        if (spriteRenderer != null)
        {
            // Example: a direction of (-1, 0) gives 180 degrees and sets flipY to true.
            spriteRenderer.flipY = direction.x < 0f;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // При попадании в игрока наносим урон

        if (other.CompareTag("Player"))
        {
            // GetComponent looks only on the touched collider's own object. The projectile is
            // destroyed even when no Health is found there.
            Health health = other.GetComponent<Health>();

            if (health != null)
            {
                health.TakeDamage(damage);
            }

            Destroy(gameObject);
            return;
        }

        // О стены и объекты из solidLayer снаряд разбивается
        if ((solidLayer.value & (1 << other.gameObject.layer)) != 0)
        {
            // Example: a wall on layer 8 tests bit 1 << 8 = 256 of the mask. A trigger that is
            // neither the player nor on a solid layer is passed through.
            Destroy(gameObject);
        }
    }
}
