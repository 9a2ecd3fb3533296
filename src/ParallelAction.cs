/*
 * Runs every action found on the direct children at once, each as its own coroutine on the event
 * manager, and waits frame by frame until every completion flag is set. RunAction steps a child's
 * enumerator by hand and calls its completion callback when the child ends, throws, or returns no
 * enumerator. A cancel calls OnStop on unfinished interruptible children and stops all started
 * coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Запускает все действия дочерних объектов одновременно и ждёт завершения всех.
/// </summary>
public class ParallelAction : EventActionComponent
{
    public override IEnumerator Execute(EventContext ctx)
    {
        List<EventActionComponent> children = GetChildActions();
        if (children.Count == 0) yield break;

        bool[] completed = new bool[children.Count];
        Coroutine[] coroutines = new Coroutine[children.Count];

        for (int i = 0; i < children.Count; i++)
        {
            // Copying i gives each callback its own index; capturing the loop variable would leave
            // every callback writing completed[children.Count].
            int index = i;
            EventActionComponent act = children[i];
            if (act == null)
            {
                completed[index] = true;
                continue;
            }
            // The coroutines run on the manager so they can be stopped through it on cancel. A child
            // cut short by a cancel is not counted done, so the loop below still stops it.
            coroutines[index] = ctx.manager.StartCoroutine(RunAction(act, ctx, () => completed[index] = !ctx.cancelRequested));
        }

        while (!AllCompleted(completed))
        {
            if (ctx.cancelRequested)
            {
                // останавливаем незавершённые действия, которые можно прервать
                for (int i = 0; i < children.Count; i++)
                {
                    // Only unfinished actions that allow interruption get OnStop, and exceptions
                    // are swallowed so one failure does not skip the others.
                    if (!completed[i] && children[i] != null && children[i].CanBeInterrupted)
                    {
                        try { children[i].OnStop(ctx); } catch { }
                    }
                }
                for (int i = 0; i < coroutines.Length; i++)
                {
                    if (coroutines[i] != null)
                    {
                        try { ctx.manager.StopCoroutine(coroutines[i]); } catch { }
                        coroutines[i] = null;
                    }
                }
                yield break;
            }
            yield return null;
        }
    }

    protected IEnumerator RunAction(EventActionComponent act, EventContext ctx, Action onComplete)
    {
        IEnumerator routine;
        try
        {
            // An iterator override does not run its body here, so this catch covers overrides that
            // throw before returning an enumerator.
            routine = act.Execute(ctx);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            onComplete?.Invoke();
            yield break;
        }

        if (routine == null)
        {
            onComplete?.Invoke();
            yield break;
        }

        try
        {
            // Forwarding each yielded value lets Unity honour waits such as WaitForSeconds inside
            // the child; stepping stops as soon as a cancel is seen.
            while (!ctx.cancelRequested && routine.MoveNext())
                yield return routine.Current;
        }
        finally
        {
            try { onComplete?.Invoke(); } catch { }
        }
    }

    protected List<EventActionComponent> GetChildActions()
    {
        List<EventActionComponent> list = new List<EventActionComponent>();
        for (int i = 0; i < transform.childCount; i++)
        {
            foreach (var a in transform.GetChild(i).GetComponents<EventActionComponent>())
                list.Add(a);
        }
        return list;
    }

    protected bool AllCompleted(bool[] arr)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            if (!arr[i]) return false;
        }
        return true;
    }
}
