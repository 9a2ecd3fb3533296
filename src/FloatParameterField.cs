/*
 * Edits one float ParameterData through a TMP_InputField and commits only when editing ends. The
 * box always ends up showing the parameter's own ValueAsString rather than the raw typed text.
 */
using UnityEngine;
using TMPro;
using GallebexRpg.Minigames.Robot;

public class FloatParameterField : MonoBehaviour, IParameterField
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private TMP_InputField inputField;

    private ParameterData bound;

    private void Awake()
    {
        if (inputField == null) Debug.LogWarning("FloatParameterField: inputField is not assigned.", this);
    }

    public void Bind(ParameterData data)
    {
        Unbind();
        bound = data;
        if (label != null) label.text = data.DisplayName;

        if (inputField != null)
        {
            // Constant parameters are shown but cannot be edited.
            inputField.interactable = !bound.isConstant;
            inputField.text = data.ValueAsString;
            inputField.onEndEdit.AddListener(OnEndEdit);
        }
    }

    private void OnEndEdit(string text)
    {
        if (bound == null) return;
        if (float.TryParse(text, out float val))
        {
            bound.SetFloat(val);
            // After a successful parse, the box is refilled from the stored value, so it shows the
            // value as the parameter keeps it.
            if (inputField != null) inputField.text = bound.ValueAsString;
        }
        else
        {
            // Text that does not parse is dropped and the last stored value is restored; the
            // parameter stays unchanged.
            if (inputField != null) inputField.text = bound.ValueAsString;
        }
    }

    public void Unbind()
    {
        if (inputField != null)
        {
            inputField.onEndEdit.RemoveListener(OnEndEdit);
        }
        bound = null;
    }
}
