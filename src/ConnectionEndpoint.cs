using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Input or output handle on a block; outputs start connections on press, inputs drop their
/// incoming links on press.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ConnectionEndpoint : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,
    IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum EndpointRole { Input, Output }

    [Tooltip("Role of this endpoint.")]
    [SerializeField] private EndpointRole role;

    [Tooltip("Reference to parent block (set in prefab or at runtime).")]
    [SerializeField] private ActionBlockUI parentBlock;

    public ActionBlockUI ParentBlock => parentBlock;

    private ConnectionManager manager;

    private bool isPointerOver;
    private bool isConnected;

    private void Awake()
    {
        manager = Object.FindFirstObjectByType<ConnectionManager>();
        if (parentBlock == null)
            parentBlock = GetComponentInParent<ActionBlockUI>();
    }

    // Pointer interactions
    public void OnPointerDown(PointerEventData eventData)
    {
        if (role == EndpointRole.Output)
        {
            // Start a new connection from this output
            if (manager != null)
            {
                // An output keeps at most one outgoing link: pressing it again removes its
                // existing links before drawing a new one, links restored or created in code too.
                if (isConnected || manager.GetAllConnectionData().Exists(c => c.FromActionId == parentBlock.Data.InstanceId)) {
                    // Очищаємо попередні зв'язки
                    manager.RemoveConnectionsRelatedFrom(parentBlock.Data.InstanceId);
                }
                manager.StartConnectionFrom(this);
                // Do not register drag handlers here — ConnectionManager will listen for pointer up events via UI raycasts
            }
        }
        else // Input
        {
            if (manager == null) return;
            // input click: if there's already a connection to this input, remove it
            manager.RemoveConnectionsRelatedTo(parentBlock.Data.InstanceId);
        }
    }

    // Called on pointer up (end of potential connection). We'll try to complete the connection if an Input endpoint is under the pointer.
    public void OnPointerUp(PointerEventData eventData)
    {
        // Consuming the event keeps the pointer-up from also reaching handlers behind the
        // endpoint.
        eventData.Use();

        if (manager == null)
        {
            Debug.LogWarning("ConnectionEndpoint: ConnectionManager not found.", this);
            return;
        }

        // We need to find which Input endpoint is under the pointer at the moment of release.
        // Use EventSystem raycast to find objects under the pointer and look for ConnectionEndpoint on them.
        var ped = new PointerEventData(EventSystem.current) { position = eventData.position };
        var results = new List<RaycastResult>();
        // The first endpoint hit is used even if it is an output; that case then cancels instead
        // of looking deeper.
        EventSystem.current.RaycastAll(ped, results);

        ConnectionEndpoint foundInput = null;
        foreach (var rr in results)
        {
            if (rr.gameObject == null) continue;
            var ep = rr.gameObject.GetComponent<ConnectionEndpoint>();
            if (ep != null)
            {
                foundInput = ep;
                break;
            }
        }

        if (foundInput != null && foundInput != this && foundInput.role == EndpointRole.Input)
        {
            // isConnected only becomes true on success; a cancel in the else branch leaves the
            // previous value.
            manager.TryCompleteConnectionOn(foundInput, out isConnected);
        }
        else
        {
            // no valid target — cancel
            manager.CancelTempConnectionIfAny();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) => isPointerOver = true;
    public void OnPointerExit(PointerEventData eventData) => isPointerOver = false;

    // Drag handlers only consume the events (not used by ConnectionManager)
    public void OnBeginDrag(PointerEventData eventData) => eventData.Use();
    /// <summary>
    /// Consuming drag events stops parent ScrollRects or draggable blocks from moving while a line
    /// is drawn.
    /// </summary>
    public void OnDrag(PointerEventData eventData) => eventData.Use();
    public void OnEndDrag(PointerEventData eventData) => eventData.Use();
}
