using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// One action in the library: shows its name and icon; dragging it shows a ghost under the pointer
/// and the drop hands the action's Id and the drop point to the library.
/// </summary>
public class ActionLibraryItemUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("View")]
    [SerializeField] private TMP_Text title;
    [SerializeField] private Image icon;

    private RobotActionData data;
    private ActionLibraryUI library;
    private RectTransform dragGhostPrefab;
    private Canvas rootCanvas;

    // Ghost shown during the current drag, if a ghost prefab was given
    private RectTransform ghost;

    /// <summary>
    /// dragGhostPrefab is optional; without it a drag shows nothing but still drops.
    /// </summary>
    public void Setup(RobotActionData data, ActionLibraryUI library, RectTransform dragGhostPrefab, Canvas rootCanvas)
    {
        this.data = data;
        this.library = library;
        this.dragGhostPrefab = dragGhostPrefab;
        this.rootCanvas = rootCanvas;

        if (title != null) title.text = data.TypeName;
        if (icon != null) icon.sprite = data.icon;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (dragGhostPrefab == null) return;
        ghost = Instantiate(dragGhostPrefab, rootCanvas.transform);
        ghost.position = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (ghost != null) ghost.position = eventData.position;
    }

    /// <summary>
    /// The ghost goes first; whether the drop point spawns a block is the panel's decision.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (ghost != null)
        {
            Destroy(ghost.gameObject);
            ghost = null;
        }
        library.OnItemDropped(data.Id, eventData.position);
    }
}
