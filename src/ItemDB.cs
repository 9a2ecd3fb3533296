using UnityEngine;

/// <summary>
/// Item database asset. FarmManager.Import takes it and passes it on to each FarmTile.
/// </summary>
[CreateAssetMenu(menuName = "Data/ItemDB", fileName = "ItemDB")]
public class ItemDB : ScriptableObject
{
}
