/*
 * Keeps every link between action blocks in one list that pairs each ConnectionData with its line
 * object, so data and visuals are added and removed together. An output endpoint calls
 * StartConnectionFrom on press, which spawns a temporary line that Update drags to the mouse each
 * frame. On release the endpoint calls either TryCompleteConnectionOn, which finalizes that line
 * and stores the pair, or CancelTempConnectionIfAny, which destroys it. CreateConnection and
 * RebuildFromData build finished links directly, and GetAllConnectionData hands out the data side
 * for saving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConnectionManager : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Parent rect transform for connection lines (should be in same Canvas and coordinate space as blocks/content).")]
    [SerializeField] private RectTransform linesRoot;

    [Tooltip("Connection line prefab (ConnectionLineUI).")]
    [SerializeField] private ConnectionLineUI linePrefab;

    [Tooltip("Reference to ProgrammingPanelController (optional, for conversions or events).")]
    [SerializeField] private ProgrammingPanelController programmingPanel;

    // active temp line while dragging
    private ConnectionLineUI tempLine;
    /// <summary>
    /// Output endpoint the pending drag began on; it is set and cleared together with tempLine.
    /// </summary>
    private ConnectionEndpoint pendingFromEndpoint;

    // дані зв'язків разом з їх візуальними лініями
    private readonly List<(ConnectionData data, ConnectionLineUI visual)> connections = new List<(ConnectionData, ConnectionLineUI)>();

    // For persistence/access
    public event System.Action<ConnectionData> OnConnectionCreated;
    /// <summary>
    /// Raised only by RemoveConnection; the removals by id further down drop links without raising
    /// it.
    /// </summary>
    public event System.Action<ConnectionData> OnConnectionRemoved;

    private void Awake()
    {
        if (linesRoot == null) Debug.LogError("ConnectionManager: linesRoot is not assigned.", this);
        if (linePrefab == null) Debug.LogError("ConnectionManager: linePrefab is not assigned.", this);
    }

    private void Update()
    {
        if (tempLine != null)
        {
            // The loose end follows the mouse in screen coordinates until the drag is completed or
            // cancelled.
            tempLine.SetTempEndScreenPosition(Input.mousePosition);
        }
    }

    // called by endpoint (output) on pointer down
    public void StartConnectionFrom(ConnectionEndpoint fromEndpoint)
    {
        if (fromEndpoint == null) return;
        // only one pending at a time: cancel existing temp lines
        CancelTempConnectionIfAny();

        // The cancel call above has already destroyed any earlier temporary line, so a second
        // press leaves no stray line behind.
        pendingFromEndpoint = fromEndpoint;
        tempLine = Object.Instantiate(linePrefab, linesRoot);
        var rt = fromEndpoint.GetComponent<RectTransform>();
        // pass anchor for coords; initial end unknown
        tempLine.Initialize(rt, null);
    }

    /// <summary>
    /// isConnect tells the calling endpoint whether a link was stored; it is false on every early
    /// return.
    /// </summary>
    public void TryCompleteConnectionOn(ConnectionEndpoint toEndpoint, out bool isConnect)
    {
        // set out var to  "do nothing"
        isConnect = false;
        Debug.Log("TryCompleteConnection");

        // Each failure path cancels, so the temporary line never outlives a failed release.
        if (pendingFromEndpoint == null || tempLine == null)
        {
            CancelTempConnectionIfAny();
            return;
        }

        if (pendingFromEndpoint == toEndpoint)
        {
            CancelTempConnectionIfAny();
            return;
        }

        // Ids come from the blocks' InstanceId, not the catalog Id; a missing block or data yields
        // null and the drag is cancelled.
        string fromId = pendingFromEndpoint.ParentBlock?.Data?.InstanceId;
        string toId = toEndpoint.ParentBlock?.Data?.InstanceId;
        if (string.IsNullOrEmpty(fromId) || string.IsNullOrEmpty(toId))
        {
            CancelTempConnectionIfAny();
            return;
        }

        isConnect = true;

        // Create final ConnectionData and persist visual mapping
        var data = new ConnectionData(fromId, toId);
        var toRT = toEndpoint.GetComponent<RectTransform>();
        // The temporary line becomes the permanent one, now tracking the input's RectTransform
        // instead of the mouse.
        tempLine.FinalizeAsConnection(toRT, fromId, toId);

        // Register visual + data
        connections.Add((data, tempLine));
        OnConnectionCreated?.Invoke(data);

        // clear pending temp reference
        tempLine = null;
        // Clearing both references stops Update from moving the finished line and keeps a later
        // cancel from destroying it.
        pendingFromEndpoint = null;
    }

    // cancel pending drag
    public void CancelTempConnectionIfAny()
    {
        if (tempLine != null)
        {
            // Destroy takes effect at end of frame, but the fields below are cleared at once, so
            // the pending state is empty immediately.
            Object.Destroy(tempLine.gameObject);
        }
        tempLine = null;
        pendingFromEndpoint = null;
    }

    // Create connection programmatically (from persisted data), returns the ConnectionData created (or null)
    public ConnectionData CreateConnection(ConnectionEndpoint fromEndpoint, ConnectionEndpoint toEndpoint)
    {
        // Returns null without creating a line when either endpoint is missing, both are the same,
        // or either block lacks an instance id.
        if (fromEndpoint == null || toEndpoint == null) return null;
        if (fromEndpoint == toEndpoint) return null;

        string fromId = fromEndpoint.ParentBlock?.Data?.InstanceId;
        string toId = toEndpoint.ParentBlock?.Data?.InstanceId;
        if (string.IsNullOrEmpty(fromId) || string.IsNullOrEmpty(toId)) return null;

        var line = Object.Instantiate(linePrefab, linesRoot);

        var fromRT = fromEndpoint.GetComponent<RectTransform>();   
        var toRT = toEndpoint.GetComponent<RectTransform>();

        // Initialize draws once with both ends fixed, then FinalizeAsConnection stamps the ids the
        // saved program refers to.
        line.Initialize(fromRT, toRT);
        line.FinalizeAsConnection(toRT, fromId, toId);

        var data = new ConnectionData(fromId, toId);

        connections.Add((data, line));
        OnConnectionCreated?.Invoke(data);

        return data;
    }

    // Remove a connection (both visual and data) — only from manager list now
    public bool RemoveConnection(ConnectionData data)
    {
        // Matches by id pair rather than by reference, so a new ConnectionData with equal ids
        // removes the stored one; only the first match is removed.
        int foundIdx = connections.FindIndex(x => x.data.FromActionId == data.FromActionId && x.data.ToActionId == data.ToActionId);
        if (foundIdx < 0) return false;

        var tuple = connections[foundIdx];
        if (tuple.visual != null)
            Object.Destroy(tuple.visual.gameObject);

        
        connections.RemoveAt(foundIdx);
        OnConnectionRemoved?.Invoke(data);
        return true;
    }

    public void RemoveConnectionsRelatedFrom(string actionId)
    {
        // Walks backwards so RemoveAt does not shift unvisited entries; with matches at indices 1
        // and 2, index 2 goes first and index 1 stays in place.
        for (int i = connections.Count - 1; i >= 0; i--)
        {
            if (connections[i].data.FromActionId == actionId)
            {
                Object.Destroy(connections[i].visual.gameObject);
                connections.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Same backward walk on the target side; an input endpoint calls it on press to clear its
    /// incoming links.
    /// </summary>
    public void RemoveConnectionsRelatedTo(string actionId)
    {
        for (int i = connections.Count - 1; i >= 0; i--)
        {
            if (connections[i].data.ToActionId == actionId)
            {
                Object.Destroy(connections[i].visual.gameObject);
                connections.RemoveAt(i);
            }
        }
    }

    // Get list of ConnectionData (for saving)
    public List<ConnectionData> GetAllConnectionData()
    {
        // A new list is returned on each call, but its items are the stored ConnectionData objects
        // themselves.
        var list = new List<ConnectionData>();
        foreach (var t in connections) list.Add(t.data);
        return list;
    }

    // Rebuild all visuals from data (on opening saved program) and restore dataList
    public void RebuildFromData(List<ConnectionData> dataList, System.Func<string, ActionBlockUI> findBlockById)
    {
        // remove existing visuals
        for (int i = connections.Count - 1; i >= 0; i--)
        {
            if (connections[i].visual != null) Object.Destroy(connections[i].visual.gameObject);
        }
        connections.Clear();

        // A null list leaves the manager empty after the clearing above.
        if (dataList == null) return;
        foreach (var d in dataList)
        {
            // If findBlockById is null, every entry is skipped, as is any entry whose block is not
            // found.
            var fromBlock = findBlockById?.Invoke(d.FromActionId);
            var toBlock = findBlockById?.Invoke(d.ToActionId);
            if (fromBlock == null || toBlock == null) continue;

            var line = Object.Instantiate(linePrefab, linesRoot);

            // Endpoints are taken from the blocks' output and input points rather than from
            // ConnectionEndpoint components.
            line.Initialize(fromBlock.GetOutputPoint(), toBlock.GetInputPoint());
            line.FinalizeAsConnection(toBlock.GetInputPoint(), d.FromActionId, d.ToActionId);

            // The saved object itself is stored, and no OnConnectionCreated is raised for restored
            // links.
            connections.Add((d, line));
        }
    }
}
