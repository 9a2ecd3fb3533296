using UnityEngine;

/// <summary>
/// Marks the character's animator link; CharacterFacade looks it up.
/// </summary>
public class AnimatorBridge : MonoBehaviour
{
}
