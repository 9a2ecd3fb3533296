/*
 * Drives the robot programming UI end to end through simulated pointer and key input. The
 * constructor builds a 1920 by 1080 canvas with an action library, a programming panel, connection
 * and selection managers and an info readout, wires them together by field name, and supplies
 * prefabs for blocks, library items, lines and parameter fields. Tests open a program for a robot,
 * drag library items onto the panel, click blocks, drag between endpoints and press Delete, then
 * check the blocks, links, parameter values, labels and the JSON file written when programming
 * ends. Each test gets a fresh scene and its own save folder, and reopening a program is expected
 * to rebuild what was saved.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

public class RobotTests
{
    // Screen points: block drops (200x100, input/output on the left/right edge, 25 up), off the panel, background.
    static readonly Vector2 A = new Vector2(800, 800), B = new Vector2(1300, 800), C = new Vector2(1050, 300),
        D = new Vector2(1500, 300), Off = new Vector2(200, 300), Bg = new Vector2(1700, 150), Top = new Vector2(0, 30);
    /// <summary>
    /// The canvas centre is (960, 540) and the panel sits 200 right of it, so (1160, 540) is the
    /// point block positions are stored relative to; A, for example, is saved as (-360, 260).
    /// </summary>
    static readonly Vector2 PanelCenter = new Vector2(1160, 540);

    readonly ProgrammingManager pm;
    readonly ProgrammingPanelController panel;
    readonly ConnectionManager connections;
    readonly ActionSelectionManager selection;
    readonly RobotActionPresetList presets;
    readonly GameObject root;
    readonly Transform canvas, items, lines;
    readonly TextMeshProUGUI chipText, countText;
    readonly RobotController robot, robot2;
    /// <summary>
    /// A fresh RobotProgram with the same id reads back what this one saved, as WholeJob checks
    /// after ending.
    /// </summary>
    readonly RobotProgram program = new RobotProgram { programInstanceId = "bot-1" };
    /// <summary>
    /// Frames counted by the Tick coroutine, used to see whether opening the panel halts the
    /// robot's coroutines.
    /// </summary>
    int ticks;

    public RobotTests()
    {
        EngineHost.NewScene();
        GlobalEventBus.Clear();
        // Invariant culture keeps float text such as 2.5 and 0.5 parsing and printing with a dot.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // A unique temporary folder for each test instance keeps programs saved by one test out of
        // another.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "robot-" + Guid.NewGuid());

        // Only move has parameters, six of them: one per field kind plus a read-only int. Begin
        // and move belong to the base group, water to the can tool and chop to the axe tool.
        presets = EngineHost.CreateAsset<RobotActionPresetList>(l => l.list = new[]
        {
            Preset("begin", "Begin", "base"),
            Preset("move", "Move", "base", P("steps", ParameterType.Int, "1"), P("speed", ParameterType.Float, "0.5"),
                P("loop", ParameterType.Bool, "false"), new ParameterData("dir", "Dir", ParameterType.Enum, false) { ValueAsString = "Left", EnumOptions = { "Left", "Right" } },
                new ParameterData("name", "Name", ParameterType.String, false) { MaxLength = 5 },
                new ParameterData("power", "Power", ParameterType.Int, true) { ValueAsString = "3" }),
            Preset("water", "Water", "can"),
            Preset("chop", "Chop", "axe"),
        });

        // The block is 200 by 100 with its endpoints at x ±100, y 25 from its centre; In and Out
        // below aim at those points.
        var block = EngineHost.CreatePrefab("Block", typeof(RectTransform), typeof(ActionBlockUI)).GetComponent<ActionBlockUI>();
        ((RectTransform)block.transform).sizeDelta = new Vector2(200, 100);
        Set(block, "title", Plain<TextMeshProUGUI>(block.transform));
        Set(block, "icon", Plain<Image>(block.transform));
        foreach (var (name, x, role) in new[] { ("inputEndpoint", -100, ConnectionEndpoint.EndpointRole.Input), ("outputEndpoint", 100, ConnectionEndpoint.EndpointRole.Output) })
        {
            var end = UI(name, block.transform, x, 25, 20, 20, typeof(ConnectionEndpoint)).GetComponent<ConnectionEndpoint>();
            Set(end, "role", role);
            Set(end, "parentBlock", block);
            Set(block, name, end);
        }
        var item = EngineHost.CreatePrefab("Item", typeof(RectTransform), typeof(ActionLibraryItemUI)).GetComponent<ActionLibraryItemUI>();
        ((RectTransform)item.transform).sizeDelta = new Vector2(300, 80);
        Set(item, "title", Plain<TextMeshProUGUI>(item.transform));
        Set(item, "icon", Plain<Image>(item.transform));
        var line = EngineHost.CreatePrefab("Line", typeof(RectTransform), typeof(Image), typeof(ConnectionLineUI));
        Set(line.GetComponent<ConnectionLineUI>(), "lineImage", line.GetComponent<Image>());
        var parameters = EngineHost.CreatePrefab("Params", typeof(RectTransform), typeof(ParametersPanelUI));
        ((RectTransform)parameters.transform).sizeDelta = new Vector2(300, 400);
        var body = new GameObject("Body");
        body.transform.SetParent(parameters.transform, false);
        var ppUI = parameters.GetComponent<ParametersPanelUI>();
        Set(ppUI, "rootPanel", body);
        Set(ppUI, "fieldsContainer", UI("Fields", body.transform, 0, 0, 100, 100).transform);
        // Each parameter kind gets a prefab whose field component holds its control in the member
        // named here, stored in the panel's intParameterPrefab, floatParameterPrefab and so on.
        foreach (var (kind, field, control, member) in new[] { ("int", typeof(IntParameterField), typeof(TMP_InputField), "inputField"),
            ("float", typeof(FloatParameterField), typeof(TMP_InputField), "inputField"), ("bool", typeof(BoolParameterField), typeof(Toggle), "toggle"),
            ("enum", typeof(EnumParameterField), typeof(TMP_Dropdown), "dropdown"), ("string", typeof(StringParameterField), typeof(TMP_InputField), "inputField") })
        {
            var prefab = EngineHost.CreatePrefab(field.Name, field);
            var go = new GameObject("Control", control);
            go.transform.SetParent(prefab.transform, false);
            Set(prefab.GetComponent(field), member, go.GetComponent(control));
            Set(ppUI, kind + "ParameterPrefab", prefab);
        }

        new GameObject("EventSystem", typeof(EventSystem));
        // The library covers x 0 to 400, so Off lands on it, while the panel covers x 460 to 1860,
        // with Bg on empty panel space.
        canvas = UI("Canvas", null, 960, 540, 1920, 1080, typeof(Canvas), typeof(GraphicRaycaster)).transform;
        pm = new GameObject("Programming").AddComponent<ProgrammingManager>();
        root = UI("Root", canvas, 0, 0, 1920, 1080);
        var library = UI("Library", root.transform, -760, 0, 400, 1080, typeof(ActionLibraryUI)).GetComponent<ActionLibraryUI>();
        items = library.transform;
        panel = UI("Panel", root.transform, 200, 0, 1400, 1080, typeof(ProgrammingPanelController)).GetComponent<ProgrammingPanelController>();
        lines = UI("Lines", panel.transform, 0, 0, 1400, 1080).transform;
        var content = UI("Content", panel.transform, 0, 0, 1400, 1080).transform;
        var logic = new GameObject("Logic", typeof(ConnectionManager), typeof(ActionSelectionManager), typeof(ProgrammingInfoUI));
        logic.transform.SetParent(root.transform, false);
        connections = logic.GetComponent<ConnectionManager>();
        selection = logic.GetComponent<ActionSelectionManager>();
        var info = logic.GetComponent<ProgrammingInfoUI>();

        Set(pm, "actionPresets", presets);
        Set(pm, "rootPanel", root);
        Set(pm, "panelController", panel);
        Set(pm, "libraryUI", library);
        Set(pm, "connectionManager", connections);
        Set(panel, "programmingManager", pm);
        Set(panel, "content", content);
        Set(panel, "blockPrefab", block);
        Set(panel, "connectionManager", connections);
        Set(panel, "selectionManager", selection);
        Set(library, "programmingPanelController", panel);
        Set(library, "itemsContainer", items);
        Set(library, "itemPrefab", item.gameObject);
        Set(library, "dragGhostPrefab", EngineHost.CreatePrefab("Ghost", typeof(RectTransform)).transform);
        Set(connections, "linesRoot", lines);
        Set(connections, "linePrefab", line.GetComponent<ConnectionLineUI>());
        Set(connections, "programmingPanel", panel);
        Set(selection, "parametersPanelPrefab", parameters);
        Set(selection, "programmingPanel", panel);
        // chipText and countText are kept so tests can read the chip label and the action counter
        // the info UI writes.
        Set(info, "programmingChipNameT", chipText = Plain<TextMeshProUGUI>(logic.transform));
        Set(info, "actionsCountT", countText = Plain<TextMeshProUGUI>(logic.transform));
        Set(info, "programmingManager", pm);
        Set(info, "programmingPanelController", panel);

        // The robot allows three actions and carries the can tool; robot2 allows one and carries
        // the axe, which decides the library titles and the limit each test sees.
        robot = new GameObject("Robot").AddComponent<RobotController>();
        robot.chip = new RobotChip { maxActionCount = 3 };
        robot.tool = new RobotTool { toolId = "can" };
        robot2 = new GameObject("Robot2").AddComponent<RobotController>();
        robot2.chip = new RobotChip { maxActionCount = 1 };
        robot2.tool = new RobotTool { toolId = "axe" };
        EngineHost.LoadScene();
    }

    [Fact]
    public void WholeJob_OpenDropEditLinkDeleteSaveAndReopen()
    {
        // Tick counts frames on the robot; after Open the count must not change over a frame.
        robot.StartCoroutine(Tick());
        EngineHost.Step();
        Open(program, robot);
        int stoppedAt = ticks;
        EngineHost.Step();
        Assert.Equal(stoppedAt, ticks);
        Assert.True(root.activeSelf);
        // The library shows the base presets plus the one for the robot's can tool, sorted by
        // Titles.
        Assert.Equal(new[] { "Begin", "Move", "Water" }, Titles());
        // The label and counter show the program id and 0 of 3 actions.
        Assert.Equal(("Программируем: bot-1", "Действий: 0/3"), (chipText.text, countText.text));

        // 2. Drops: a ghost follows the pointer; off the panel or past the limit nothing is added.
        EngineHost.PointerDown(ItemAt("Move"));
        // Pressing on the Move item and moving makes a drag ghost, the canvas's last child, that
        // sits at the pointer; releasing at A drops a Move block there and destroys the ghost.
        EngineHost.PointerMove(A);
        var ghost = canvas.GetChild(canvas.childCount - 1);
        Assert.Equal(A, (Vector2)ghost.position);
        EngineHost.PointerUp(A);
        Assert.True(ghost == null);
        // Begin is dropped 30 below B and then dragged up by Top, so moving a placed block lands
        // it at B; Move dropped on the library at Off adds nothing.
        Drop("Begin", B - Top);
        EngineHost.Drag(B, B + Top);
        Drop("Move", Off);
        var actions = panel.GetRobotActionsOnPanel();
        // Blocks are listed in drop order with distinct instance ids; A gives (-360, 260) and B
        // gives (140, 260).
        Assert.Equal(new[] { "move", "begin" }, actions.Select(x => x.Id));
        Assert.NotEqual(actions[0].InstanceId, actions[1].InstanceId);
        Assert.Equal((A - PanelCenter, B - PanelCenter), (actions[0].Position, actions[1].Position));
        Assert.Equal("Действий: 2/3", countText.text);
        // C fills the third slot; the drop at D is refused by the limit of 3.
        Drop("Water", C);
        Drop("Water", D);
        Assert.Equal("Действий: 3/3", countText.text);
        string idA = actions[0].InstanceId, idB = actions[1].InstanceId;

        // 3. Select A, edit every field, deselect on the background.
        EngineHost.Click(A + Top);
        // A + Top lands in the block's upper half, clear of the endpoints at x ±100, and selects
        // it.
        var a = selection.GetSelected();
        Assert.Same(actions[0], a.Data);
        // The selected block shows the Move title and the preset's icon.
        Assert.Equal(("Move", presets.list[1].robotActionData.icon), (a.GetComponentInChildren<TMP_Text>().text, a.GetComponentInChildren<Image>().sprite));
        // Six fields, one per Move parameter in order: steps, speed, loop, dir, name and the
        // read-only power.
        Assert.Equal(6, Fields().childCount);
        Edit(Field<TMP_InputField>(0), "7");
        Edit(Field<TMP_InputField>(1), "2.5");
        Field<Toggle>(2).isOn = true;
        Field<TMP_Dropdown>(3).value = 1;
        // HelloWorld is cut to Hello by the name parameter's MaxLength of 5; the read-only power
        // field is not interactable and keeps 3.
        Edit(Field<TMP_InputField>(4), "HelloWorld");
        Assert.False(Field<TMP_InputField>(5).interactable);
        // Dropdown index 1 is stored as Right and the toggle as true.
        var edited = new[] { "7", "2.5", "true", "Right", "Hello", "3" };
        Assert.Equal(edited, a.Data.Parameters.Select(p => p.ValueAsString));
        EngineHost.Click(Bg);
        Assert.Null(selection.GetSelected());

        // 4. Link A→B, unlink by pressing B's input, link again; C linked both ways is deleted.
        EngineHost.Drag(Out(A), In(B));
        // Dragging from A's output to B's input makes one link and one line; clicking B's input
        // afterwards removes both.
        Assert.Equal(1, lines.childCount);
        EngineHost.Click(In(B));
        Assert.Empty(connections.GetAllConnectionData());
        Assert.Equal(0, lines.childCount);
        // Linking A to B, B to C and C to A gives three links; deleting the selected C removes it
        // and both links it took part in, leaving A to B and freeing a slot.
        EngineHost.Drag(Out(A), In(B));
        EngineHost.Drag(Out(B), In(C));
        EngineHost.Drag(Out(C), In(A));
        Assert.Equal(3, connections.GetAllConnectionData().Count);
        // C - Top selects C by its lower half.
        EngineHost.Click(C - Top);
        EngineHost.PressKey(KeyCode.Delete);
        Assert.Equal(new[] { idA, idB }, panel.GetRobotActionsOnPanel().Select(x => x.InstanceId));
        Assert.Equal((idA, idB), Link());
        Assert.Equal(1, lines.childCount);
        Assert.Equal("Действий: 2/3", countText.text);

        // 5. Save.
        pm.EndProgramming();
        // Ending hides the root and writes the program; a new RobotProgram with the same id loads
        // it back with A's edited values and A's single output link to B.
        Assert.False(root.activeSelf);
        var saved = new RobotProgram { programInstanceId = "bot-1" };
        Assert.True(saved.LoadFromJsonFile());
        Assert.Equal(new[] { idA, idB }, saved.robotActions.Select(x => x.InstanceId));
        Assert.Equal(edited, saved.robotActions[0].Parameters.Select(p => p.ValueAsString));
        Assert.Equal(new[] { idB }, saved.robotActions[0].OutputConnections);
        Assert.Empty(saved.robotActions[1].OutputConnections);

        // 6. Reopen: same blocks and link; unlink, save, reopen: no link.
        Open(program, robot);
        // Reopening rebuilds the two blocks and the link from the saved program.
        Assert.Equal(new[] { idA, idB }, panel.GetRobotActionsOnPanel().Select(x => x.InstanceId));
        Assert.Equal((idA, idB), Link());
        Assert.Equal(1, lines.childCount);
        // A restored link is replaced, not doubled, when its output is linked again.
        EngineHost.Drag(Out(A), In(B));
        Assert.Equal((idA, idB), Link());
        // Unlinking before the save leaves the next reopen with two blocks and no links.
        EngineHost.Click(In(B));
        pm.EndProgramming();
        Open(program, robot);
        Assert.Equal(2, panel.GetRobotActionsOnPanel().Count);
        Assert.Empty(connections.GetAllConnectionData());
    }

    [Fact]
    public void SecondRobotWithoutFile_OpensEmptyWithItsToolsPresets_FirstKeepsItsBlocks()
    {
        // Robot one's program is saved with one water block before the second program is opened.
        Open(program, robot);
        Drop("Water", A);
        pm.EndProgramming();

        Open(new RobotProgram { programInstanceId = "bot-2" }, robot2);
        // bot-2 has no saved file, so it opens empty; robot2's axe tool swaps Water for Chop and
        // its chip sets the limit to 1.
        Assert.Empty(panel.GetRobotActionsOnPanel());
        Assert.Equal(("Программируем: bot-2", "Действий: 0/1"), (chipText.text, countText.text));
        Assert.Equal(new[] { "Begin", "Chop", "Move" }, Titles());
        Drop("Chop", B);
        Assert.Equal("chop", panel.GetRobotActionsOnPanel().Single().Id);

        // Reopening bot-1 for the first robot still shows only its own water block.
        Open(program, robot);
        Assert.Equal("water", panel.GetRobotActionsOnPanel().Single().Id);
    }

    [Fact]
    public void Limit_CountsBlocksRestoredFromFile_AndDeleteFreesASlot()
    {
        // Three drops reach the robot's limit of 3 before saving.
        Open(program, robot);
        Drop("Begin", A);
        Drop("Move", B);
        Drop("Water", C);
        pm.EndProgramming();

        Open(program, robot);
        // After reopening, the restored blocks count toward the limit, so this drop is refused;
        // deleting the water block at C frees a slot for the next one.
        Drop("Begin", D);
        Assert.Equal(new[] { "begin", "move", "water" }, panel.GetRobotActionsOnPanel().Select(x => x.Id));
        EngineHost.Click(C - Top);
        EngineHost.PressKey(KeyCode.Delete);
        Drop("Begin", D);
        Assert.Equal(new[] { "begin", "move", "begin" }, panel.GetRobotActionsOnPanel().Select(x => x.Id));
        Assert.Equal("Действий: 3/3", countText.text);
    }

    [Fact]
    public void BadText_RevertsToLastStoredValue_AndEditsStayOffOtherCopies()
    {
        Open(program, robot);
        Drop("Move", A);
        Drop("Move", B);
        EngineHost.Click(A + Top);
        var steps = Field<TMP_InputField>(0);
        var speed = Field<TMP_InputField>(1);
        Edit(steps, "7");
        Edit(steps, "abc");
        Edit(speed, "2.5");
        Edit(speed, "fast");
        // Text that does not parse as int or float is refused, and each field goes back to the
        // last stored value, 7 and 2.5.
        Assert.Equal(("7", "2.5"), (steps.text, speed.text));
        var a = panel.GetRobotActionsOnPanel()[0];
        Assert.Equal(("7", "2.5"), (a.GetParameter("steps").ValueAsString, a.GetParameter("speed").ValueAsString));

        // Block B still shows the preset defaults and the preset's own steps stays 1, so each
        // dropped block edits its own parameter copy.
        EngineHost.Click(B + Top);
        Assert.Equal(("1", "0.5"), (Field<TMP_InputField>(0).text, Field<TMP_InputField>(1).text));
        Assert.Equal("1", presets.list[1].robotActionData.GetParameter("steps").ValueAsString);
    }

    [Fact]
    public void FieldsWithoutTheirInputStillBind_AndRebindingDropsAnOldLimit()
    {
        // The int and string fields here have a label but no input control, and Bind is expected
        // to set the label anyway.
        var label = Plain<TextMeshProUGUI>(root.transform);
        var steps = Plain<IntParameterField>(root.transform);
        var name = Plain<StringParameterField>(root.transform);
        Set(steps, "label", label);
        steps.Bind(P("steps", ParameterType.Int, "1"));
        Assert.Equal("steps", label.text);
        Set(name, "label", label);
        name.Bind(P("name", ParameterType.String, ""));
        Assert.Equal("name", label.text);

        // After a bind with MaxLength 5, binding a parameter with no limit lets the full
        // HelloWorld through, so the old limit does not stay on the box.
        var box = Plain<TMP_InputField>(root.transform);
        Set(name, "inputField", box);
        name.Bind(new ParameterData("name", "Name", ParameterType.String, false) { MaxLength = 5 });
        var note = P("note", ParameterType.String, "");
        name.Bind(note);
        Edit(box, "HelloWorld");
        Assert.Equal("HelloWorld", note.ValueAsString);
    }

    /// <summary>
    /// Adds one per frame for as long as the coroutine is allowed to run.
    /// </summary>
    IEnumerator Tick()
    {
        while (true)
        {
            ticks++;
            yield return null;
        }
    }

    /// <summary>Opens the panel and lays the library items out in a column, as a layout group would.</summary>
    void Open(RobotProgram p, RobotController r)
    {
        // After one frame each item is placed 120 below the previous, starting at y 300, so the
        // 80-high items do not overlap and ItemAt finds a distinct point for each.
        pm.StartProgramming(p, r);
        EngineHost.Step();
        int i = 0;
        foreach (RectTransform t in items) t.anchoredPosition = new Vector2(0, 300 - 120 * i++);
    }

    /// <summary>
    /// Titles are sorted so the check does not depend on preset order.
    /// </summary>
    string[] Titles() => items.Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text).OrderBy(s => s).ToArray();
    /// <summary>
    /// The item's world position serves as its screen point for pointer input.
    /// </summary>
    Vector2 ItemAt(string title) => items.Cast<Transform>().First(t => t.GetComponentInChildren<TMP_Text>().text == title).position;
    void Drop(string title, Vector2 at) => EngineHost.Drag(ItemAt(title), at);
    /// <summary>
    /// The input endpoint sits on the block's left edge and the output on its right, both 25 above
    /// centre.
    /// </summary>
    static Vector2 In(Vector2 block) => block + new Vector2(-100, 25);
    static Vector2 Out(Vector2 block) => block + new Vector2(100, 25);
    (string, string) Link() { var l = Assert.Single(connections.GetAllConnectionData()); return (l.FromActionId, l.ToActionId); }
    /// <summary>
    /// The selected block's parameters panel holds Body as its first child and the fields container
    /// as Body's first child.
    /// </summary>
    Transform Fields() => selection.GetSelected().GetComponentInChildren<ParametersPanelUI>().transform.GetChild(0).GetChild(0);
    T Field<T>(int i) => Fields().GetChild(i).GetComponentInChildren<T>();

    static void Edit(TMP_InputField field, string text)
    {
        // Setting text alone does not raise onEndEdit, so the helper raises it with the field's
        // text, as a finished edit would.
        field.text = text;
        field.onEndEdit.Invoke(field.text);
    }

    static RobotActionPreset Preset(string id, string typeName, string tool, params ParameterData[] ps) =>
        new RobotActionPreset { robotComponentId = tool, robotActionData = new RobotActionData { Id = id, TypeName = typeName, icon = new Sprite(), Parameters = ps.ToList() } };

    /// <summary>
    /// The display name equals the key, and the parameter is editable.
    /// </summary>
    static ParameterData P(string key, ParameterType type, string value) => new ParameterData(key, key, type, false) { ValueAsString = value };

    static GameObject UI(string name, Transform parent, float x, float y, float w, float h, params Type[] types)
    {
        // RectTransform is added first so the cast below holds; SetParent with false keeps the
        // given local position and size.
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        var rt = (RectTransform)go.transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    static T Plain<T>(Transform parent) where T : Component
    {
        // A bare component on its own child object, ready to be wired into a field.
        var go = new GameObject(typeof(T).Name, typeof(T));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>();
    }
}
