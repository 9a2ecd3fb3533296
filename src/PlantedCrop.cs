using System;
using UnityEngine;

/// <summary>
/// A crop growing on a FarmTile. FarmManager ticks it while it is registered; it moves through
/// the CropSO stages and shows the sprite of the current stage.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class PlantedCrop : MonoBehaviour
{
    [Header("Crop")]
    [Tooltip("What grows here.")]
    public CropSO crop;
    [Tooltip("The tile this crop grows on. Its soil tells FarmManager whether the crop is watered.")]
    public FarmTile hostTile;

    [Header("Growth")]
    [Tooltip("Current stage, an index into crop.stageSprites.")]
    public int stage;
    [Tooltip("Seconds spent in the current stage.")]
    public float timeInStage;

    private SpriteRenderer spriteRenderer;

    [Serializable]
    public class PlantedSave
    {
        public string cropId;
        public int stage;
        public float timeInStage;
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void OnEnable()
    {
        if (FarmManager.Instance != null) FarmManager.Instance.RegisterPlantedCrop(this);
    }

    /// <summary>
    /// Called when disabled and also before destruction, so a destroyed crop leaves the list too.
    /// </summary>
    private void OnDisable()
    {
        if (FarmManager.Instance != null) FarmManager.Instance.UnregisterPlantedCrop(this);
    }

    private void Start()
    {
        if (crop != null) ShowStage();
    }

    /// <summary>
    /// Grows by deltaTime (no growth when the crop needs water and is dry), passing as many
    /// stages as the time covers. At the last stage the crop leaves FarmManager's list.
    /// </summary>
    public void UpdateTick(float deltaTime, bool watered)
    {
        if (crop.requiresWaterToGrow && !watered) return;

        int lastStage = crop.StageCount - 1;
        timeInStage += deltaTime;
        while (stage < lastStage && timeInStage >= crop.stageDurations[stage])
        {
            timeInStage -= crop.stageDurations[stage];
            stage++;
        }
        ShowStage();

        if (stage >= lastStage) FarmManager.Instance.UnregisterPlantedCrop(this);
    }

    public PlantedSave ExportSave()
    {
        return new PlantedSave { cropId = crop.cropId, stage = stage, timeInStage = timeInStage };
    }

    /// <summary>
    /// Puts the crop at the saved stage and registers it again, since it may have left the list
    /// at its last stage.
    /// </summary>
    public void ImportSave(PlantedSave save, CropSO savedCrop)
    {
        crop = savedCrop;
        stage = save.stage;
        timeInStage = save.timeInStage;
        ShowStage();
        FarmManager.Instance.RegisterPlantedCrop(this);
    }

    private void ShowStage()
    {
        spriteRenderer.sprite = crop.stageSprites[stage];
    }
}
