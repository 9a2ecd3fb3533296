/*
 * Builds one playable scene in code, runs it and prints what came of it. Main creates each object
 * with Ui or new GameObject, then wires components through public fields or, for private
 * serialized ones, through Set, which writes a field by name with reflection. Only after every
 * reference is in place does it load and step the scene. It then scripts the player's input in
 * order: the intro dialogue and shop, rain over the farm, and a two-block robot program. Last, it
 * prints gold, filled inventory slots, the turnip's stage and the saved program's JSON.
 */
using System;
using System.IO;
using System.Reflection;
using GallebexRpg.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: builds one scene of the game as a scene file would hold it, loads it on the Unity
/// stand-in and plays it with a player's input.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // Each run saves under a fresh folder in the temp directory, named with a new GUID in its
        // 32-digit form. The saved robot program is read back from under this path at the end, so
        // the path has to be set before anything saves.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "GallebexRpg-" + Guid.NewGuid().ToString("N"));
        EngineHost.NewScene();

        // Canvas, event system and the player.
        var canvas = Ui("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
        // The canvas is 1920 by 1080 and is anchored at (960, 540), its own centre. The clicks and
        // drags below use points in this range.
        canvas.sizeDelta = new Vector2(1920, 1080);
        canvas.anchoredPosition = new Vector2(960, 540);
        new GameObject("EventSystem", typeof(EventSystem));
        var player = new GameObject("Player");
        player.AddComponent<Rigidbody>().drag = 5f;
        player.AddComponent<MovementController>().settings = EngineHost.CreateAsset<MovementSettings>();
        // The player's PlayerInputHandler_Legacy is added here and is also handed to
        // CharacterFacade as its input provider.
        player.AddComponent<CharacterFacade>().inputProvider = player.AddComponent<PlayerInputHandler_Legacy>();
        player.AddComponent<PlayerInteractor>();
        var inventory = player.AddComponent<PlayerInventory>();
        var wallet = player.AddComponent<CurrencyManager>();
        // gold is a private serialized field, so Set writes it. 50 gold buys at most five seeds at
        // their buyPrice of 10, which is also the shop's stock.
        Set(wallet, "gold", 50);

        // Dialogue.
        var dialogueUI = Ui("Dialogue", canvas, typeof(DialogueVisualizer));
        var visualizer = dialogueUI.GetComponent<DialogueVisualizer>();
        visualizer.nameText = Ui("Name", dialogueUI, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        visualizer.dialogueText = Ui("Text", dialogueUI, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        visualizer.avatarImage = Ui("Avatar", dialogueUI, typeof(Image)).GetComponent<Image>();
        visualizer.soundP = Ui("Sound", dialogueUI, typeof(AudioSource), typeof(SoundPlayer)).GetComponent<SoundPlayer>();
        // SoundPlayer uses the AudioSource on its own object, and Set fills its private
        // audioSource and clip fields.
        Set(visualizer.soundP, "audioSource", visualizer.soundP.GetComponent<AudioSource>());
        Set(visualizer.soundP, "clip", new AudioClip());
        new GameObject("DialogueManager").AddComponent<DialogueManager>().visualizer = visualizer;
        var mira = EngineHost.CreateAsset<CharacterSO>(c =>
        {
            c.characterName = "Mira";
            c.avatars.Add(new CharacterSO.AvatarEntry { emotion = "neutral", sprite = new Sprite() });
        });
        var greeting = EngineHost.CreateAsset<DialogueSO>(d =>
        {
            d.replicas.Add(new DialogueSO.Replica { speaker = mira, text = "Welcome to the farm!" });
            d.replicas.Add(new DialogueSO.Replica { speaker = mira, text = "Have a look at my seeds." });
        });

        // The shop, opened by the "intro" event sequence after the greeting.
        var seeds = EngineHost.CreateAsset<ItemSO>(i => { i.displayName = "Turnip seeds"; i.buyPrice = 10; i.sellPrice = 4; });
        var shopkeeper = new GameObject("Shopkeeper").AddComponent<Shopkeeper>();
        shopkeeper.mode = ShopMode.Both;
        shopkeeper.shopName = "Mira's stall";
        shopkeeper.items.Add(new Shopkeeper.ShopItemEntry { item = seeds, stock = 5 });
        // The shop tile prefab's ShopItemUI uses the tile's own Button as its private buyButton.
        var tile = EngineHost.CreatePrefab("ShopTile", typeof(RectTransform), typeof(Button), typeof(ShopItemUI));
        Set(tile.GetComponent<ShopItemUI>(), "buyButton", tile.GetComponent<Button>());
        var shopPanel = Ui("ShopPanel", canvas);
        // ShopUI goes on the panel's parent, the canvas, while panelRoot points at the panel
        // itself, so the component and the object it shows are separate.
        var shopUI = shopPanel.parent.gameObject.AddComponent<ShopUI>();
        shopUI.panelRoot = shopPanel.gameObject;
        shopUI.gridParent = Ui("Grid", shopPanel);
        shopUI.shopItemPrefab = tile;
        shopUI.playerInventory = inventory;
        shopUI.playerCurrency = wallet;
        var closeButton = Ui("Close", shopPanel, typeof(Button));
        closeButton.anchoredPosition = new Vector2(500, 300);
        closeButton.GetComponent<Button>().onClick.AddListener(shopUI.CloseShop);
        // EventManager's OnEnable subscribes only to the EventSequences it finds at that moment.
        // The intro sequence below must exist by then, or GlobalEventBus.Invoke("intro") does not
        // reach it.
        new GameObject("EventManager").AddComponent<EventManager>();
        var intro = new GameObject("Intro");
        intro.AddComponent<EventSequence>().sequenceId = "intro";
        intro.AddComponent<StartDialogueAction>().dialogue = greeting;
        var openShop = new GameObject("OpenShop").AddComponent<OpenShopAction>();
        openShop.transform.SetParent(intro.transform);
        openShop.shopkeeper = shopkeeper;
        openShop.shopUI = shopUI;

        // The farm: one tile with a turnip that needs water.
        new GameObject("FarmManager").AddComponent<FarmManager>();
        // UpdateTick only advances while the stage is below the last one, so only the first two
        // durations are read. If the tile stays watered, the crop reaches stage 1 after 2 s and
        // stage 2, the last, after 4 s, and then leaves FarmManager's list.
        var turnip = EngineHost.CreateAsset<CropSO>(c =>
        {
            c.cropId = "turnip";
            c.seedItem = seeds;
            c.stageSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
            c.stageDurations = new[] { 2f, 2f, 2f };
        });
        var farmTile = new GameObject("FarmTile").AddComponent<FarmTile>();
        // The SpriteRenderer is added when the object is built, before PlantedCrop, because
        // PlantedCrop's Awake reads it.
        var crop = new GameObject("Turnip", typeof(SpriteRenderer)).AddComponent<PlantedCrop>();
        crop.transform.SetParent(farmTile.transform);
        crop.crop = turnip;
        crop.hostTile = farmTile;
        // The crop and the tile point at each other. The crop reads its tile's soil, and the tile
        // exports and restores its crop.
        farmTile.plantedCrop = crop;

        // Robot programming.
        var presets = EngineHost.CreateAsset<RobotActionPresetList>(p => p.list = new[]
        {
            new RobotActionPreset { robotActionData = new RobotActionData { Id = "begin", TypeName = "Begin" } },
            new RobotActionPreset
            {
                robotComponentId = "watering_can",
                robotActionData = new RobotActionData { Id = "water", TypeName = "Water", Parameters = { new ParameterData("seconds", "Seconds", ParameterType.Float, false) } }
            }
        });
        var robot = new GameObject("Robot").AddComponent<RobotController>();
        robot.chip = new RobotChip { maxActionCount = 8 };
        // The tool id matches the robotComponentId of the "water" preset.
        robot.tool = new RobotTool { toolId = "watering_can" };
        var block = EngineHost.CreatePrefab("Block", typeof(RectTransform), typeof(ActionBlockUI));
        // Builds the block's two endpoint children, 60 units left and right of its centre. Each
        // tuple's name is both the child's name and the ActionBlockUI field it fills, and the int
        // is cast to EndpointRole by its value.
        foreach (var (field, x, role) in new[] { ("inputEndpoint", -60f, 0), ("outputEndpoint", 60f, 1) })
        {
            var point = Ui(field, (RectTransform)block.transform);
            point.anchoredPosition = new Vector2(x, 0);
            point.sizeDelta = new Vector2(20, 20);
            var endpoint = point.gameObject.AddComponent<ConnectionEndpoint>();
            Set(endpoint, "role", (ConnectionEndpoint.EndpointRole)role);
            Set(block.GetComponent<ActionBlockUI>(), field, endpoint);
        }
        var line = EngineHost.CreatePrefab("Line", typeof(RectTransform), typeof(Image), typeof(ConnectionLineUI));
        Set(line.GetComponent<ConnectionLineUI>(), "lineImage", line.GetComponent<Image>());
        var rootPanel = Ui("Programming", canvas);
        rootPanel.sizeDelta = canvas.sizeDelta;
        var panel = Ui("Panel", rootPanel, typeof(ProgrammingPanelController)).GetComponent<ProgrammingPanelController>();
        var content = Ui("Content", (RectTransform)panel.transform);
        content.sizeDelta = new Vector2(1200, 800);
        var library = Ui("Library", rootPanel, typeof(ActionLibraryUI)).GetComponent<ActionLibraryUI>();
        var items = Ui("Items", (RectTransform)library.transform);
        items.anchoredPosition = new Vector2(-800, 0);
        var connections = Ui("Connections", rootPanel, typeof(ConnectionManager)).GetComponent<ConnectionManager>();
        var selection = Ui("Selection", rootPanel, typeof(ActionSelectionManager)).GetComponent<ActionSelectionManager>();
        var info = Ui("Info", rootPanel, typeof(ProgrammingInfoUI)).GetComponent<ProgrammingInfoUI>();
        var programming = new GameObject("ProgrammingManager").AddComponent<ProgrammingManager>();
        // The programming UI's references are filled by field name. A name that matches no field
        // makes GetField return null, and then Set throws.
        Set(panel, "programmingManager", programming);
        Set(panel, "content", content);
        Set(panel, "blockPrefab", block.GetComponent<ActionBlockUI>());
        Set(panel, "connectionManager", connections);
        Set(panel, "selectionManager", selection);
        Set(library, "programmingPanelController", panel);
        Set(library, "itemsContainer", items);
        Set(library, "itemPrefab", EngineHost.CreatePrefab("LibraryItem", typeof(RectTransform), typeof(ActionLibraryItemUI)));
        Set(connections, "linesRoot", Ui("Lines", rootPanel));
        Set(connections, "linePrefab", line.GetComponent<ConnectionLineUI>());
        Set(connections, "programmingPanel", panel);
        Set(selection, "programmingPanel", panel);
        Set(info, "programmingChipNameT", Ui("ChipName", rootPanel, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        Set(info, "actionsCountT", Ui("ActionsCount", rootPanel, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        Set(info, "programmingManager", programming);
        Set(info, "programmingPanelController", panel);
        Set(programming, "actionPresets", presets);
        Set(programming, "rootPanel", rootPanel.gameObject);
        Set(programming, "panelController", panel);
        Set(programming, "libraryUI", library);
        Set(programming, "connectionManager", connections);

        EngineHost.LoadScene();
        EngineHost.Step();

        // The player meets Mira: the greeting, then her shop.
        GlobalEventBus.Invoke("intro", player);
        // The greeting holds two replicas, and the player presses E twice, each time after three
        // seconds.
        EngineHost.Run(3f);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Run(3f);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Step();
        // Clicks the first tile in the shop grid, then clicks the close button.
        EngineHost.Click(shopUI.gridParent.GetChild(0).position);
        EngineHost.Click(closeButton.position);

        // Rain over the farm.
        FarmManager.Instance.SimulateRain();
        // Five seconds of play after the rain, which covers the turnip's 4 seconds of growth if
        // its tile stays watered.
        EngineHost.Run(5f);

        // The robot gets a program of two linked actions.
        var program = new RobotProgram { programInstanceId = "robot-1" };
        programming.StartProgramming(program, robot);
        // Stacks the library items 120 units apart, with item i at y = -120 * i. Item 0 sits at 0
        // and item 1 at -120, so each drag below starts on a different item.
        for (int i = 0; i < items.childCount; i++) ((RectTransform)items.GetChild(i)).anchoredPosition = new Vector2(0, -120 * i);
        EngineHost.Drag(items.GetChild(0).position, new Vector2(800, 540));
        EngineHost.Drag(items.GetChild(1).position, new Vector2(1100, 540));
        // If each block lands centred on its drop point, 860 is 800 + 60, the first block's output
        // endpoint, and 1040 is 1100 - 60, the second block's input endpoint. This drag therefore
        // links the two blocks.
        EngineHost.Drag(new Vector2(860, 540), new Vector2(1040, 540));
        // EndProgramming comes before the file read below, and File.ReadAllText throws if
        // robot-1.json is not under Robots in the data path.
        programming.EndProgramming();

        Console.WriteLine($"Gold: {wallet.Gold}");
        for (int i = 0; i < inventory.SlotCount; i++)
        {
            var slot = inventory.GetSlot(i);
            if (!slot.IsEmpty) Console.WriteLine($"Inventory slot {i}: {slot.item.displayName} x{slot.count}");
        }
        // StageCount - 1 is the last stage index, the stage where UpdateTick stops growth.
        Console.WriteLine($"Turnip stage: {crop.stage} of {turnip.StageCount - 1}, soil {farmTile.soilState}");
        string saved = Path.Combine(Application.persistentDataPath, "Robots", program.programInstanceId + ".json");
        Console.WriteLine($"Saved program: {saved}");
        Console.WriteLine(File.ReadAllText(saved));
        return 0;
    }

    /// <summary>A UI object under parent, as the scene file lays it out.</summary>
    static RectTransform Ui(string name, RectTransform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // With worldPositionStays false, the new object keeps its local layout under parent. A
        // null parent leaves it at the scene root, as with the canvas.
        go.transform.SetParent(parent, false);
        foreach (var type in components) go.AddComponent(type);
        return (RectTransform)go.transform;
    }

    /// <summary>A reference the scene file sets on a component's serialized field.</summary>
    static void Set(object target, string field, object value)
    {
        // Finds an instance field, public or private, declared on target's runtime type, and
        // writes value into it.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
