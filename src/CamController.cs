/*
 * Glides the camera to a target over moveDuration with smoothstep easing, keeping its own z, and
 * freezes the given player's movement during the glide. A new MoveTo cancels any glide in progress
 * and starts from wherever the camera is now.
 */
using System.Collections;
using UnityEngine;

public class CamController : MonoBehaviour
{
    [SerializeField] private float moveDuration = 0.25f;

    private Coroutine moveRoutine;

    public void MoveTo(Transform target, PlayerMovement player)
    {
        if (target == null)
        {
            return;
        }

        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        moveRoutine = StartCoroutine(MoveRoutine(target, player));
    }

    IEnumerator MoveRoutine(Transform target, PlayerMovement player)
    {
        if (player != null)
        {
            player.SetMovementEnabled(false);
        }

        Vector3 startPosition = transform.position;
        Vector3 targetPosition = new Vector3(
            target.position.x,
            target.position.y,
            transform.position.z
        );

        float time = 0f;

        while (time < moveDuration)
        {
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / moveDuration);
            // SmoothStep eases both ends: at half the duration t is still 0.5, but motion starts
            // and stops gently.
            t = Mathf.SmoothStep(0f, 1f, t);

            transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            yield return null;
        }

        transform.position = targetPosition;

        if (player != null)
        {
            player.SetMovementEnabled(true);
        }

        moveRoutine = null;
    }
}
