using UnityEngine;

/// <summary>
/// One inventory slot: an item and how many of it.
/// </summary>
[System.Serializable]
public class InventorySlot
{
    public ItemSO item;
    public int count;

    public bool IsEmpty => item == null || count <= 0;
}
