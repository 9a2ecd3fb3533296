using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A dialogue speaker: name, font, text colour and avatars by emotion.
/// </summary>
[CreateAssetMenu(fileName = "Character", menuName = "Dialogue/Character")]
public class CharacterSO : ScriptableObject
{
    [Header("Identity")]
    public string characterName;

    [Header("Text style")]
    [Tooltip("Font of this speaker's lines; null keeps the text's current font")]
    public TMP_FontAsset font;
    public Color textColor = Color.white;

    [Header("Avatars")]
    [Tooltip("Avatar sprite per emotion key (matched with DialogueSO.Replica.avatarEmotion)")]
    public List<AvatarEntry> avatars = new List<AvatarEntry>();

    [Serializable]
    public class AvatarEntry
    {
        public string emotion;
        public Sprite sprite;
    }

    /// <summary>
    /// The sprite of the first entry with this emotion, or null when there is none.
    /// </summary>
    public Sprite GetAvatar(string emotion)
    {
        foreach (var entry in avatars)
        {
            if (entry != null && entry.emotion == emotion)
                return entry.sprite;
        }
        return null;
    }
}
