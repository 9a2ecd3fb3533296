using UnityEngine;

public abstract class EventActionComponent : MonoBehaviour
{
    [Tooltip("Отображаемое имя шага (для удобства отладки)")]
    public string displayName = "";

    // True if executor can interrupt this step on timeout
    public virtual bool CanBeInterrupted => true;

    // coroutine that performs the action. Must respect ctx.cancelRequested.
    public abstract System.Collections.IEnumerator Execute(EventContext ctx);

    // optional cleanup when step is stopped (e.g. executor got a shutdown)
    public virtual void OnStop(EventContext ctx) { }

    private string GetFriendlyName()
    {
        if (string.IsNullOrEmpty(displayName)) return name;
        return displayName;
    }

    public override string ToString()
    {
        return $"{GetType().Name} ({GetFriendlyName()})";
    }
}
