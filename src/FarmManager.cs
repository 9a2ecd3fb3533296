using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Глобальный менеджер фермы: тикает всех PlantedCrop (каждый N секунд),
/// хранит списки и может сериализовать/десериализовать состояние.
/// </summary>
public class FarmManager : MonoBehaviour
{
    public static FarmManager Instance { get; private set; }

    [Header("Tick")]
    [Tooltip("Interval in seconds between ticks for growth updates. Smaller = smoother updates.")]
    public float tickInterval = 1.0f;

    List<PlantedCrop> planted = new List<PlantedCrop>();
    float tickAccumulator = 0f;

    private void Awake()
    {
        // A second instance removes only this component, not its GameObject, and leaves the first
        // Instance in place.
        if (Instance != null && Instance != this) { Destroy(this); return; }
        Instance = this;
    }

    private void Update()
    {
        tickAccumulator += Time.deltaTime;
        // All accumulated time is passed on, overshoot included. With tickInterval 1 and 0.3 s
        // frames, each tick gets about 1.2 s.
        if (tickAccumulator >= tickInterval)
        {
            float dt = tickAccumulator;
            tickAccumulator = 0f;
            Tick(dt);
        }
    }

    /// <summary>
    /// Тикает всех зарегистрированных посаженных культур.
    /// Передаём deltaTime в секундах.
    /// </summary>
    private void Tick(float deltaTime)
    {
        // копируем список — чтобы безопасно модифицировать его в UpdateTick (PlantedCrop может вызвать Unregister)
        var snapshot = planted.ToArray();
        foreach (var p in snapshot)
        {
            if (p == null) continue;
            // Crops without a host tile are skipped, not unregistered. Watering is read from the
            // tile at each tick.
            if (p.hostTile == null) continue;
            bool watered = p.hostTile.soilState == FarmTile.SoilState.Watered;
            p.UpdateTick(deltaTime, watered);
        }
    }

    public void RegisterPlantedCrop(PlantedCrop p)
    {
        // The Contains check keeps each crop listed once. Both this check and Remove are linear in
        // the list size.
        if (!planted.Contains(p)) planted.Add(p);
    }
    public void UnregisterPlantedCrop(PlantedCrop p)
    {
        if (planted.Contains(p)) planted.Remove(p);
    }

    /// <summary>
    /// Симуляция дождя — полит все тайлы.
    /// Дополнительно вызываем GlobalEventBus "Farm_Rain" чтобы привязать в инспекторе/событиях.
    /// </summary>
    public void SimulateRain(float waterDuration = -1f)
    {
        // This covers active FarmTiles in no set order. The bus event fires only after all of them
        // are watered, with a null payload.
        var tiles = FindObjectsByType<FarmTile>(FindObjectsSortMode.None);
        foreach (var t in tiles)
            t.ApplyWater(waterDuration);

        GlobalEventBus.Invoke("Farm_Rain");
    }

    [Serializable]
    public class FarmTileSave
    {
        public Vector3 position;
        public FarmTile.SoilState soilState;
        public float waterTimer;
        public PlantedCrop.PlantedSave plantedSave;
    }

    [Serializable]
    public class FarmSaveData
    {
        public List<FarmTileSave> tiles = new List<FarmTileSave>();
    }

    public FarmSaveData Export()
    {
        FarmSaveData fd = new FarmSaveData();
        // Tile order in the save is unspecified. Import does not rely on it because it matches by
        // position.
        var tiles = FindObjectsByType<FarmTile>(FindObjectsSortMode.None);
        foreach (var t in tiles)
        {
            fd.tiles.Add(t.ExportSave());
        }
        return fd;
    }

    /// <summary>
    /// Import совершается по позиции тайла (ближайшая). Если сцена изменилась — лучше
    /// делать полную загрузку уровня (сцена → instantiate префабы → загрузка).
    /// </summary>
    public void Import(FarmSaveData sd, ItemDB itemDB, CropDB cropDB)
    {
        // Tiles absent from the save keep their current state.
        if (sd == null) return;
        var tiles = FindObjectsByType<FarmTile>(FindObjectsSortMode.None);
        foreach (var fts in sd.tiles)
        {
            FarmTile found = null;
            foreach (var t in tiles)
            {
                // Tiles match within 0.1 units and the first hit wins. Saved entries with no
                // matching tile are skipped.
                if (Vector3.Distance(t.transform.position, fts.position) < 0.1f) { found = t; break; }
            }
            if (found == null) continue;
            found.ImportSave(fts, itemDB, cropDB);
        }
    }
}
