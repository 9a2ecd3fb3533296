/*
 * Picks one direct child action at random, runs it through the inherited RunAction on the manager,
 * and waits each frame until its completion callback fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Выбирает одно случайное действие среди дочерних объектов и ждёт его завершения.
/// </summary>
public class RandomAction : ParallelAction
{
    public override IEnumerator Execute(EventContext ctx)
    {
        List<EventActionComponent> children = GetChildActions();
        if (children.Count == 0) yield break;

        bool[] completed = new bool[children.Count];

        // The integer overload excludes the maximum, so three children give index 0, 1 or 2.
        int index = Random.Range(0, children.Count);
        EventActionComponent act = children[index];
        if (act == null) completed[index] = true;

        ctx.manager.StartCoroutine(RunAction(act, ctx, () => completed[index] = true));

        while (!completed[index])
            yield return null;
    }
}
