using UnityEngine;

/// <summary>
/// A patch of soil. It stays watered for a while after ApplyWater and may hold a PlantedCrop.
/// </summary>
public class FarmTile : MonoBehaviour
{
    public enum SoilState { Dry, Watered }

    [Header("State")]
    public SoilState soilState = SoilState.Dry;
    [Tooltip("Seconds of water left; the soil dries when it reaches 0.")]
    public float waterTimer;
    [Tooltip("The crop growing on this tile, or none.")]
    public PlantedCrop plantedCrop;

    [Header("Water")]
    [Tooltip("Seconds the soil stays watered when ApplyWater gets no duration (0 or less), e.g. from rain.")]
    [SerializeField] private float defaultWaterDuration = 30f;

    private void Update()
    {
        if (soilState != SoilState.Watered) return;
        waterTimer -= Time.deltaTime;
        if (waterTimer <= 0f)
        {
            waterTimer = 0f;
            soilState = SoilState.Dry;
        }
    }

    /// <summary>
    /// Waters the soil for duration seconds, or for the default duration when it is 0 or less.
    /// </summary>
    public void ApplyWater(float duration)
    {
        soilState = SoilState.Watered;
        waterTimer = duration > 0f ? duration : defaultWaterDuration;
    }

    public FarmManager.FarmTileSave ExportSave()
    {
        return new FarmManager.FarmTileSave
        {
            position = transform.position,
            soilState = soilState,
            waterTimer = waterTimer,
            plantedSave = plantedCrop != null ? plantedCrop.ExportSave() : null
        };
    }

    /// <summary>
    /// Restores soil and timer. The saved crop is looked up in cropDB and put on this tile at its
    /// saved stage (a new child object when the tile has none); with no crop saved, or one cropDB
    /// does not know, the tile's crop is removed.
    /// </summary>
    public void ImportSave(FarmManager.FarmTileSave save, ItemDB itemDB, CropDB cropDB)
    {
        soilState = save.soilState;
        waterTimer = save.waterTimer;

        CropSO crop = save.plantedSave != null ? cropDB.GetById(save.plantedSave.cropId) : null;
        if (crop == null)
        {
            if (plantedCrop != null) Destroy(plantedCrop.gameObject);
            plantedCrop = null;
            return;
        }

        if (plantedCrop == null)
        {
            var go = new GameObject("Crop");
            go.transform.SetParent(transform, false);
            plantedCrop = go.AddComponent<PlantedCrop>();
        }
        plantedCrop.hostTile = this;
        plantedCrop.ImportSave(save.plantedSave, crop);
    }
}
