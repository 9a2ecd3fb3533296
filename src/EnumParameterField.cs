/*
 * Shows one enum ParameterData as a TMP_Dropdown. Bind fills the options from EnumOptions and
 * selects the stored index, and later selections are forwarded through SetEnumIndex until Unbind
 * removes the listener.
 */
using UnityEngine;
using TMPro;
using GallebexRpg.Minigames.Robot;
using System.Collections.Generic;

public class EnumParameterField : MonoBehaviour, IParameterField
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private TMP_Dropdown dropdown;

    private ParameterData bound;

    private void Awake()
    {
        if (dropdown == null) Debug.LogWarning("EnumParameterField: dropdown is not assigned.", this);
    }

    public void Bind(ParameterData data)
    {
        Unbind();
        bound = data;
        if (label != null) label.text = data.DisplayName;

        if (dropdown != null)
        {
            dropdown.interactable = !bound.isConstant;
            dropdown.ClearOptions();
            var options = new List<string>(data.EnumOptions ?? new List<string>());
            // A null or empty option list still gets one placeholder entry, so the clamp range
            // below is 0..0 rather than 0..-1.
            if (options.Count == 0) options.Add("<empty>");
            dropdown.AddOptions(options);
            int idx = data.GetEnumIndex();
            // Clamping keeps an out-of-range stored index on a real entry: with three options, a
            // stored 5 shows option 2. This is not written back, because the listener is added
            // afterwards.
            dropdown.value = Mathf.Clamp(idx, 0, options.Count - 1);
            dropdown.onValueChanged.AddListener(OnDropdownChanged);
        }
    }

    private void OnDropdownChanged(int idx)
    {
        if (bound == null) return;
        bound.SetEnumIndex(idx);
    }

    public void Unbind()
    {
        if (dropdown != null)
        {
            dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
        }
        bound = null;
    }
}
