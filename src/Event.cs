using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Содержит данные о запущенном событии (инициатор события, ссылки на менеджера и т.п.)
/// </summary>
public class EventContext
{
    public GameObject initiator;
    public EventManager manager;
    public EventSequence sequence;
    public EventBlackboard blackboard;
    public Camera mainCamera;
    /// <summary>
    /// Actions poll this flag each frame; setting it stops nothing by itself.
    /// </summary>
    public bool cancelRequested;
    /// <summary>Movement проигрывателя инициатора, если нужен</summary>
    public MovementController Movement => initiator != null ? initiator.GetComponent<MovementController>() : null;
}

/// <summary>
/// Компонент последовательности событий — тот же GameObject может содержать несколько EventActionComponent
/// </summary>
[DisallowMultipleComponent]
public class EventSequence : MonoBehaviour
{
    [Tooltip("Id для идентификации (опционально)")]
    public string sequenceId;

    [Tooltip("Если true — при запуске последовательности будет заблокировано движение инициатора (если есть MovementController)")]
    public bool lockPlayerDuring = true;

    /// <summary>
    /// Возвращает список действий в том порядке, в котором они были добавлены в инспекторе.
    /// GetComponents возвращает компоненты в порядке их добавления (LIFO не используется),
    /// поэтому порядок корректен — не делаем перестановок.
    /// </summary>
    public List<EventActionComponent> GetActionsInOrder()
    {
        // The object's own components come first, then each direct child's components in sibling
        // order. Grandchildren are not collected here.
        List<EventActionComponent> list = new List<EventActionComponent>();

        // Компоненты, висящие непосредственно на объекте последовательности (в порядке AddComponent).
        EventActionComponent[] local = GetComponents<EventActionComponent>();
        foreach (var a in local) list.Add(a);

        // Дочерние объекты (каждый ребёнок трактуется как отдельный шаг, в порядке иерархии).
        // Все EventActionComponent-компоненты, добавленные на ребёнке.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            EventActionComponent[] acts = child.GetComponents<EventActionComponent>();
            foreach (var a in acts) list.Add(a);
        }

        return list;
    }
}
