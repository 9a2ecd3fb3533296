/*
 * Asset holding the preset actions offered for programming, each tagged with a robot component id.
 * Lookups by Id hand out a fresh copy built by CloneAction. The caller can edit that copy's
 * parameters and connections without touching the asset's template.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RobotActionList", menuName = "Robot/Programming/RobotActionList")]
public class RobotActionPresetList : ScriptableObject
{
    public RobotActionPreset[] list;

    public RobotActionData GetActionById(string id)
    {
        for (int i = 0; i < list.Length; i++)
        {
            // The first preset whose Id matches wins. If none matches, a message is logged and
            // null is returned.
            if (list[i].robotActionData.Id == id)
            {
                return CloneAction(list[i].robotActionData);
            }
        }

        Debug.Log("RobotActionList: Not found RobotAction with ID == " + id);
        return null;
    }

    // Clone parameter lists so changes to actions on the panel don't modify the template.
    public RobotActionData CloneAction(RobotActionData source)
    {
        if (source == null)
            return null;

        // A new object is built and each field is copied, so the template and the copy are
        // separate instances.
        RobotActionData cloneData = new RobotActionData();
        cloneData.Id = source.Id;
        cloneData.TypeName = source.TypeName;
        cloneData.icon = source.icon;
        cloneData.Position = source.Position;

        // source.Parameters is enumerated without a check, so a source with a null parameter list
        // cannot be cloned.
        cloneData.Parameters = new List<ParameterData>();
        foreach (var p in source.Parameters)
        {
            // Each parameter gets its own ParameterData and its own EnumOptions list, with a null
            // list becoming an empty one. Editing a panel field therefore never changes the
            // template.
            var clonedParameterData = new ParameterData
            {
                Key = p.Key,
                DisplayName = p.DisplayName,
                isConstant = p.isConstant,
                Type = p.Type,
                ValueAsString = p.ValueAsString,
                MaxLength = p.MaxLength,
                EnumOptions = p.EnumOptions != null ? new List<string>(p.EnumOptions) : new List<string>()
            };

            cloneData.Parameters.Add(clonedParameterData);
        }

        // Do not clone connections — start with empty output connections for new instances
        cloneData.OutputConnections = new List<string>();

        return cloneData;
    }
}
