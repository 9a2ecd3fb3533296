using UnityEngine;

/// <summary>
/// Tool mounted on a robot; its id picks the tool's own action presets besides the "base" ones.
/// </summary>
[System.Serializable]
public class RobotTool
{
    [Tooltip("Matched against RobotActionPreset.robotComponentId.")]
    public string toolId;
}
