using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stretched and rotated UI image linking two RectTransforms, or one RectTransform and the mouse
/// while pending.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ConnectionLineUI : MonoBehaviour
{
    [SerializeField] private Image lineImage;        // UI Image, parented in Canvas space
    [SerializeField] private float lineThickness = 6f;
    private RectTransform rect;
    private RectTransform startPoint;
    private RectTransform endPoint;
    private Vector2 tempEndScreenPos = Vector2.zero;
    private Canvas rootCanvas;

    // store ids for persistence (set when final connected)
    public string FromActionId { get; private set; }
    public string ToActionId { get; private set; }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        if (lineImage == null)
            Debug.LogWarning("ConnectionLineUI: lineImage not assigned.", this);

        rootCanvas = GetComponentInParent<Canvas>();
    }

    // Called by manager after instantiation to set connected endpoints (fixed)
    public void Initialize(RectTransform start, RectTransform end = null)
    {
        startPoint = start;
        endPoint = end;
        UpdateVisual();
    }

    // called when tracking a pending connection (endPoint is unknown)
    public void SetTempEndScreenPosition(Vector2 screenPos)
    {
        tempEndScreenPos = screenPos;
        endPoint = null;
        UpdateVisual();
    }

    // called when a connection has been made and finalized
    public void FinalizeAsConnection(RectTransform end, string fromActionId = null, string toActionId = null)
    {
        endPoint = end;
        FromActionId = fromActionId;
        ToActionId = toActionId;
        UpdateVisual();
    }

    private void Update()
    {
        // Fixed lines are recomputed every frame so they follow blocks that move; pending lines
        // are driven by ConnectionManager.Update.
        if (startPoint != null && endPoint != null)
            UpdateVisual();
    }

    private void UpdateVisual()
    {
        if (startPoint == null) return;

        Vector3 fromWorld = startPoint.position;
        // The temporary end is already a screen position and is used as one below.
        Vector3 toWorld = (endPoint != null) ? endPoint.position : (Vector3)tempEndScreenPos;

        // Convert world pos to parent's local anchoredPosition.
        RectTransform parentRT = rect.parent as RectTransform;

        // get screen point of both ends
        Vector2 aScreen = RectTransformUtility.WorldToScreenPoint(rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera, fromWorld);
        Vector2 bScreen = endPoint == null ? tempEndScreenPos : RectTransformUtility.WorldToScreenPoint(rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera, toWorld);

        // convert both screen points to local coordinates for the parent rect
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, aScreen, rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera, out Vector2 aLocal);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, bScreen, rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera, out Vector2 bLocal);

        // compute line properties in parent's anchored space
        Vector2 delta = bLocal - aLocal;
        float length = delta.magnitude;
        // Clamped so a zero-length line keeps a tiny width instead of collapsing; atan2 of (0,0)
        // then gives angle 0.
        if (length < 0.001f) length = 0.001f;

        // position center at midpoint
        rect.anchoredPosition = aLocal + delta * 0.5f;
        // set width (x) and thickness (y)
        rect.sizeDelta = new Vector2(length, lineThickness);
        // rotation in degrees around Z
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        rect.localRotation = Quaternion.Euler(0f, 0f, angle);
    }
}
