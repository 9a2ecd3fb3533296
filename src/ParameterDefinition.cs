/// <summary>
/// Serializable parameter description: a name, a type, and one default value for each value kind.
/// </summary>
[System.Serializable]
public class ParameterDefinition
{
    public string name;
    public ParameterType type;
    public int defaultEnumIndex;
    public int defaultInt = 1;
    public float defaultFloat = 1f;
    public bool defaultBool = true;
    public string defaultString = "HelloWorld!";
}
