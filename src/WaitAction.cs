/*
 * Waits until summed frame times reach seconds, checking for cancel each frame.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Ожидание заданного количества секунд (прерывается при отмене).
/// </summary>
public class WaitAction : EventActionComponent
{
    public float seconds = 1f;

    public override IEnumerator Execute(EventContext ctx)
    {
        float t = 0f;
        // With seconds at 1 and 0.3-second frames it yields four times; 0 or less returns at once.
        while (t < seconds)
        {
            if (ctx.cancelRequested) yield break;
            t += Time.deltaTime;
            yield return null;
        }
    }

    public override string ToString()
    {
        return string.Format("Wait({0}s)", seconds);
    }
}
