using UnityEngine;

/// <summary>
/// The player's gold.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    [Header("Wallet")]
    [Tooltip("Gold the player has")]
    [SerializeField] private int gold;

    public int Gold => gold;

    /// <summary>
    /// Spends amount and returns true only when there is enough gold.
    /// </summary>
    public bool TrySpend(int amount)
    {
        if (gold < amount) return false;
        gold -= amount;
        return true;
    }

    public void AddGold(int amount)
    {
        gold += amount;
    }
}
