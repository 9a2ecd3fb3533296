/*
 * Keeps two labels showing the chip being programmed and the action count against its limit. While
 * enabled, it listens for the panel's content changes and for the manager's programming start.
 * Each time, it pulls fresh values from ProgrammingManager rather than taking them from the event.
 */
using TMPro;
using UnityEngine;

public class ProgrammingInfoUI : MonoBehaviour
{
    [SerializeField] private TMP_Text programmingChipNameT;
    [SerializeField] private TMP_Text actionsCountT;

    [SerializeField] private string chipNameFormat = "Программируем: {0}";
    [SerializeField] private string actionsCountFormat = "Действий: {0}/{1}";

    [SerializeField] private ProgrammingManager programmingManager;
    [SerializeField] private ProgrammingPanelController programmingPanelController;

    private void OnEnable()
    {
        // Both references must be assigned before the component is enabled. Subscribing here and
        // unsubscribing in OnDisable means a disabled info panel receives no updates.
        programmingPanelController.OnContentChanged += UpdateInfo;
        programmingManager.OnStartProgramming += UpdateInfo;
    }

    private void OnDisable()
    {
        programmingPanelController.OnContentChanged -= UpdateInfo;
        programmingManager.OnStartProgramming -= UpdateInfo;
    }

    public void UpdateInfo()
    {
        SetInfo(
            programmingManager.GetCurrentChipName(),
            programmingManager.GetActionsOnPanelCount(),
            programmingManager.maxActionCount);
    }

    public void SetInfo(string chipId, int actionsCount, int maxActions)
    {
        programmingChipNameT.text = string.Format(chipNameFormat, chipId);
        // With the default format, 3 actions and a limit of 10 end the label with 3/10.
        actionsCountT.text = string.Format(actionsCountFormat, actionsCount, maxActions);
    }
}
