using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Builds draggable library items from a catalog of actions and forwards drops to the programming
/// panel by catalog Id.
/// </summary>
public class ActionLibraryUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ProgrammingPanelController programmingPanelController;

    // Контейнер, куди будуть створюватись елементи бібліотеки
    [SerializeField] private RectTransform itemsContainer;
    // Префаб елементу (ActionLibraryItemUI)
    [SerializeField] private GameObject itemPrefab;
    // Опціонально: префаб "привида" під час drag
    [SerializeField] private RectTransform dragGhostPrefab;
    // Canvas root — щоб переводити координати
    private Canvas rootCanvas;

    // Локальний каталог доступних дій (id -> data)
    private Dictionary<string, RobotActionData> actionsById = new Dictionary<string, RobotActionData>();

    private void Awake()
    {
        // Знайдемо базовий Canvas
        rootCanvas = GetComponentInParent<Canvas>();
    }

    /// <summary>
    /// Побудувати бібліотеку за вказаним каталогом.
    /// </summary>
    public void BuildFromSource(List<RobotActionData> listToUse)
    {
        // Cleared before the null check so a null source leaves the catalog empty as well as the
        // item list.
        actionsById.Clear();

        if (listToUse == null)
        {
            Debug.LogWarning("ActionLibraryUI: No actions source found. Assign actionsSource or expose actionList/GetActionList in your ProgrammingPanelController.");
            ClearItems();
            return;
        }

        foreach (var a in listToUse)
        {
            if (a == null) continue;
            // The first entry with a given Id wins; later duplicates are dropped silently.
            if (!actionsById.ContainsKey(a.Id))
                actionsById[a.Id] = a;
        }

        RebuildUI();
    }

    private void ClearItems()
    {
        if (itemsContainer == null) return;
        foreach (Transform t in itemsContainer)
        {
            // Destroy is deferred to the end of the frame, so RebuildUI adds new items while the
            // old ones are still children for this frame.
            Destroy(t.gameObject);
        }
    }

    private void RebuildUI()
    {
        ClearItems();

        if (itemsContainer == null || itemPrefab == null)
        {
            Debug.LogWarning("ActionLibraryUI: itemsContainer or itemPrefab not assigned.");
            return;
        }

        // Items appear in dictionary enumeration order, which is not guaranteed to match the order
        // of the source list.
        foreach (var kv in actionsById)
        {
            var go = Instantiate(itemPrefab, itemsContainer);
            var item = go.GetComponent<ActionLibraryItemUI>();
            if (item == null)
            {
                Debug.LogError("ActionLibraryUI: itemPrefab does not contain ActionLibraryItemUI.");
                // A prefab without ActionLibraryItemUI yields one error and one destroyed instance
                // per catalog action.
                Destroy(go);
                continue;
            }

            // Передаємо дані і посилання на коллекцію UI
            item.Setup(kv.Value, this, dragGhostPrefab, rootCanvas);
        }
    }

    // Викликається ActionLibraryItemUI коли дроп відбувся (в координатах UI)
    public void OnItemDropped(string actionId, Vector2 screenPosition)
    {
        // Only ids that were accepted by BuildFromSource can spawn a block; unknown ids are logged
        // and ignored.
        if (string.IsNullOrEmpty(actionId)) return;
        // Перевіряємо, що дія з таким id є в каталозі
        if (!actionsById.TryGetValue(actionId, out RobotActionData data))
        {
            Debug.LogWarning($"ActionLibraryUI: action id '{actionId}' not found.");
            return;
        }

        // Спавн блоку в ProgrammingPanel — ми дамо об'єкт та позицію в UI
        if (programmingPanelController != null)
        {
            programmingPanelController.TrySpawnBlockAtScreenPosition(actionId, screenPosition);
        }
    }
}
