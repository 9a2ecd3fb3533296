/*
 * Holds an event until AddCount calls have raised the counter to needCount, then waits waitAfter
 * unscaled seconds. Execute does not reset the counter, so a later run starts from the accumulated
 * total.
 */
using UnityEngine;

[AddComponentMenu("Events/Actions/CountWaitAction")]
public class CountWaitAction : EventActionComponent
{
    [SerializeField] private int needCount = 5;  
    [SerializeField] private float waitAfter = 1f;

    private int count;

    public void AddCount(int add)
    {
        count += add;
    }

    public override System.Collections.IEnumerator Execute(EventContext ctx)
    {
        while (count < needCount)
        {
            yield return null;
        }
        yield return new WaitForSecondsRealtime(waitAfter);
    }
}
