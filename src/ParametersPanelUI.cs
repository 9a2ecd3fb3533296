using System.Collections.Generic;
using UnityEngine;
using GallebexRpg.Minigames.Robot;

public class ParametersPanelUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject rootPanel;

    // fieldsContainer is used for instantiating prefabs (Layout should be set on it)
    [SerializeField] private RectTransform fieldsContainer;

    [SerializeField] private Canvas rootCanvas;

    // prefabs for specific parameter types — assign in inspector
    [Header("Prefabs per parameter type")]
    [SerializeField] private GameObject intParameterPrefab;
    [SerializeField] private GameObject floatParameterPrefab;
    [SerializeField] private GameObject boolParameterPrefab;
    [SerializeField] private GameObject enumParameterPrefab;
    [SerializeField] private GameObject stringParameterPrefab;

    private RobotActionData currentData;
    private RectTransform panelRect;

    // keep track of instantiated field GameObjects so we can unbind and destroy them
    private readonly List<GameObject> createdFieldGOs = new List<GameObject>();

    /// <summary>
    /// The panel starts hidden. When rootPanel is missing, positioning falls back to this object's
    /// rect, but Show would still throw on the null rootPanel.
    /// </summary>
    private void Awake()
    {
        if (rootPanel == null)
        {
            Debug.LogError("ParametersPanelUI: rootPanel is not assigned.");
        }

        // use the root panel's rect, or this object's rect if no root panel is assigned
        panelRect = rootPanel != null ? rootPanel.GetComponent<RectTransform>() : GetComponent<RectTransform>();

        // if rootCanvas wasn't assigned in inspector, try to find it in parents
        if (rootCanvas == null)
        {
            rootCanvas = GetComponentInParent<Canvas>();
        }

        if (rootPanel != null)
        {
            rootPanel.SetActive(false);
        }
    }

    /// <summary>
    /// A null action closes the panel instead of showing it empty.
    /// </summary>
    public void Show(RobotActionData data)
    {
        if (data == null) { Hide(); return; }

        currentData = data;
        rootPanel.SetActive(true);

        // Build UI from prefabs
        BuildFromPrefabs();
    }

    /// <summary>
    /// Every field is unbound before it is destroyed so its listeners no longer write into the
    /// ParameterData that was being edited.
    /// </summary>
    public void Hide()
    {
        // unbind and destroy any created field GameObjects
        foreach (var go in createdFieldGOs)
        {
            if (go == null) continue;

            var field = go.GetComponentInChildren<IParameterField>();
            if (field != null)
            {
                field.Unbind();
            }

            Destroy(go);
        }
        createdFieldGOs.Clear();

        // Clearing currentData means a later rebuild without Show builds nothing.
        currentData = null;
        if (rootPanel != null) rootPanel.SetActive(false);
    }

    // --- Building from prefabs and binding ---

    private void BuildFromPrefabs()
    {
        // Clear previously created fields
        ClearCreatedFields();

        // If no data or no parameters — nothing to build
        if (currentData == null || currentData.Parameters == null)
        {
            return;
        }

        // For each ParameterData, instantiate prefab and bind
        foreach (var param in currentData.Parameters)
        {
            // Parameter types without a prefab are skipped, so those values stay as stored but
            // cannot be edited here.
            GameObject prefab = GetPrefabForParameterType(param.Type);
            if (prefab == null)
            {
                Debug.LogWarning($"ParametersPanelUI: No prefab assigned for parameter type {param.Type}. Skipping parameter {param.Key}.");
                continue;
            }

            // Instantiate into fieldsContainer
            GameObject go = Instantiate(prefab, fieldsContainer, false);
            // The object is tracked before the interface check so that even a prefab without a
            // field component is destroyed on the next clear.
            createdFieldGOs.Add(go);

            var field = go.GetComponentInChildren<IParameterField>();
            if (field == null)
            {
                Debug.LogWarning($"ParametersPanelUI: Prefab {prefab.name} does not contain a component implementing IParameterField.");
                continue;
            }

            // Fields are bound to the live ParameterData instance, so edits change the action on
            // the panel directly with no separate apply step.
            field.Bind(param);
        }
    }

    private GameObject GetPrefabForParameterType(ParameterType type)
    {
        switch (type)
        {
            case ParameterType.Int: return intParameterPrefab;
            case ParameterType.Float: return floatParameterPrefab;
            case ParameterType.Bool: return boolParameterPrefab;
            case ParameterType.Enum: return enumParameterPrefab;
            case ParameterType.String: return stringParameterPrefab;
            default:
                return null;
        }
    }

    private void ClearCreatedFields()
    {
        foreach (var go in createdFieldGOs)
        {
            if (go == null) continue;

            var field = go.GetComponentInChildren<IParameterField>();
            if (field != null)
            {
                field.Unbind();
            }

            Destroy(go);
        }
        createdFieldGOs.Clear();
    }

    /// <summary>
    /// Places the panel's top centre at a screen point, clamped inside the canvas with a 10-unit
    /// margin at top and bottom.
    /// </summary>
    public void SetScreenPosition(Vector2 screenPosition)
    {
        if (panelRect == null || rootCanvas == null) return;
        RectTransform canvasRect = rootCanvas.GetComponent<RectTransform>();

        // Convert to local point using the canvas container
        Vector2 localPoint;
        // Overlay canvases need a null camera; other render modes convert through the canvas's
        // world camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPosition, rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera, out localPoint);

        // Anchor panel top-center at the target point (pivot top center)
        panelRect.pivot = new Vector2(0.5f, 1f);

        // Clamp so panel stays within canvas bounds
        Vector2 canvasSize = canvasRect.rect.size;
        float halfWidth = panelRect.rect.width * 0.5f;
        // Example: canvas 1920 wide, panel 400 wide gives an x range of -760 to 760, so both edges
        // stay on the canvas.
        float minX = -canvasSize.x * 0.5f + halfWidth;
        float maxX = canvasSize.x * 0.5f - halfWidth;

        Vector2 pos = localPoint;
        pos.x = Mathf.Clamp(pos.x, minX, maxX);
        float maxY = canvasSize.y * 0.5f - 10f;
        // Because the pivot is at the top, the lowest allowed y adds the whole panel height.
        // Example: canvas 1080 high, panel 300 high gives y from -230 to 530.
        float minY = -canvasSize.y * 0.5f + panelRect.rect.height + 10f;
        pos.y = Mathf.Clamp(pos.y, minY, maxY);

        panelRect.anchoredPosition = pos;
    }
}
