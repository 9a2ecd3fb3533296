/*
 * Runs one programming session for a robot. StartProgramming stores the program and controller,
 * stops the robot's running algorithm, and takes the action limit from its chip. It then opens the
 * panel, raises OnStartProgramming, and fills the library with presets for the base component and
 * the robot's tool. Finally, it loads any saved program and builds the panel from it.
 * EndProgramming copies the connection manager's links into the panel's actions, stores those
 * actions in the program, and saves it to disk. It then raises OnEndProgramming and closes the
 * panel. The static Instance points at the first manager that woke.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProgrammingManager : MonoBehaviour
{
    public static ProgrammingManager Instance;

    [SerializeField] private RobotActionPresetList actionPresets;

    [Header("References")]
    [SerializeField] private GameObject rootPanel;
    [SerializeField] private ProgrammingPanelController panelController;
    [SerializeField] private ActionLibraryUI libraryUI;
    [SerializeField] private ConnectionManager connectionManager;

    [HideInInspector] public int maxActionCount;

    private RobotProgram curRobotProgram;
    private RobotController curRobotController;

    public RobotActionPresetList GetPresetList()
    {
        return actionPresets;
    }

    private void Awake()
    {
        // A second manager destroys its own GameObject and leaves Instance on the first.
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
        if(rootPanel.activeSelf)
        {
            rootPanel.SetActive(false);
        }

    }

    private void Start()
    {
        if (rootPanel == null)
        {
            Debug.Log("ProgrammingManager: panelController not found");
            rootPanel = this.gameObject;
        }
    }

    public void StartProgramming(RobotProgram robotProgram, RobotController robotController)
    {
        if (robotProgram == null)
        {
            Debug.Log("ProgrammingManager: StartProgramming() - robotProgram not found");
            return;
        }
        // The program is stored before the controller check, so a call with a null controller
        // still replaces curRobotProgram but opens nothing.
        curRobotProgram = robotProgram;

        if (robotController == null)
        {
            Debug.Log("ProgrammingManager: StartProgramming() - robotController not found");
            return;
        }
        curRobotController = robotController;
        curRobotController.StopAlgorithm();
        // Later sessions overwrite this limit, so it always belongs to the robot most recently
        // opened.
        maxActionCount = curRobotController.chip.maxActionCount;

        rootPanel.SetActive(true);

        // Raised after maxActionCount is set, so listeners reading it see the new chip's limit.
        OnStartProgramming?.Invoke();

        List<RobotActionData> robotActionsFilteredById = new List<RobotActionData>();
        for (int i = 0; i < actionPresets.list.Length; i++)
        {
            // Presets tagged "base" are always offered; others only if their id equals the tool's.
            // A tool with toolId "arm" sees base and arm presets only.
            if(actionPresets.list[i].robotComponentId == "base" || actionPresets.list[i].robotComponentId == curRobotController.tool.toolId)
            {
                robotActionsFilteredById.Add(actionPresets.list[i].robotActionData);
            }
        }
        libraryUI.BuildFromSource(robotActionsFilteredById);

        // Saved actions are loaded when a file exists and parses; the panel is built from the
        // program either way, so a robot without a file does not show the previous robot's blocks.
        robotProgram.LoadFromJsonFile();
        panelController.BuildActions(robotProgram);
    }

    public event Action OnStartProgramming;
    public event Action OnEndProgramming;

    public void EndProgramming()
    {
        List<ConnectionData> connDataList = connectionManager.GetAllConnectionData();
        foreach (var conn in connDataList)
        {
            // Links are added to the panel's action objects before those objects are collected, so
            // the saved actions carry their output connections.
            panelController.GetRobotActionDataById(conn.FromActionId).AddConnection(conn.ToActionId);
        }
        List<RobotActionData> robotActions = panelController.GetRobotActionsOnPanel();
        curRobotProgram.robotActions = robotActions;
        // Saving writes the actions just collected and replaces any earlier file for this program
        // id.
        curRobotProgram.SaveToJsonFile();

        OnEndProgramming?.Invoke();

        rootPanel.SetActive(false);
    }

    public int GetActionsOnPanelCount()
    {
        return panelController.GetRobotActionsOnPanel().Count;
    }

    public string GetCurrentChipName()
    {
        // Before any session starts, the name falls back to "DefaultChip"; afterwards, it is the
        // program's instance id.
        if(curRobotProgram == null) return "DefaultChip";
        return curRobotProgram.programInstanceId;
    }
}
