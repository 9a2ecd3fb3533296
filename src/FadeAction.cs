/*
 * Runs one screen fade as an event step. It subscribes to the FadePanel's OnFade and OnFadeEnd,
 * sets the three durations, starts the fade, and waits until the fade ends or cancellation is
 * requested. Both signals are relayed to inspector UnityEvents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FadeAction : EventActionComponent
{
    [SerializeField] private FadePanel fadeControl;
    
    [SerializeField] private float fadeInTime = 1f;
    [SerializeField] private float darkTime = 1f;
    [SerializeField] private float fadeOutTime = 1f;

    public UnityEvent onFade;
    public UnityEvent onFadeEnd;

    /// <summary>
    /// Set by OnFadeEnd and reset when Execute starts, so every run waits for its own fade.
    /// </summary>
    private bool isEnd;
    
    public override IEnumerator Execute(EventContext ctx)
    {
        isEnd = false;
        // Subscribing on every run and unsubscribing below keeps this action from reacting to
        // fades started elsewhere.
        fadeControl.OnFade += Fade;
        fadeControl.OnFadeEnd += OnFadeEnd;
        
        fadeControl.SetParams(fadeInTime ,darkTime, fadeOutTime);
        fadeControl.Fade();

        while (!isEnd && !ctx.cancelRequested)
        {
            yield return null;
        }
        
        // Both exits, fade end and cancellation, reach these lines, so the handlers never outlive
        // the run.
        fadeControl.OnFade -= Fade;
        fadeControl.OnFadeEnd -= OnFadeEnd;
    }

    public void Fade()
    {
        onFade?.Invoke();
    }

    public void OnFadeEnd()
    {
        onFadeEnd?.Invoke();
        isEnd = true;
    }
    
}
