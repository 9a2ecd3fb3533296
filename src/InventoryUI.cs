using UnityEngine;

/// <summary>
/// The inventory panel: remembers which slot the player picked.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    /// <summary>
    /// -1 until the player picks a slot.
    /// </summary>
    public int SelectedSlotIndex { get; private set; } = -1;

    /// <summary>
    /// Called by the slot buttons with their slot index.
    /// </summary>
    public void SelectSlot(int index)
    {
        SelectedSlotIndex = index;
    }
}
