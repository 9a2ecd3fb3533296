using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs EventSequences: GlobalEventBus.Invoke(sequenceId, initiator) or StartSequence starts one,
/// CancelSequence cancels it. The steps run one after another as coroutines on this object.
/// </summary>
public class EventManager : MonoBehaviour
{
    [Header("Steps")]
    [Tooltip("Seconds after which an interruptible step is stopped and the next one runs (0 = none)")]
    [SerializeField] private float stepTimeout;

    private readonly List<EventContext> running = new List<EventContext>();
    private readonly List<(string id, Action<object> handler)> subscriptions = new List<(string, Action<object>)>();

    private void OnEnable()
    {
        foreach (EventSequence sequence in FindObjectsByType<EventSequence>(FindObjectsSortMode.None))
        {
            EventSequence target = sequence;
            Action<object> handler = payload => StartSequence(target, payload as GameObject);
            GlobalEventBus.Subscribe(target.sequenceId, handler);
            subscriptions.Add((target.sequenceId, handler));
        }
    }

    private void OnDisable()
    {
        foreach (var (id, handler) in subscriptions) GlobalEventBus.Unsubscribe(id, handler);
        subscriptions.Clear();
    }

    public void StartSequence(EventSequence sequence, GameObject initiator)
    {
        var ctx = new EventContext
        {
            initiator = initiator,
            manager = this,
            sequence = sequence,
            blackboard = new EventBlackboard(),
            mainCamera = Camera.main
        };
        StartCoroutine(Run(ctx));
    }

    /// <summary>
    /// Cancels every run of the sequence: its running step gets a frame to end, is then stopped,
    /// and no later step runs.
    /// </summary>
    public void CancelSequence(EventSequence sequence)
    {
        foreach (EventContext ctx in running)
        {
            if (ctx.sequence == sequence) ctx.cancelRequested = true;
        }
    }

    private IEnumerator Run(EventContext ctx)
    {
        running.Add(ctx);
        MovementController movement = ctx.sequence.lockPlayerDuring ? ctx.Movement : null;
        foreach (EventActionComponent action in ctx.sequence.GetActionsInOrder())
        {
            if (ctx.cancelRequested) break;
            // Locked again before each step, since a dialogue's HidePanel or OpenShopAction releases it.
            if (movement != null) movement.LockMovement(true);

            bool done = false;
            bool cancelSeen = false;
            Coroutine step = StartCoroutine(RunStep(action.Execute(ctx), () => done = true));
            for (float elapsed = 0f; !done; elapsed += Time.deltaTime)
            {
                bool timedOut = stepTimeout > 0f && elapsed >= stepTimeout && action.CanBeInterrupted;
                if (cancelSeen || timedOut)
                {
                    if (action.CanBeInterrupted) action.OnStop(ctx);
                    StopCoroutine(step);
                    break;
                }
                // A cancelled step gets one frame to end itself, as a ParallelAction stops its
                // children, before it is stopped.
                cancelSeen = ctx.cancelRequested;
                yield return null;
            }
        }
        if (movement != null) movement.LockMovement(false);
        running.Remove(ctx);
    }

    /// <summary>
    /// Drives the step itself, so StopCoroutine on this coroutine stops the step too.
    /// </summary>
    private IEnumerator RunStep(IEnumerator routine, Action onDone)
    {
        while (routine.MoveNext()) yield return routine.Current;
        onDone();
    }
}
