/*
 * Mirrors one boolean ParameterData in a Toggle. Bind shows the value and locks the toggle for
 * constants, and each toggle change is written back through SetBool until Unbind detaches the
 * listener.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GallebexRpg.Minigames.Robot;

public class BoolParameterField : MonoBehaviour, IParameterField
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private Toggle toggle;

    private ParameterData bound;

    private void Awake()
    {
        if (toggle == null) Debug.LogWarning("BoolParameterField: toggle is not assigned.", this);
    }

    public void Bind(ParameterData data)
    {
        // Unbinding first keeps repeated binds of a reused field from stacking listeners.
        Unbind();
        bound = data;
        if (label != null) label.text = data.DisplayName;

        if (toggle != null)
        {
            toggle.interactable = !bound.isConstant;
            // isOn is set before subscribing, so showing the initial value never echoes back
            // through SetBool.
            toggle.isOn = data.GetBool();
            toggle.onValueChanged.AddListener(OnToggleChanged);
        }
    }

    private void OnToggleChanged(bool val)
    {
        if (bound == null) return;
        bound.SetBool(val);
    }

    public void Unbind()
    {
        if (toggle != null)
        {
            toggle.onValueChanged.RemoveListener(OnToggleChanged);
        }
        bound = null;
    }
}
