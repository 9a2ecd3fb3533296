using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a cutscene of a set length; isActive is true while it runs.
/// </summary>
public class CutsceneManager : MonoBehaviour
{
    [Header("Cutscene")]
    [Tooltip("Length of the cutscene in seconds")]
    [SerializeField] private float length = 3f;

    public bool isActive { get; private set; }

    public void StartCutscene()
    {
        isActive = true;
        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        for (float t = 0f; t < length; t += Time.deltaTime)
        {
            yield return null;
        }
        isActive = false;
    }
}
