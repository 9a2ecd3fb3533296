using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GallebexRpg.Minigames.Robot;

/// <summary>
/// Single-selection controller: tracks one ActionBlockUI, shows the parameters panel under it and
/// handles Delete.
/// </summary>
public class ActionSelectionManager : MonoBehaviour
{
    public static ActionSelectionManager Instance { get; private set; }

    [Header("References")]
    [Tooltip("GraphicRaycaster on the canvas for UI raycasts.")]
    private GraphicRaycaster graphicRaycaster;

    [Tooltip("Parameters panel UI to show/hide and position.")]
    [SerializeField] private ParametersPanelUI parametersPanel;

    [SerializeField] private GameObject parametersPanelPrefab;

    [Tooltip("Optional programming panel controller (useful for special logic)")]
    [SerializeField] private ProgrammingPanelController programmingPanel;

    [Header("Settings")]
    [Tooltip("If true, clicking anywhere outside ActionBlockUI will deselect current selection.")]
    [SerializeField] private bool deselectOnBackgroundClick = true;

    // Поточний виділений блок (лише один)
    private ActionBlockUI selected;

    // Події, на які можна підписатися з інших скриптів
    public event Action<ActionBlockUI> OnSelected;      // викликається щоразу при зміні виділення (з новим блоком)
    public event Action<ActionBlockUI> OnDeselected;    // викликається при зняті виділення (передається null)
    public event Action<ActionBlockUI> OnRequestDelete; // викликається, наприклад, при Delete — підписники можуть обробити видалення

    private void Awake()
    {
        // Only the gameObject of a duplicate is destroyed; its Awake still continues to the
        // raycaster lookup.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
        }

        if (graphicRaycaster == null)
        {
            // Without a GraphicRaycaster, IsPointerOverActionBlock is always false, so every left
            // click deselects when deselectOnBackgroundClick is on.
            graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
        }
    }

    private void Update()
    {
        // Обробка кліку поза блоками: знімаємо виділення, якщо увімкнено
        if (deselectOnBackgroundClick)
        {
            // Runs on the same frame as a block's own click handling, so the check must see the
            // pointer over the block to avoid undoing a fresh Select.
            if (Input.GetMouseButtonDown(0) && !IsPointerOverActionBlock())
            {
                Deselect();
            }
        }

        // Обробка клавіші Delete
        if (selected != null && Input.GetKeyDown(KeyCode.Delete))
        {
            // Subscribers fully replace the default; with any subscriber attached, nothing is
            // destroyed here.
            if (OnRequestDelete != null)
            {
                OnRequestDelete.Invoke(selected);
            }
            else
            {
                DestroySelectedImmediate();
            }
        }
    }

    /// <summary>
    /// Публічний API: встановити виділення для даного блоку.
    /// Якщо вже був виділений інший — знімаємо його (з візуального ефекту).
    /// При виборі нового блоку — панель параметрів з'являється біля нього.
    /// </summary>
    public void Select(ActionBlockUI block)
    {
        if (block == null)
        {
            Deselect();
            return;
        }

        // Якщо вже цей блок є обраний — просто оновимо панель (якщо вона видима)
        if (selected == block)
        {
            EnsurePanelForSelected();
            return;
        }

        // знімаємо виділення з попереднього
        if (selected != null)
        {
            InternalDeselectSelected();
        }

        // Встановлюємо нове виділення
        selected = block;

        // Візуальний ефект (якщо реалізовано інтерфейс)
        HighlightSelectedBlock(selected, true);

        // Показати панель параметрів і позиціонувати її
        if (parametersPanel == null)
        {
            // Created lazily the first time and reused afterwards; parametersPanelPrefab must
            // carry ParametersPanelUI.
            parametersPanel = Instantiate(parametersPanelPrefab).GetComponent<ParametersPanelUI>();
        }

        // Show comes before positioning so the panel height read for the offset is the one after
        // Show.
        parametersPanel.Show(selected.Data);
        PositionParametersPanelUnderBlock(selected);

        // Сповіщаємо підписників
        OnSelected?.Invoke(selected);
    }

    /// <summary>
    /// Зняти виділення і сховати панель параметрів.
    /// </summary>
    public void Deselect()
    {
        if (selected == null) return;

        InternalDeselectSelected();
        selected = null;

        // OnDeselected always receives null, not the block that lost selection.
        parametersPanel?.Hide();

        OnDeselected?.Invoke(null);
    }

    // Внутрішній: знімає візуальне виділення з поточного selected
    private void InternalDeselectSelected()
    {
        if (selected == null) return;
        HighlightSelectedBlock(selected, false);
    }

    // Застосувати/знімати візуальний ефект на блоці.
    private void HighlightSelectedBlock(ActionBlockUI block, bool highlight)
    {
        // Якщо блок реалізує інтерфейс підсвітки — використовуємо його
        var selectableIface = block.GetComponent<ISelectableBlock>();
        if (selectableIface != null)
        {
            if (highlight) selectableIface.OnSelect();
            else selectableIface.OnDeselect();
            return;
        }

        var image = block.GetComponent<Image>();
        if (image != null)
        {
            if (highlight)
            {
                // Darkening by multiplication and restoring by division are exact inverses only if
                // the color was not changed in between; alpha is scaled too.
                image.color *= 0.9f;
            }
            else
            {
                image.color /= 0.9f;
            }
        }
    }

    // Позиціонування панелі: робимо її дочірньою до блоку і зсуваємо вниз на половину її висоти
    private void PositionParametersPanelUnderBlock(ActionBlockUI block)
    {
        if (parametersPanel == null || block == null) return;

        RectTransform panelRect = parametersPanel.GetComponent<RectTransform>();
        if (panelRect == null) return;

        // Offset by half the panel height, e.g. a 200-high panel sits at y = -100 relative to the
        // block's pivot.
        Vector3 blockPos = new Vector3(0, -panelRect.sizeDelta.y / 2);

        // Reparenting makes the panel move with the block, and means destroying the block also
        // destroys the panel.
        parametersPanel.transform.SetParent(block.transform);
        panelRect.anchoredPosition = blockPos;
    }

    public void EnsurePanelForSelected()
    {
        if (selected == null) return;
        if (parametersPanel != null)
        {
            parametersPanel.Show(selected.Data);
            PositionParametersPanelUnderBlock(selected);
        }
    }

    // Чи вказівник знаходиться над UI, що є частиною якогось ActionBlockUI.
    private bool IsPointerOverActionBlock()
    {
        if (graphicRaycaster == null) return false;

        PointerEventData ped = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        var results = new List<RaycastResult>();
        graphicRaycaster.Raycast(ped, results);

        foreach (var rr in results)
        {
            if (rr.gameObject == null) continue;
            // Перевіряємо, чи об'єкт належить якому-небудь ActionBlockUI
            var block = rr.gameObject.GetComponentInParent<ActionBlockUI>();
            if (block != null) return true;
        }

        return false;
    }

    // Видалення GameObject виділеного блоку (прямо зі сцени).
    public void DestroySelectedImmediate()
    {
        if (selected == null) return;
        // selected is cleared before Destroy so later Update calls stop reacting to Delete for
        // this block.
        var toDestroyGO = selected.gameObject;
        selected = null;
        parametersPanel?.Hide();
        Destroy(toDestroyGO);
        OnDeselected?.Invoke(null);
    }

    // Геттер
    public ActionBlockUI GetSelected() => selected;
}
