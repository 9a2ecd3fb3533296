/*
 * Holds the tuning data for one crop type as an editor-created asset: identity, seed and harvest
 * items, per-stage sprites with matching durations, and growth flags; StageCount reads the sprite
 * array only.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Farming/Crop", fileName = "NewCrop")]
public class CropSO : ScriptableObject
{
    [Header("Identity")]
    public string cropId;
    public string displayName;

    [Header("Seed / Harvest")]
    public ItemSO seedItem;
    public ItemSO harvestItem;
    public int harvestCount = 1;

    [Header("Growth stages")]
    [Tooltip("Спррайты/визуалы для каждой стадии. Индекс 0 соответствует посаженному (первый визу).")]
    public Sprite[] stageSprites;
    /// <summary>
    /// Meant to line up index by index with stageSprites; the pairing is not enforced, only warned
    /// about in OnValidate.
    /// </summary>
    [Tooltip("Seconds for each stage to advance. length == stageSprites.Length (recommended).")]
    public float[] stageDurations;

    [Header("Behaviour")]
    [Tooltip("Если true — растение требует полива для роста; иначе растёт без полива.")]
    public bool requiresWaterToGrow = true;
    [Tooltip("Если true — растение можно срывать многократно (re-harvestable)")]
    public bool multiHarvest = false;
    [Tooltip("Если multiHarvest==true, сколько сборов даст (на каждую порцию)")]
    public int timesToHarvest = 1;

    // helper
    public int StageCount => stageSprites != null ? stageSprites.Length : 0;

    /// <summary>
    /// Runs in the editor; a null array on either side skips the check, so 4 sprites and 3
    /// durations warn, but 4 sprites and a null duration array do not.
    /// </summary>
    private void OnValidate()
    {
        // простая sanity-проверка
        if (stageSprites != null && stageDurations != null && stageSprites.Length != stageDurations.Length)
        {
            Debug.LogWarning($"{name}: stageSprites.Length != stageDurations.Length — проверь настройки.");
        }
    }
}
