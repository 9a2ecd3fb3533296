/*
 * Starts the assigned cutscene and polls isActive every frame until it clears. It then holds
 * waitAfter seconds of real time, which Time.timeScale does not slow.
 */
using UnityEngine;

[AddComponentMenu("Events/Actions/CutsceneAction")]
public class CutsceneAction : EventActionComponent
{
    [SerializeField] private CutsceneManager cutscene;
    [SerializeField] private float waitAfter = 3f;

    public override bool CanBeInterrupted => true;

    public override System.Collections.IEnumerator Execute(EventContext ctx)
    {
        cutscene.StartCutscene();
        while (cutscene.isActive)
        {
            yield return null;
        }
        yield return new WaitForSecondsRealtime(waitAfter);
    }
}
