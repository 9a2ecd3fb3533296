/*
 * Fades a CanvasGroup's alpha from 0 to 1, raises OnFade, holds dark for darkTime, fades back to 0
 * and raises OnFadeEnd, all in one coroutine that Fade starts. SetParams changes the three times
 * used by later fades.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen fade: alpha 0 → 1, OnFade, hold dark, 1 → 0, OnFadeEnd.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class FadePanel : MonoBehaviour
{
    [Header("Timing (seconds)")]
    [SerializeField] private float fadeInTime = 1f;
    [SerializeField] private float darkTime = 1f;
    [SerializeField] private float fadeOutTime = 1f;

    /// <summary>Raised once the screen is fully dark.</summary>
    public event System.Action OnFade;
    /// <summary>Raised once the screen is clear again.</summary>
    public event System.Action OnFadeEnd;

    private CanvasGroup canvasGroup;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetParams(float fadeIn, float dark, float fadeOut)
    {
        fadeInTime = fadeIn;
        darkTime = dark;
        fadeOutTime = fadeOut;
    }

    public void Fade()
    {
        StartCoroutine(FadeRoutine());
    }

    private IEnumerator FadeRoutine()
    {
        yield return Tween(0f, 1f, fadeInTime);
        OnFade?.Invoke();
        for (float t = 0f; t < darkTime; t += Time.deltaTime)
        {
            yield return null;
        }
        yield return Tween(1f, 0f, fadeOutTime);
        OnFadeEnd?.Invoke();
    }

    private IEnumerator Tween(float from, float to, float duration)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            canvasGroup.alpha = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        // The loop stops before t / duration reaches 1, and with a duration of 0 or less it never
        // runs, so the end value is set here. For example, a 1 s fade at t = 0.5 shows alpha 0.5.
        canvasGroup.alpha = to;
    }
}
