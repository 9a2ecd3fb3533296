using UnityEngine;
using System.Collections.Generic;

// Тип параметра: визначає як це поле рендерити в UI
public enum ParameterType
{
    Int,
    Float,
    Bool,
    String,   // текст із обмеженням довжини
    Enum      // список опцій
}

[System.Serializable]
public class ParameterData
{
    /// <summary>
    /// Key is what RobotActionData.GetParameter matches on.
    /// </summary>
    public string Key;                 // унікальний ключ, ("Angles", "Endpoint", "Intensity")
    public string DisplayName;         // Інтерфейсна назва
    public ParameterType Type;        // Тип параметру
    public string ValueAsString;       // Значення, що показується на панелі параметрів(кожен тип обробляється окремо)
    public bool isConstant;            // Чи є константним значенням або віно буде введенне під час виконання
    public int MaxLength;             // Обмеження довжини для String (0 -> без ліміту)
    public List<string> EnumOptions = new List<string>(); // Список можливих варіантів для Enum

    public ParameterData() { }

    public ParameterData(string key, string displayName, ParameterType type, bool isConst)
    {
        Key = key;
        DisplayName = displayName;
        isConstant = isConst;
        Type = type;
        // Set in the constructor, when EnumOptions is still empty, so an Enum parameter starts as
        // an empty string.
        ValueAsString = GetDefaultStringForType(type);
    }

    // Дефолтні строки для різних типів
    private string GetDefaultStringForType(ParameterType type)
    {
        switch (type)
        {
            case ParameterType.Int: return "0";
            case ParameterType.Float: return "0.0";
            case ParameterType.Bool: return "false";
            case ParameterType.Enum: return (EnumOptions != null && EnumOptions.Count > 0) ? EnumOptions[0] : "";
            case ParameterType.String: return "";
            default: return "";
        }
    }

    // Методи для отримання значень певного типу
    public int GetInt()
    {
        // Unparsable text reads back as 0; the parse uses the current culture.
        if (int.TryParse(ValueAsString, out int v)) return v;
        return 0;
    }

    public void SetInt(int v) => ValueAsString = v.ToString();

    public float GetFloat()
    {
        if (float.TryParse(ValueAsString, out float v)) return v;
        return 0f;
    }

    /// <summary>
    /// ToString uses the current culture, so a comma decimal separator may not parse back in
    /// another culture.
    /// </summary>
    public void SetFloat(float v) => ValueAsString = v.ToString();

    public bool GetBool()
    {
        if (bool.TryParse(ValueAsString, out bool v)) return v;
        return false;
    }

    /// <summary>
    /// Lowercased so it matches the "false" default; bool.TryParse accepts either case.
    /// </summary>
    public void SetBool(bool v) => ValueAsString = v.ToString().ToLower();

    public string GetString() => ValueAsString;

    public void SetString(string v)
    {
        // A null v throws here; MaxLength 0 or less means no limit, e.g. MaxLength 3 turns "servo"
        // into "ser".
        if (MaxLength > 0 && v.Length > MaxLength)
            v = v.Substring(0, MaxLength);
        ValueAsString = v;
    }

    public int GetEnumIndex()
    {
        if (EnumOptions == null || EnumOptions.Count == 0) return 0;
        int idx = EnumOptions.IndexOf(ValueAsString);
        // A value not among the options reports index 0, the same as the first option.
        return idx < 0 ? 0 : idx;
    }

    public void SetEnumIndex(int index)
    {
        if (EnumOptions == null || EnumOptions.Count == 0)
        {
            ValueAsString = "";
            return;
        }
        // Out-of-range indexes are clamped, e.g. -1 selects the first option and 99 the last.
        index = Mathf.Clamp(index, 0, EnumOptions.Count - 1);
        ValueAsString = EnumOptions[index];
    }
}
