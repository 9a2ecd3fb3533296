using UnityEngine;

/// <summary>
/// The player's interaction side; MovementController locks it together with movement.
/// </summary>
public class PlayerInteractor : MonoBehaviour
{
    private bool isLocked;

    /// <summary>
    /// True while the player may not interact.
    /// </summary>
    public bool IsLocked => isLocked;

    /// <summary>
    /// Records whether the player may interact.
    /// </summary>
    public void SetLocked(bool locked)
    {
        isLocked = locked;
    }
}
