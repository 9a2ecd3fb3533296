using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// One action on the programming panel: shows its name and icon, is selected by a click and moved
/// by a drag, and carries the input and output endpoints its links attach to.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ActionBlockUI : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    [Header("View")]
    [SerializeField] private TMP_Text title;
    [SerializeField] private Image icon;

    [Header("Endpoints")]
    [Tooltip("Endpoint that incoming links end on.")]
    [SerializeField] private ConnectionEndpoint inputEndpoint;
    [Tooltip("Endpoint that outgoing links start from.")]
    [SerializeField] private ConnectionEndpoint outputEndpoint;

    /// <summary>
    /// The action this block shows; edits in the parameters panel and moves change it directly.
    /// </summary>
    public RobotActionData Data { get; private set; }

    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Shows the action's name and icon and places the block at its stored Position.
    /// </summary>
    public void Setup(RobotActionData data)
    {
        Data = data;
        if (title != null) title.text = data.TypeName;
        if (icon != null) icon.sprite = data.icon;
        rectTransform.anchoredPosition = data.Position;
    }

    public RectTransform GetInputPoint()
    {
        return inputEndpoint.GetComponent<RectTransform>();
    }

    public RectTransform GetOutputPoint()
    {
        return outputEndpoint.GetComponent<RectTransform>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ActionSelectionManager.Instance.Select(this);
    }

    /// <summary>
    /// Moves the block with the pointer and keeps Position in step, so it is saved where it was
    /// left.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        rectTransform.anchoredPosition += eventData.delta;
        Data.Position = rectTransform.anchoredPosition;
    }
}
