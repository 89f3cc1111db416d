/*
 * Procedural animation for a visual root. While the Rigidbody2D is still, it breathes by scaling
 * between idleMinScale and idleMaxScale. While moving, it wobbles around Z by up to moveRotation
 * degrees. Each mode eases the other's effect back to the base pose captured in Awake.
 */
using UnityEngine;

public class SimpleCharacterAnimation : MonoBehaviour
{
    [Header("Idle")]
    [SerializeField] private float idleMinScale = 0.97f;
    [SerializeField] private float idleMaxScale = 1.03f;
    [SerializeField] private float idleSpeed = 2f;

    [Header("Movement")]
    [SerializeField] private float moveRotation = 3f;
    [SerializeField] private float moveRotationSpeed = 7f;

    [Header("References")]
    [SerializeField] private Transform visualRoot;
    [SerializeField] private Rigidbody2D rb;

    [Header("Detection")]
    [SerializeField] private float moveThreshold = 0.1f;

    private Vector3 baseScale;
    private Quaternion baseRotation;

    private void Awake()
    {
        // Without an assigned body, the component searches this object and its parents; if none is
        // found, Update does nothing.
        if (rb == null)
        {
            rb = GetComponentInParent<Rigidbody2D>();
        }

        if (visualRoot == null)
        {
            Debug.LogError($"{gameObject.name}: VisualRoot не назначен!");
            // Disabling here leaves baseScale and baseRotation unset, so OnDisable returns early
            // because visualRoot is null.
            enabled = false;
            return;
        }

        baseScale = visualRoot.localScale;
        baseRotation = visualRoot.localRotation;
    }

    private void Update()
    {
        if (rb == null)
            return;

        // The squared comparison avoids a square root: a threshold of 0.1 means sqrMagnitude above
        // 0.01.
        bool isMoving =
            rb.linearVelocity.sqrMagnitude >
            moveThreshold * moveThreshold;

        if (isMoving)
        {
            PlayMove();
        }
        else
        {
            PlayIdle();
        }
    }

    private void PlayIdle()
    {
        // deltaTime × 8 is an easing factor, not a duration: at 60 fps each frame closes about 13%
        // of the gap.
        visualRoot.localRotation = Quaternion.Lerp(
            visualRoot.localRotation,
            baseRotation,
            Time.deltaTime * 8f
        );

        // The sine is remapped from -1..1 to 0..1; with idleSpeed 2, one breath takes about 3.14
        // s.
        float wave =
            (
                Mathf.Sin(
                    Time.time * idleSpeed
                )
                + 1f
            ) * 0.5f;

        float scale =
            Mathf.Lerp(
                idleMinScale,
                idleMaxScale,
                wave
            );

        visualRoot.localScale =
            new Vector3(
                baseScale.x * scale,
                baseScale.y * scale,
                baseScale.z
            );
    }

    private void PlayMove()
    {
        visualRoot.localScale = Vector3.Lerp(
            visualRoot.localScale,
            baseScale,
            Time.deltaTime * 8f
        );

        float targetRotation =
            Mathf.Sin(
                Time.time * moveRotationSpeed
            ) * moveRotation;

        visualRoot.localRotation =
            baseRotation *
            Quaternion.Euler(
                0f,
                0f,
                targetRotation
            );
    }

    private void OnDisable()
    {
        if (visualRoot == null)
            return;

        visualRoot.localScale = baseScale;
        visualRoot.localRotation = baseRotation;
    }
}
