/*
 * Plays one dialogue replica at a time on a CanvasGroup panel. PlayReplicaCoroutine fills in the
 * name, colors and avatar, types the text through TypeTextCoroutine, then waits for the player or
 * a delay before firing the replica's finish event. The coroutines share state through
 * _typingFinished, _lastFullText, _nextBtn and IsCancelled. A skip or button click ends typing
 * through StopTypingImmediate, and HidePanel sets IsCancelled, which ends every wait loop on its
 * next check. Showing and hiding the panel also locks and unlocks the first MovementController
 * found in the scene.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class DialogueVisualizer : MonoBehaviour
{
    [Header("UI Components")]
    public CanvasGroup dialoguePanel;
    public TMP_Text nameText;
    public TMP_Text dialogueText;
    public Image avatarImage;
    [Tooltip("Optional CanvasGroup used to fade avatar in/out. If null, one will be added at runtime on avatarImage.")]
    public CanvasGroup avatarCanvasGroup;
    public SoundPlayer soundP;

    [Header("Typing / Input")]
    [Tooltip("Chars per second used when replica.charsPerSecond <= 0")]
    public float defaultCharsPerSecond = 45f;
    public KeyCode skipKey = KeyCode.Space;
    public KeyCode nextKey = KeyCode.E;
    public bool canSkipTyping = true;

    /// <summary>
    /// Handle of the running TypeTextCoroutine, nulled when typing ends so StopTypingImmediate only
    /// stops a live routine.
    /// </summary>
    private Coroutine typingRoutine;
    private Coroutine avatarFadeRoutine;
    /// <summary>
    /// Written before typing starts so that a skip can put the whole line on screen at once.
    /// </summary>
    private string _lastFullText = string.Empty;
    /// <summary>
    /// Set by HandleButtonClick only after typing is done. Only the waitForPlayer loop reads it,
    /// and it is cleared at the end of every replica.
    /// </summary>
    private bool _nextBtn = false;
    private bool _typingFinished = false;

    /// <summary>
    /// Cleared by ShowPanel and set by HidePanel. Every loop in this class checks it, so hiding the
    /// panel ends typing, fades and waits.
    /// </summary>
    public bool IsCancelled { get; private set; } = false;

    /// <summary>
    /// Makes sure the avatar has a CanvasGroup to fade, adding one if needed. It then hides the
    /// panel through HideImmediate, which leaves the movement lock alone.
    /// </summary>
    void Awake()
    {
        if (dialoguePanel == null)
        {
            dialoguePanel = GetComponent<CanvasGroup>();
        }

        if (avatarImage != null && avatarCanvasGroup == null)
        {
            avatarCanvasGroup = avatarImage.GetComponent<CanvasGroup>();
            if (avatarCanvasGroup == null)
            {
                avatarCanvasGroup = avatarImage.gameObject.AddComponent<CanvasGroup>();
            }
        }

        HideImmediate();
    }

    public void ShowPanel()
    {
        // Reset first so that a replica played after HidePanel is not ended at once by the old
        // cancellation.
        IsCancelled = false;
        // The lock is applied only when a panel exists. It targets whatever MovementController
        // FindFirstObjectByType returns first, not the initiator.
        if (dialoguePanel != null)
        {
            //Lock movement
            FindFirstObjectByType<MovementController>().LockMovement(true);
            
            dialoguePanel.alpha = 1f;
            dialoguePanel.interactable = true;
            dialoguePanel.blocksRaycasts = true;
            if (!dialoguePanel.gameObject.activeSelf)
            {
                dialoguePanel.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Finishes the text and plays the typing sound through StopTypingImmediate, then raises
    /// IsCancelled so running replicas and fades exit. Unlike HideImmediate, it also unlocks
    /// movement.
    /// </summary>
    public void HidePanel()
    {
        StopTypingImmediate();
        IsCancelled = true;

        if (dialoguePanel != null)
        {
            //Unlock movement
            FindFirstObjectByType<MovementController>().LockMovement(false);
            
            dialoguePanel.alpha = 0f;
            dialoguePanel.interactable = false;
            dialoguePanel.blocksRaycasts = false;
            if (dialoguePanel.gameObject.activeSelf)
            {
                dialoguePanel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the panel without touching IsCancelled or the movement lock. The shown code calls it
    /// only from Awake.
    /// </summary>
    private void HideImmediate()
    {
        if (dialoguePanel != null)
        {
            dialoguePanel.alpha = 0f;
            dialoguePanel.interactable = false;
            dialoguePanel.blocksRaycasts = false;
            if (dialoguePanel.gameObject.activeSelf)
            {
                dialoguePanel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs one replica to completion, so a caller yields on it once per replica to play a dialogue
    /// in order. Whichever way the waits end (advance, delay or cancel), the finish event fires and
    /// _nextBtn is cleared.
    /// </summary>
    public IEnumerator PlayReplicaCoroutine(DialogueSO.Replica replica, GameObject initiator)
    {
        if (replica == null) yield break;

        ShowPanel();

        if (replica.speaker != null)
        {
            nameText.text = replica.speaker.characterName ?? string.Empty;
            if (replica.speaker.font != null)
                dialogueText.font = replica.speaker.font;
            dialogueText.color = replica.speaker.textColor;
            nameText.color = replica.speaker.textColor;
        }
        else
        {
            nameText.text = string.Empty;
        }

        // A null speaker or a null result from GetAvatar disables the image on the next lines.
        var avatarSprite = replica.speaker != null ? replica.speaker.GetAvatar(replica.avatarEmotion) : null;
        if (avatarImage != null)
        {
            avatarImage.sprite = avatarSprite;
            avatarImage.enabled = avatarSprite != null;

            // Repeats Awake's setup for an avatarImage that was assigned after Awake ran.
            if (avatarCanvasGroup == null && avatarImage != null)
            {
                avatarCanvasGroup = avatarImage.GetComponent<CanvasGroup>();
                if (avatarCanvasGroup == null)
                {
                    avatarCanvasGroup = avatarImage.gameObject.AddComponent<CanvasGroup>();
                }
            }

            if (avatarCanvasGroup != null)
            {
                // A fade still running from the last replica would overwrite this one's alpha.
                if (avatarFadeRoutine != null) StopCoroutine(avatarFadeRoutine);
                if (replica.avatarAnimation == DialogueSO.AvatarAnimType.FadeIn)
                {
                    avatarCanvasGroup.alpha = 0f;
                    avatarFadeRoutine = StartCoroutine(FadeCanvas(avatarCanvasGroup, 0f, 1f, 0.18f));
                }
                else
                {
                    avatarCanvasGroup.alpha = 1f;
                }
            }
        }

        // For example, a replica speed of 12 is used as is, while 0 or -1 falls back to
        // defaultCharsPerSecond (45 by default).
        float cps = replica.charsPerSecond > 0f ? replica.charsPerSecond : defaultCharsPerSecond;
        _typingFinished = false;
        _lastFullText = replica.text ?? string.Empty;
        typingRoutine = StartCoroutine(TypeTextCoroutine(_lastFullText, cps));

        // Ends when typing completes, the panel is hidden, or the skip key is pressed. A skip
        // shows the full text at once.
        while (!IsCancelled && !_typingFinished)
        {
            if (canSkipTyping && Input.GetKeyDown(skipKey))
            {
                StopTypingImmediate();
                break;
            }
            yield return null;
        }

        // The fade-out starts from the current alpha and runs alongside the wait below.
        if (replica.avatarAnimation == DialogueSO.AvatarAnimType.FadeOut && avatarCanvasGroup != null)
        {
            avatarFadeRoutine = StartCoroutine(FadeCanvas(avatarCanvasGroup, avatarCanvasGroup.alpha, 0f, 0.18f));
        }

        // Has no timeout. Only nextKey, the UI button or HidePanel end this wait.
        if (replica.waitForPlayer)
        {
            while (!IsCancelled)
            {
                if (Input.GetKeyDown(nextKey) || _nextBtn)
                {
                    break;
                }
                yield return null;
            }
        }
        else
        {
            // Counts postDelay in scaled time, so a postDelay of 0 skips the loop. Here only
            // nextKey ends the wait early; the button flag is not read.
            float t = 0f;
            while (t < replica.postDelay && !IsCancelled)
            {
                t += Time.deltaTime;
                if (Input.GetKeyDown(nextKey))
                {
                    break;
                }
                yield return null;
            }
        }
        
        GlobalEventBus.Invoke(replica.onFinishEvent);
        _nextBtn = false;
    }

    /// <summary>
    /// Appends one character, then waits until delay seconds have passed. Because each wait spans
    /// at least one frame, speed is capped by the frame rate: at 60 fps, 100 cps still types about
    /// 60 characters a second. Mathf.Max keeps the delay at most 1 s.
    /// </summary>
    private IEnumerator TypeTextCoroutine(string fullText, float charsPerSecond)
    {
        dialogueText.text = string.Empty;

        if (string.IsNullOrEmpty(fullText))
        {
            _typingFinished = true;
            typingRoutine = null;
            yield break;
        }

        float delay = 1f / Mathf.Max(1f, charsPerSecond);
        int len = fullText.Length;

        for (int i = 0; i < len && !IsCancelled; i++)
        {
            dialogueText.text += fullText[i];
            float t = 0f;
            while (t < delay && !IsCancelled)
            {
                t += Time.deltaTime;
                yield return null;
            }
        }

        // The full text is written even when cancellation cut the loop short.
        dialogueText.text = fullText;
        _typingFinished = true;
        typingRoutine = null;
    }

    /// <summary>
    /// Plays the sound on every call, including calls from HidePanel after typing has already
    /// finished.
    /// </summary>
    public void StopTypingImmediate()
    {
        if (typingRoutine != null)
        {
            StopCoroutine(typingRoutine);
        }
        soundP.PlaySound();
        typingRoutine = null;
        dialogueText.text = _lastFullText;
        _typingFinished = true;
    }

    /// <summary>
    /// The first click completes the typing. A click after that advances through _nextBtn.
    /// </summary>
    public void HandleButtonClick()
    {
        if (!_typingFinished)
        {
            StopTypingImmediate();
        }
        else
        {
            _nextBtn = true;
        }
    }

    /// <summary>
    /// Eases alpha with SmoothStep. Cancellation stops the easing, but alpha still snaps to the
    /// target at the end.
    /// </summary>
    private IEnumerator FadeCanvas(CanvasGroup cg, float from, float to, float dur)
    {
        if (cg == null) yield break;
        float t = 0f;
        cg.alpha = from;
        while (t < dur && !IsCancelled)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t / dur));
            yield return null;
        }
        cg.alpha = to;
    }
}
