/*
 * Plays one DialogueSO through the DialogueManager singleton and, if asked, waits until that
 * dialogue reports completion. The start and complete listeners are kept in fields so the same
 * delegates can be removed at the end of Execute or from OnStop, which ParallelAction calls on
 * cancel. The wait also ends when the manager goes idle, on cancel, or on timeout.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Запускает диалог через DialogueManager и (опционально) ждёт его завершения.
/// </summary>
[AddComponentMenu("Events/Actions/StartDialogueAction")]
public class StartDialogueAction : EventActionComponent
{
    [Header("Dialogue")]
    public DialogueSO dialogue;

    [Header("Initiator")]
    [Tooltip("Если не задан — будет использован ctx.initiator (если есть)")]
    public GameObject initiator;

    [Header("Behaviour")]
    [Tooltip("Если true — после вызова PlayDialogue будет ждать завершения именно этого диалога")]
    public bool waitForCompletion = true;
    [Tooltip("Если true — при отмене (ctx.cancelRequested / OnStop) будет принудительно остановлен диалог")]
    public bool stopOnCancel = true;
    [Tooltip("Если true и в момент запуска уже идёт другой диалог — вызовется StopDialogue() перед запуском")]
    public bool interruptExistingDialogue;
    [Tooltip("Максимальное время ожидания (сек). 0 = без таймаута")]
    public float timeoutSeconds;

    private DialogueManager _dm;
    private bool _started;
    private bool _completed;
    private Action<DialogueSO, GameObject> _onStarted;
    private Action<DialogueSO> _onCompleted;

    public override bool CanBeInterrupted => true;

    public override IEnumerator Execute(EventContext ctx)
    {
        if (dialogue == null)
        {
            Debug.LogWarning($"StartDialogueAction on '{gameObject.name}': dialogue not assigned.");
            yield break;
        }

        _dm = DialogueManager.Instance;
        if (_dm == null)
        {
            Debug.LogError("StartDialogueAction: DialogueManager.Instance is null. Cannot play dialogue.");
            yield break;
        }

        // The inspector field takes priority over the context initiator; with neither set, null is
        // passed.
        GameObject who = initiator != null ? initiator : ctx?.initiator;

        if (interruptExistingDialogue && _dm.IsPlaying())
            _dm.StopDialogue();

        // Reset so a repeated run of the same component does not see flags left by the previous
        // one.
        _started = false;
        _completed = false;

        // Events are filtered by reference, so another dialogue finishing meanwhile does not end
        // this wait.
        _onStarted = (dlg, go) =>
        {
            if (dlg == dialogue) _started = true;
        };
        _onCompleted = dlg =>
        {
            if (dlg == dialogue) _completed = true;
        };

        try
        {
            // Subscribing before PlayDialogue catches a completion raised during that call.
            _dm.OnDialogueStarted += _onStarted;
            _dm.OnDialogueComplete += _onCompleted;
        }
        catch (Exception) { }

        _dm.PlayDialogue(dialogue, who);

        if (!waitForCompletion)
        {
            TryUnsubscribe();
            yield break;
        }

        float timer = 0f;
        while (!_completed)
        {
            try
            {
                DialogueSO current = _dm.CurrentDialogue;
                // Ends the wait when the manager is idle with no current dialogue, so the loop
                // still finishes if no matching completion event arrives after playback stops.
                if (!_dm.IsPlaying() && current == null) break;
            }
            catch (Exception) { }

            if (ctx != null && ctx.cancelRequested)
            {
                if (stopOnCancel && _dm.IsPlaying())
                    _dm.StopDialogue();
                break;
            }

            // A timeout of 0 or below never expires; otherwise frame times add up, so 2 seconds at
            // 0.5-second frames ends on the fourth frame.
            if (timeoutSeconds > 0f)
            {
                timer += Time.deltaTime;
                if (timer >= timeoutSeconds)
                {
                    Debug.LogWarning($"StartDialogueAction: timeout waiting for dialogue '{dialogue.name}'.");
                    break;
                }
            }

            yield return null;
        }

        TryUnsubscribe();
    }

    public override void OnStop(EventContext ctx)
    {
        if (stopOnCancel && _dm != null && _dm.IsPlaying())
        {
            try { _dm.StopDialogue(); } catch { }
        }
        TryUnsubscribe();
        base.OnStop(ctx);
    }

    /// <summary>
    /// Clearing the fields means a second call, such as OnStop after Execute has finished, removes
    /// nothing further.
    /// </summary>
    private void TryUnsubscribe()
    {
        if (_dm == null) return;
        try
        {
            if (_onStarted != null) _dm.OnDialogueStarted -= _onStarted;
        }
        catch { }
        try
        {
            if (_onCompleted != null) _dm.OnDialogueComplete -= _onCompleted;
        }
        catch { }
        _onStarted = null;
        _onCompleted = null;
    }
}
