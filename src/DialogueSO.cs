/*
 * Asset holding an ordered list of replicas. Each replica pairs a speaker and text with the
 * display settings that DialogueVisualizer.PlayReplicaCoroutine reads for that one line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Dialogue", menuName = "Dialogue/Dialogue")]
public class DialogueSO : ScriptableObject
{
    [Header("Dialogue content")]
    public List<Replica> replicas = new List<Replica>();

    [Serializable]
    public class Replica
    {
        [Header("Who")]
        public CharacterSO speaker;
        
        [Header("Текст реплики")]
        [TextArea(2, 6)]
        public string text;
        
        [Header("Тип анимации аватара")]
        public AvatarAnimType avatarAnimation;
        
        [Tooltip("Доп. задержка (сек.) после завершения печати; 0 — без задержки")]
        public float postDelay;
        
        [Tooltip("Ключ-название для эмоции аватара (мэтчится с CharacterSO.AvatarEntry.emotion)")]
        public string avatarEmotion = "neutral";

        /// <summary>
        /// DialogueVisualizer substitutes its own defaultCharsPerSecond when this is zero or less.
        /// </summary>
        [Tooltip("Символ в сек. Если <=0, то использует 10f")]
        public float charsPerSecond = 10f;

        [Header("Контроль вывода")]
        [Tooltip("Если true — после печати будет ждать нажатия игрока (или autoAdvanceDisabled)")]
        public bool waitForPlayer = true;
        
        /// <summary>
        /// Passed as-is to GlobalEventBus.Invoke once the replica finishes, whether it was advanced
        /// or cancelled.
        /// </summary>
        [Tooltip("Опциональное событие, которое срабатывает при завершении реплики. Связано с GlobalEventBus")]
        public string onFinishEvent = "";
    }
    
    [Serializable]
    public enum AvatarAnimType
    {
        Base,
        FadeIn,
        FadeOut
    }
}
