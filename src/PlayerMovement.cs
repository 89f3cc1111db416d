/*
 * Reads WASD through the Input System each frame into a normalized direction, which FixedUpdate
 * applies as Rigidbody2D velocity. Horizontal input flips facingRoot, and the last nonzero
 * direction is kept for other code. SetMovementEnabled freezes both input and velocity.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(
    typeof(Rigidbody2D)
)]
public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private Transform facingRoot;

    [SerializeField] private float moveSpeed = 5f;

    private Rigidbody2D rb;

    private Vector2 input;

    private bool canMove = true;

    public Vector2 LastMoveDirection { get; private set; }
        = Vector2.down;

    private void Awake()
    {
        rb =
            GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        if (!canMove)
        {
            input = Vector2.zero;
            return;
        }

        float x = 0f;
        float y = 0f;

        if (Keyboard.current.aKey.isPressed)
            x -= 1;

        if (Keyboard.current.dKey.isPressed)
            x += 1;

        if (Keyboard.current.sKey.isPressed)
            y -= 1;

        if (Keyboard.current.wKey.isPressed)
            y += 1;

        // Diagonals move at the same speed as straight lines: W+D gives about (0.707, 0.707).
        // Opposing keys cancel to zero.
        input = new Vector2(x, y).normalized;

        if (input != Vector2.zero)
        {
            LastMoveDirection =
                input;
        }

        UpdateFacing();
    }

    private void FixedUpdate()
    {
        rb.linearVelocity =
            input * moveSpeed;
    }

    private void UpdateFacing()
    {
        // Purely vertical input leaves the facing unchanged.
        if (input.x > 0.01f)
        {
            SetFacing(1);
        }
        else if (input.x < -0.01f)
        {
            SetFacing(-1);
        }
    }

    private void SetFacing(int direction)
    {
        Vector3 scale =
            facingRoot.localScale;

        // Abs keeps the authored scale size and sets only its sign.
        scale.x =
            Mathf.Abs(scale.x) *
            direction;

        facingRoot.localScale =
            scale;
    }

    public void SetMovementEnabled(
        bool enabled
    )
    {
        canMove = enabled;

        if (!enabled)
        {
            input = Vector2.zero;

            // Velocity is cleared at once, because FixedUpdate may run before the next Update
            // clears the input.
            rb.linearVelocity =
                Vector2.zero;
        }
    }

    public void SetMoveSpeed(float value)
    {
        moveSpeed = value;
    }
}
