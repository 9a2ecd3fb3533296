// Stand-in for TextMeshPro, not the package: text state and events only, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text is cut to characterLimit; the host ends an edit by invoking onEndEdit with the text.</summary>
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [SerializeField] string m_Text = "";
        public ContentType contentType;
        public int characterLimit;
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get => m_Text;
            // No change event is raised when text is set here, unlike TMP_InputField, which
            // invokes onValueChanged.
            set => m_Text = characterLimit > 0 && value != null && value.Length > characterLimit ? value.Substring(0, characterLimit) : value ?? "";
        }

        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }
    }

    /// <summary>Setting value keeps it within the options and raises onValueChanged when it changes.</summary>
    public class TMP_Dropdown : Selectable
    {
        [SerializeField] int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                int clamped = Mathf.Clamp(value, 0, options.Count - 1);
                if (clamped == m_Value) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (var option in optionList) options.Add(new OptionData { text = option });
        }

        [System.Serializable]
        public class OptionData
        {
            public string text;
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }
    }
}
