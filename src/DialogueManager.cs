using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Компактный DialogueManager: только логика проигрывания диалогов.
/// Визуализация вынесена в отдельный компонент `DialogueVisualizer` (на сцене).
///
/// Поведенческие гарантии:
/// - Singleton (Instance) остаётся DialogueManager;
/// - события OnDialogueStarted / OnDialogueComplete;
/// - PlayDialogue(dialogue) и PlayDialogue(dialogue, initiator);
/// - IsPlaying(), StopDialogue() и свойство CurrentDialogue;
/// - HandleClick() остаётся методом-заглушкой (визуал обрабатывает клики).
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public static DialogueManager Instance { get; private set; }

    [Header("Visualizer (scene)")]
    [Tooltip("Сценный компонент, который управляет UI отображением")]
    public DialogueVisualizer visualizer;

    // Текущее состояние
    public DialogueSO CurrentDialogue { get; private set; }
    private Coroutine runningCoroutine = null;

    [Header("Queueing")]
    [Tooltip("Если true — новые диалоги ставятся в очередь; если false — текущий диалог прерывается")]
    public bool queueDialogues = true;

    private Queue<DialogueSO> queue = new Queue<DialogueSO>();

    // События
    public event System.Action<DialogueSO, GameObject> OnDialogueStarted;
    public event System.Action<DialogueSO> OnDialogueComplete;

    private void Awake()
    {
        // A second manager destroys its whole GameObject, and the first instance stays in use.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void PlayDialogue(DialogueSO dialogue)
    {
        PlayDialogue(dialogue, null);
    }

    public void PlayDialogue(DialogueSO dialogue, GameObject initiator)
    {
        if (dialogue == null)
            return;

        // Если уже идет и нужно ставить в очередь — добавляем
        if (IsPlaying())
        {
            if (queueDialogues)
            {
                queue.Enqueue(dialogue);
                return;
            }

            // Прерываем текущий диалог
            StopDialogue();
        }

        CurrentDialogue = dialogue;
        // Raised before the coroutine starts, so listeners run before the panel is shown.
        OnDialogueStarted?.Invoke(dialogue, initiator);
        // Запуск корутину проигрывания
        Coroutine routine = StartCoroutine(RunDialogue(dialogue, initiator));
        // A dialogue that ended before its first yield has already cleared CurrentDialogue, and
        // its finished handle is not kept.
        if (CurrentDialogue == dialogue) runningCoroutine = routine;
    }

    private IEnumerator RunDialogue(DialogueSO dialogue, GameObject initiator)
    {
        // Если визуализатор не назначен — выводим предупреждение и выходим
        if (visualizer == null)
        {
            Debug.LogWarning("DialogueManager: visualizer not assigned");
            EndCurrentDialogue();
            yield break;
        }

        // Показать панель и пройти по всем репликам
        visualizer.ShowPanel();

        foreach (var replica in dialogue.replicas)
        {
            if (visualizer.IsCancelled)
                break;

            yield return visualizer.PlayReplicaCoroutine(replica, initiator);

            // Checked again after the replica, so a cancel during it skips every remaining
            // replica.
            if (visualizer.IsCancelled)
                break;
        }

        visualizer.HidePanel();

        // Cleared before the completion event so IsPlaying() is already false. A listener that
        // calls PlayDialogue from OnDialogueComplete then starts at once instead of being queued,
        // and the dequeued dialogue below also starts instead of going back into the queue.
        runningCoroutine = null;

        // После проигрывания диалога отправляем сигнал завершения
        EndCurrentDialogue();

        // Если в очереди есть следующий диалог — запустить его
        if (queue.Count > 0)
        {
            DialogueSO next = queue.Dequeue();
            // Queued dialogues start with a null initiator, because only the dialogue itself is
            // stored in the queue.
            PlayDialogue(next);
        }
    }

    public bool IsPlaying()
    {
        return runningCoroutine != null;
    }

    // Явная отметка о завершении текущего диалога.
    // Очищаем CurrentDialogue и генерируем OnDialogueComplete.
    protected void EndCurrentDialogue()
    {
        // The dialogue is kept before clearing, so handlers receive the finished dialogue while
        // CurrentDialogue already reads null.
        var finished = CurrentDialogue;
        CurrentDialogue = null;
        OnDialogueComplete?.Invoke(finished);
    }

    /// <summary>
    /// Stopping raises no OnDialogueComplete and drops every queued dialogue. When a new dialogue
    /// replaces the current one, listeners see only OnDialogueStarted for the new one.
    /// </summary>
    public void StopDialogue()
    {
        CurrentDialogue = null;
        if (runningCoroutine != null)
        {
            StopCoroutine(runningCoroutine);
        }
        runningCoroutine = null;
        queue.Clear();
        if (visualizer != null)
        {
            visualizer.HidePanel();
        }
    }

    public void HandleClick()
    {
        // Клики обрабатываются визуализатором (пропуск/перемотка).
    }
}
