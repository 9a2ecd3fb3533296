/*
 * Looks up crop assets by string id through a dictionary rebuilt from the crops array whenever the
 * asset is enabled or edited, or lazily by GetById; seed lookups scan the array instead.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/CropDB", fileName = "CropDB")]
public class CropDB : ScriptableObject
{
    public CropSO[] crops;

    private Dictionary<string, CropSO> _map;

    private void OnEnable()
    {
        BuildMap();
    }

    private void OnValidate()
    {
        BuildMap(); // обновляем при изменении в инспекторе (editor only)
    }

    private void BuildMap()
    {
        _map = new Dictionary<string, CropSO>();

        if (crops == null) return;
        foreach (var c in crops)
        {
            if (c == null) continue;
            if (string.IsNullOrEmpty(c.cropId))
            {
                Debug.LogWarning($"CropDB: Crop '{c.name}' has empty cropId. It's recommended to set unique ids.");
                continue;
            }

            // The first crop with an id wins and later duplicates only log, so with A and B both
            // "wheat", GetById("wheat") returns A.
            if (!_map.ContainsKey(c.cropId))
                _map[c.cropId] = c;
            else
                Debug.LogWarning($"CropDB: duplicate cropId '{c.cropId}'.");
        }
    }

    public CropSO GetById(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        if (_map == null) BuildMap();
        _map.TryGetValue(id, out var crop);
        return crop;
    }

    public CropSO FindBySeed(ItemSO seed)
    {
        if (seed == null) return null;
        if (crops == null) return null;

        foreach (var c in crops)
        {
            if (c == null) continue;
            // Compared by reference, so the first crop in array order that uses this exact seed
            // asset is returned.
            if (c.seedItem == seed) return c;
        }
        return null;
    }

    /// <summary>
    /// Counts array slots, including null entries and crops the map skipped.
    /// </summary>
    public int Count => crops != null ? crops.Length : 0;
}
