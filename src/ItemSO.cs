using UnityEngine;

/// <summary>
/// An item the player can carry, buy and sell.
/// </summary>
[CreateAssetMenu(menuName = "Data/Item", fileName = "NewItem")]
public class ItemSO : ScriptableObject
{
    [Header("Identity")]
    public string displayName;
    public Sprite icon;

    [Header("Prices")]
    [Tooltip("What a shop asks for one of these")]
    public int buyPrice;
    [Tooltip("What a shop pays for one of these")]
    public int sellPrice;

    [Header("Stacking")]
    [Tooltip("How many fit in one inventory slot")]
    public int maxStack = 99;
}
