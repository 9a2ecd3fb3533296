/*
 * Edits one integer ParameterData through a TMP_InputField restricted to integer characters. A
 * value is committed through SetInt when editing ends, and the box is then refilled from
 * ValueAsString.
 */
using UnityEngine;
using TMPro;
using GallebexRpg.Minigames.Robot;

public class IntParameterField : MonoBehaviour, IParameterField
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private TMP_InputField inputField;

    private ParameterData bound;

    private void Awake()
    {
        if (inputField == null) Debug.LogWarning("IntParameterField: inputField is not assigned.", this);
    }

    public void Bind(ParameterData data)
    {
        Unbind();
        bound = data;
        if (label != null) label.text = data.DisplayName;

        if (inputField != null)
        {
            inputField.interactable = !bound.isConstant;
            // The integer content type narrows what can be typed, but the parse check below is
            // still needed. An empty box, or a number beyond int range such as 99999999999, still
            // fails it.
            inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            inputField.text = data.ValueAsString;
            inputField.onEndEdit.AddListener(OnEndEdit);
        }
    }

    private void OnEndEdit(string text)
    {
        if (bound == null) return;
        // Only text that parses is stored; either way, the box ends up showing the parameter's
        // current value.
        if (int.TryParse(text, out int val))
        {
            bound.SetInt(val);
            if (inputField != null) inputField.text = bound.ValueAsString;
        }
        else
        {
            // On failure, the typed text is replaced by the last stored value and the parameter is
            // untouched.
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
