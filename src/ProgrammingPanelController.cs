using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The panel the program is built on: spawns blocks from library drops and from a saved program,
/// removes the selected block on Delete, and reports the actions on it in placing order.
/// </summary>
public class ProgrammingPanelController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ProgrammingManager programmingManager;
    [Tooltip("Area blocks are dropped on and placed under.")]
    [SerializeField] private RectTransform content;
    [SerializeField] private ActionBlockUI blockPrefab;
    [SerializeField] private ConnectionManager connectionManager;
    [Tooltip("Its Delete requests remove the selected block.")]
    [SerializeField] private ActionSelectionManager selectionManager;

    // Blocks on the panel in placing order; kept here because Destroy only happens at the end of
    // the frame
    private readonly List<ActionBlockUI> blocks = new List<ActionBlockUI>();
    private Canvas rootCanvas;

    /// <summary>
    /// Raised whenever blocks are added or removed.
    /// </summary>
    public event Action OnContentChanged;

    private void Awake()
    {
        rootCanvas = GetComponentInParent<Canvas>();
    }

    private void OnEnable()
    {
        selectionManager.OnRequestDelete += DeleteBlock;
    }

    private void OnDisable()
    {
        selectionManager.OnRequestDelete -= DeleteBlock;
    }

    /// <summary>
    /// Places a fresh copy of the preset with actionId where it was dropped. Nothing happens, and
    /// false comes back, when the point is off the content or the chip's limit is reached.
    /// </summary>
    public bool TrySpawnBlockAtScreenPosition(string actionId, Vector2 screenPosition)
    {
        Camera cam = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera;
        if (!RectTransformUtility.RectangleContainsScreenPoint(content, screenPosition, cam)) return false;
        if (blocks.Count >= programmingManager.maxActionCount) return false;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(content, screenPosition, cam, out Vector2 localPoint);
        RobotActionData data = programmingManager.GetPresetList().GetActionById(actionId);
        data.InstanceId = Guid.NewGuid().ToString();
        data.Position = localPoint;

        SpawnBlock(data);
        OnContentChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Replaces the panel with the program's actions. Their OutputConnections move into
    /// ConnectionManager and are emptied, so EndProgramming writes back exactly the links on the
    /// panel.
    /// </summary>
    public void BuildActions(RobotProgram program)
    {
        foreach (var block in blocks)
        {
            Destroy(block.gameObject);
        }
        blocks.Clear();

        var connections = new List<ConnectionData>();
        if (program.robotActions != null)
        {
            foreach (var action in program.robotActions)
            {
                SpawnBlock(action);
                foreach (var toId in action.OutputConnections)
                {
                    connections.Add(new ConnectionData(action.InstanceId, toId));
                }
                action.OutputConnections.Clear();
            }
        }
        connectionManager.RebuildFromData(connections, FindBlockById);

        OnContentChanged?.Invoke();
    }

    /// <summary>
    /// Null when no block on the panel has this InstanceId.
    /// </summary>
    public RobotActionData GetRobotActionDataById(string instanceId)
    {
        ActionBlockUI block = FindBlockById(instanceId);
        return block != null ? block.Data : null;
    }

    public List<RobotActionData> GetRobotActionsOnPanel()
    {
        var list = new List<RobotActionData>();
        foreach (var block in blocks)
        {
            list.Add(block.Data);
        }
        return list;
    }

    private ActionBlockUI FindBlockById(string instanceId)
    {
        return blocks.Find(b => b.Data.InstanceId == instanceId);
    }

    private void SpawnBlock(RobotActionData data)
    {
        ActionBlockUI block = Instantiate(blockPrefab, content);
        block.Setup(data);
        blocks.Add(block);
    }

    /// <summary>
    /// Removes the selected block with its links in both directions.
    /// </summary>
    private void DeleteBlock(ActionBlockUI block)
    {
        string id = block.Data.InstanceId;
        connectionManager.RemoveConnectionsRelatedFrom(id);
        connectionManager.RemoveConnectionsRelatedTo(id);
        blocks.Remove(block);
        Destroy(block.gameObject);
        OnContentChanged?.Invoke();
    }
}
