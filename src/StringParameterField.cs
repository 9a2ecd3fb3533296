/*
 * Edits one text ParameterData in a TMP_InputField. The parameter's MaxLength is applied both as
 * the field's character limit and again when committing. Each finished edit is stored with
 * SetString and echoed back from ValueAsString.
 */
using UnityEngine;
using TMPro;
using GallebexRpg.Minigames.Robot;

public class StringParameterField : MonoBehaviour, IParameterField
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private TMP_InputField inputField;

    [Tooltip("Optional placeholder text component.")]
    [SerializeField] private TMP_Text placeholder;

    private ParameterData bound;

    private void Awake()
    {
        if (inputField == null) Debug.LogWarning("StringParameterField: inputField is not assigned.", this);
    }

    public void Bind(ParameterData data)
    {
        Unbind();
        bound = data;
        if (label != null) label.text = data.DisplayName;

        // When the stored text is empty, the placeholder is blanked, so the box shows nothing
        // instead of a hint.
        if (placeholder != null && string.IsNullOrEmpty(data.ValueAsString))
        {
            placeholder.text = "";
        }

        if (inputField != null)
        {
            // Constant parameters are displayed but cannot be edited.
            inputField.interactable = !bound.isConstant;
            inputField.onEndEdit.AddListener(OnEndEdit);
            // A MaxLength of zero or less means no limit, and clears a limit from an earlier bind.
            inputField.characterLimit = Mathf.Max(0, data.MaxLength);
            inputField.text = data.ValueAsString;
        }
    }

    private void OnEndEdit(string text)
    {
        if (bound == null) return;

        // Trimming here keeps the stored text within MaxLength whatever the input field allowed:
        // with MaxLength 5, "robotics" is stored as "robot".
        if (bound.MaxLength > 0 && text.Length > bound.MaxLength)
        {
            text = text.Substring(0, bound.MaxLength);
        }

        bound.SetString(text);
        if (inputField != null)
        {
            // The box is refilled from the stored value, so it matches what the parameter actually
            // kept.
            inputField.text = bound.ValueAsString;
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
