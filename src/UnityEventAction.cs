using System.Collections;
using UnityEngine.Events;

/// <summary>
/// Вызывает UnityEvent, настроенный в инспекторе.
/// </summary>
public class UnityEventAction : EventActionComponent
{
    public UnityEvent onInvoke;

    public override IEnumerator Execute(EventContext ctx)
    {
        // Listeners run synchronously, so this step ends in the same frame.
        onInvoke?.Invoke();
        yield break;
    }
}
