using UnityEngine;

/// <summary>
/// The player's items: a fixed number of slots, each a stack of one item up to its maxStack.
/// </summary>
public class PlayerInventory : MonoBehaviour
{
    [Header("Slots")]
    [Tooltip("How many slots the inventory has")]
    [SerializeField] private int slotCount = 20;

    private InventorySlot[] slots;

    public int SlotCount => slots.Length;

    private void Awake()
    {
        slots = new InventorySlot[slotCount];
        for (int i = 0; i < slots.Length; i++) slots[i] = new InventorySlot();
    }

    /// <summary>
    /// The slot at index, or null out of range.
    /// </summary>
    public InventorySlot GetSlot(int index)
    {
        if (index < 0 || index >= slots.Length) return null;
        return slots[index];
    }

    /// <summary>
    /// Tops up the item's stacks, then fills empty slots. Returns how many did not fit.
    /// </summary>
    public int AddItem(ItemSO item, int amount)
    {
        int left = amount;

        foreach (var slot in slots)
        {
            if (left <= 0) break;
            if (slot.IsEmpty || slot.item != item) continue;
            int add = Mathf.Min(left, item.maxStack - slot.count);
            if (add <= 0) continue;
            slot.count += add;
            left -= add;
        }

        foreach (var slot in slots)
        {
            if (left <= 0) break;
            if (!slot.IsEmpty) continue;
            int add = Mathf.Min(left, item.maxStack);
            slot.item = item;
            slot.count = add;
            left -= add;
        }

        return left;
    }

    /// <summary>
    /// The first slot holding the item (any item when item is null), or -1.
    /// </summary>
    public int FindSlotWithItem(ItemSO item)
    {
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].IsEmpty) continue;
            if (item == null || slots[i].item == item) return i;
        }
        return -1;
    }

    /// <summary>
    /// Takes up to amount from the slot and returns how many it took; the slot is emptied at 0.
    /// </summary>
    public int RemoveFromSlot(int index, int amount)
    {
        var slot = GetSlot(index);
        if (slot == null || slot.IsEmpty) return 0;

        int removed = Mathf.Min(amount, slot.count);
        slot.count -= removed;
        if (slot.count <= 0)
        {
            slot.item = null;
            slot.count = 0;
        }
        return removed;
    }
}
