/*
 * Builds a small farm scene and checks crop growth, soil watering and the save round trip through
 * a FarmManager. BuildFarm places two tiles, one with a crop that grows only on watered soil and
 * one that grows regardless, then loads the scene so the manager ticks once a second. Each test
 * drives time with EngineHost.Run or Step and asserts stages, timers and the sprites shown. Export
 * and Import match saved entries to tiles by position, and CropDB lookups are checked on their own
 * without a farm. The constructor resets the scene and the event bus so no test sees another's
 * objects or subscribers.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneWiring;

public class FarmingTests
{
    FarmManager manager;
    CropSO wetCrop, dryCrop;
    FarmTile tileA, tileB;
    CropDB cropDB;

    public FarmingTests()
    {
        EngineHost.NewScene();
        GlobalEventBus.Clear();
    }

    /// <summary>
    /// Each crop has three stages of 2 s each, with one sprite per stage; stage 2 is the last, and
    /// the tests expect a crop there to stop gaining time.
    /// </summary>
    static CropSO MakeCrop(string id, bool needsWater, ItemSO seed = null)
    {
        return EngineHost.CreateAsset<CropSO>(c =>
        {
            c.cropId = id;
            c.seedItem = seed;
            c.requiresWaterToGrow = needsWater;
            c.stageDurations = new float[] { 2, 2, 2 };
            c.stageSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        });
    }

    static FarmTile MakeTile(Vector3 position, CropSO crop)
    {
        var tile = new GameObject("Tile").AddComponent<FarmTile>();
        tile.transform.position = position;
        // 2.5 s of water spans 2 or 3 one-second ticks, whatever the tick phase: the wet crop ends in stage 1.
        Set(tile, "defaultWaterDuration", 2.5f);
        // A null crop leaves the tile empty, which Import_ReplacesCreatesAndRemovesCrops uses for
        // a tile that only gets its crop from a save.
        if (crop != null)
        {
            // The crop object carries its own SpriteRenderer, which Shown reads to check the
            // sprite for the current stage.
            var go = new GameObject("Crop", typeof(SpriteRenderer));
            go.transform.SetParent(tile.transform, false);
            tile.plantedCrop = go.AddComponent<PlantedCrop>();
            tile.plantedCrop.crop = crop;
            tile.plantedCrop.hostTile = tile;
        }
        return tile;
    }

    // FarmManager (tick 1 s); tile A at the origin with a crop that needs water, B at (2,0,0) with one that does not.
    void BuildFarm()
    {
        manager = new GameObject("Farm").AddComponent<FarmManager>();
        manager.tickInterval = 1f;
        wetCrop = MakeCrop("wet", true);
        dryCrop = MakeCrop("dry", false);
        tileA = MakeTile(Vector3.zero, wetCrop);
        tileB = MakeTile(new Vector3(2, 0, 0), dryCrop);
        cropDB = EngineHost.CreateAsset<CropDB>(d => d.crops = new[] { wetCrop, dryCrop });
        EngineHost.LoadScene();
    }

    static Sprite Shown(PlantedCrop p) => p.GetComponent<SpriteRenderer>().sprite;

    [Fact]
    public void Farm_GrowsRainsDriesAndSavesByPosition()
    {
        BuildFarm();
        PlantedCrop a = tileA.plantedCrop, b = tileB.plantedCrop;
        int rains = 0;
        GlobalEventBus.Subscribe("Farm_Rain", _ => rains++);

        // After 3 s of one-second ticks the dry crop has passed its 2 s first stage, while the
        // unwatered wet crop has not moved.
        EngineHost.Run(3f);
        Assert.Equal(0, a.stage);
        Assert.Equal(1, b.stage);
        Assert.Same(dryCrop.stageSprites[1], Shown(b));

        // Rain raises one Farm_Rain event and waters both tiles with the 2.5 s default.
        manager.SimulateRain();
        Assert.Equal(1, rains);
        Assert.Equal(FarmTile.SoilState.Watered, tileA.soilState);
        Assert.Equal(FarmTile.SoilState.Watered, tileB.soilState);
        Assert.Equal(2.5f, tileA.waterTimer);

        // Over 3 s the water runs out on both tiles; the wet crop got 2 or 3 s of growth, enough
        // for its 2 s stage, and the dry crop went from 1 s into stage 1 on to stage 2.
        EngineHost.Run(3f);
        Assert.Equal(FarmTile.SoilState.Dry, tileA.soilState);
        Assert.Equal(FarmTile.SoilState.Dry, tileB.soilState);
        Assert.Equal(0f, tileB.waterTimer);
        Assert.Equal(1, a.stage);
        Assert.Equal(2, b.stage);
        Assert.Same(dryCrop.stageSprites[2], Shown(b));
        // On dry soil the wet crop's time stands still, and the dry crop, now at its last stage,
        // also gains no time.
        float aTime = a.timeInStage, bTime = b.timeInStage;
        EngineHost.Run(3f);
        Assert.Equal(1, a.stage);
        Assert.Equal(aTime, a.timeInStage);
        Assert.Equal(bTime, b.timeInStage);

        var save = manager.Export();
        Assert.Equal(2, save.tiles.Count);
        var saveA = save.tiles.Find(t => t.position == Vector3.zero);
        Assert.Equal(FarmTile.SoilState.Dry, saveA.soilState);
        Assert.Equal("wet", saveA.plantedSave.cropId);
        Assert.Equal(1, saveA.plantedSave.stage);
        Assert.Equal(aTime, saveA.plantedSave.timeInStage);
        Assert.Equal(2, save.tiles.Find(t => t.position == new Vector3(2, 0, 0)).plantedSave.stage);
        // An entry at a position where no tile stands; Import is expected to pass over it without
        // failing.
        save.tiles.Add(new FarmManager.FarmTileSave { position = new Vector3(9, 9, 9), soilState = FarmTile.SoilState.Watered });

        // Changes the live state so the Import below has something to overwrite: 7 s of water and
        // a crop reset to stage 0.
        tileA.ApplyWater(7f);
        a.stage = 0;
        a.timeInStage = 0f;
        // Import puts back the exported dry soil and zero timer, keeps the same PlantedCrop
        // object, and restores its stage, time and stage sprite.
        manager.Import(save, ScriptableObject.CreateInstance<ItemDB>(), cropDB);
        Assert.Equal(FarmTile.SoilState.Dry, tileA.soilState);
        Assert.Equal(0f, tileA.waterTimer);
        Assert.Same(a, tileA.plantedCrop);
        Assert.Equal(1, a.stage);
        Assert.Equal(aTime, a.timeInStage);
        Assert.Same(wetCrop.stageSprites[1], Shown(a));
        Assert.Equal(2, b.stage);
    }

    [Fact]
    public void WaterRule_And_LongTickPassingSeveralStages()
    {
        BuildFarm();
        PlantedCrop a = tileA.plantedCrop, b = tileB.plantedCrop;

        // A single 4.5 s frame: the dry crop runs through two 2 s stages in one tick and keeps the
        // 0.5 s remainder, while the unwatered crop gains nothing, not even time.
        EngineHost.Step(4.5f);
        Assert.Equal(0, a.stage);
        Assert.Equal(0f, a.timeInStage);
        Assert.Equal(2, b.stage);
        Assert.Equal(0.5f, b.timeInStage, 3);
        Assert.Same(dryCrop.stageSprites[2], Shown(b));

        // With 10 s of water, 2.5 s moves the wet crop into stage 1 with 0.5 s over; the dry crop,
        // at its last stage, keeps its 0.5 s.
        tileA.ApplyWater(10f);
        EngineHost.Step(2.5f);
        Assert.Equal(1, a.stage);
        Assert.Equal(0.5f, a.timeInStage, 3);
        Assert.Equal(0.5f, b.timeInStage, 3);
    }

    [Fact]
    public void ApplyWater_UsesDurationOrDefault_AndDriesAtZero()
    {
        BuildFarm();
        // A duration of 0 falls back to the tile's 2.5 s default.
        tileA.ApplyWater(0f);
        Assert.Equal(2.5f, tileA.waterTimer);
        // The new duration replaces what was left rather than adding to it: 1 s minus 0.9 s leaves
        // about 0.1 s, which also shows the timer counting down by frame time and not only on
        // one-second ticks.
        tileA.ApplyWater(1f);
        EngineHost.Run(0.9f);
        Assert.Equal(FarmTile.SoilState.Watered, tileA.soilState);
        Assert.True(tileA.waterTimer > 0f && tileA.waterTimer < 0.2f);
        // Crossing zero dries the soil and clamps the timer to 0.
        EngineHost.Run(0.2f);
        Assert.Equal(FarmTile.SoilState.Dry, tileA.soilState);
        Assert.Equal(0f, tileA.waterTimer);
    }

    [Fact]
    public void Import_ReplacesCreatesAndRemovesCrops()
    {
        BuildFarm();
        var tileC = MakeTile(new Vector3(0, 3, 0), null);
        PlantedCrop a = tileA.plantedCrop, b = tileB.plantedCrop;
        // Water and a 10 s update push crop A forward before the import, so restoring stage 0 is a
        // visible change.
        tileA.ApplyWater(10f);
        a.UpdateTick(10f, true);
        var sd = new FarmManager.FarmSaveData();
        // The saved position is 0.05 off tile A's origin and is still expected to match that tile.
        sd.tiles.Add(new FarmManager.FarmTileSave { position = new Vector3(0.05f, 0, 0), soilState = FarmTile.SoilState.Watered, waterTimer = 10f,
            plantedSave = new PlantedCrop.PlantedSave { cropId = "wet", stage = 0, timeInStage = 1.5f } });
        // Tile B's entry has no plantedSave, so Import removes its crop.
        sd.tiles.Add(new FarmManager.FarmTileSave { position = new Vector3(2, 0, 0) });
        // Tile C has no crop, so Import creates one from the dry crop's id at stage 1, hosted by
        // tile C.
        sd.tiles.Add(new FarmManager.FarmTileSave { position = new Vector3(0, 3, 0),
            plantedSave = new PlantedCrop.PlantedSave { cropId = "dry", stage = 1, timeInStage = 0f } });

        manager.Import(sd, null, cropDB);
        Assert.Same(a, tileA.plantedCrop);
        Assert.Same(wetCrop.stageSprites[0], Shown(a));
        Assert.Null(tileB.plantedCrop);
        var c = tileC.plantedCrop;
        Assert.Same(dryCrop, c.crop);
        Assert.Same(tileC, c.hostTile);
        Assert.Equal(1, c.stage);
        Assert.Same(dryCrop.stageSprites[1], Shown(c));

        // b == null uses Unity's overloaded equality and turns true once the removed crop's object
        // is destroyed. The restored 10 s of water lets A's 1.5 s in stage 0 reach 2 s and move to
        // stage 1.
        EngineHost.Run(1.1f);
        Assert.True(b == null);
        Assert.Equal(1, a.stage);
        Assert.True(c.timeInStage > 0.9f);
    }

    [Fact]
    public void CropDB_FirstIdWins_EmptyIdWarnedAndLeftOut()
    {
        ItemSO seed1 = ScriptableObject.CreateInstance<ItemSO>(), seed2 = ScriptableObject.CreateInstance<ItemSO>(), seed3 = ScriptableObject.CreateInstance<ItemSO>();
        // Two crops share the id corn with different seeds, and a third has an empty id.
        CropSO first = MakeCrop("corn", false, seed1), second = MakeCrop("corn", false, seed2), noId = MakeCrop("", false, seed3);
        var warnings = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Warning) warnings.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            // The array also holds a null entry; building the database is expected to log a
            // warning about the empty id.
            var db = EngineHost.CreateAsset<CropDB>(d => d.crops = new[] { first, second, noId, null });
            // GetById keeps the first crop for a repeated id and has no entry for the empty one,
            // yet FindBySeed still finds both the second corn and the id-less crop; Count is 4,
            // the array length with the null included.
            Assert.Same(first, db.GetById("corn"));
            Assert.Null(db.GetById(""));
            Assert.Same(second, db.FindBySeed(seed2));
            Assert.Same(noId, db.FindBySeed(seed3));
            Assert.Equal(4, db.Count);
            Assert.Contains(warnings, w => w.Contains("empty cropId"));
        }
        finally
        {
            // Unhooks the log listener even when an assertion fails, so later tests do not add
            // warnings to this list.
            Application.logMessageReceived -= log;
        }
    }
}
