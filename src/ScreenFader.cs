/*
 * Fades a full-screen CanvasGroup's alpha between 0 and 1, with callers running FadeOut or FadeIn
 * as coroutines, and the group never blocks raycasts.
 */
using System.Collections;
using UnityEngine;

public class ScreenFader : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float fadeDuration = 0.35f;

    private void Awake()
    {
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
    }

    public void SetBlack()
    {
        canvasGroup.alpha = 1f;
    }

    public IEnumerator FadeOut()
    {
        yield return Fade(canvasGroup.alpha, 1f);
    }

    public IEnumerator FadeIn()
    {
        yield return Fade(canvasGroup.alpha, 0f);
    }

    private IEnumerator Fade(float from, float to)
    {
        float time = 0f;

        while (time < fadeDuration)
        {
            // Unscaled time lets a fade run while Time.timeScale is 0. Example: at 60 fps a 0.35 s
            // fade takes about 21 frames.
            time += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(time / fadeDuration);

            canvasGroup.alpha = Mathf.Lerp(from, to, t);
            yield return null;
        }

        // Also covers a fadeDuration of zero or less, where the loop never runs.
        canvasGroup.alpha = to;
    }
}
