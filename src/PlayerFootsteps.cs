/*
 * Plays a footstep sound every stepInterval seconds while the Rigidbody2D moves at least
 * minMoveSpeed, and stays silent while timeScale is zero.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerFootsteps : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float stepInterval = 0.36f;
    [SerializeField] private float minMoveSpeed = 0.2f;

    private Rigidbody2D rb;

    private float nextStepTime;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        if (Time.timeScale == 0f)
            return;

        if (rb.linearVelocity.magnitude < minMoveSpeed)
        {
            // Resetting to the current time while standing still makes the first step sound on the
            // first moving frame.
            nextStepTime = Time.time;
            return;
        }

        if (Time.time < nextStepTime)
            return;

        SFXManager.Instance?.PlayFootstep();

        nextStepTime = Time.time + stepInterval;
    }
}
