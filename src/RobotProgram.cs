/*
 * Holds one robot's list of actions and writes or reads it as indented JSON in a Robots folder
 * under the persistent data path. The file is named after programInstanceId. Lookups scan the list
 * in order: GetBeginAction matches the Id "begin", and GetActionById matches InstanceId. Loading
 * replaces both fields only when the file exists and parses; otherwise the program in memory is
 * left as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class RobotProgram
{
    public string programInstanceId;
    public List<RobotActionData> robotActions;

    public RobotActionData GetBeginAction()
    {
        // robotActions must be set before this is called; the first match is returned, or null
        // when there is none.
        for (int i = 0; i < robotActions.Count; i++)
        {
            if(robotActions[i].Id == "begin")
            {
                return robotActions[i];
            }
        }
        return null;
    }

    public RobotActionData GetActionById(string instanceId)
    {
        for (int i = 0; i < robotActions.Count; i++)
        {
            if(robotActions[i].InstanceId == instanceId)
            {
                return robotActions[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Saves the program to a JSON file in Application.persistentDataPath/Robots/{programInstanceId}.json
    /// </summary>
    public void SaveToJsonFile()
    {
        // The two fields are copied into a serializable wrapper, which is the shape JsonUtility
        // writes and reads.
        var serializable = new RobotProgramSerializable
        {
            programInstanceId = this.programInstanceId,
            robotActions = this.robotActions
        };

        string json = JsonUtility.ToJson(serializable, true);

        string folder = Path.Combine(Application.persistentDataPath, "Robots");
        // The Robots folder is created on first save.
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        // An id of "robot1" gives Robots/robot1.json; an existing file of that name is
        // overwritten.
        string filePath = Path.Combine(folder, $"{programInstanceId}.json");
        File.WriteAllText(filePath, json);
    }

    /// <summary>
    /// Loads the program from Application.persistentDataPath/Robots/{programInstanceId}.json
    /// and fills the current instance's fields.
    /// </summary>
    public bool LoadFromJsonFile()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Robots");
        string filePath = Path.Combine(folder, $"{programInstanceId}.json");

        // A missing file is reported with a warning and false, leaving both fields as they were.
        if (!File.Exists(filePath))
        {
            Debug.LogWarning($"RobotProgram: no file found at {filePath}");
            return false;
        }

        string json = File.ReadAllText(filePath);
        var serializable = JsonUtility.FromJson<RobotProgramSerializable>(json);
        if (serializable == null)
        {
            Debug.LogError("RobotProgram: JSON parsing failed.");
            return false;
        }

        // The id stored in the file replaces the current one, so it wins over the id used to find
        // the file.
        programInstanceId = serializable.programInstanceId;
        // A file with no action list yields an empty list, so callers never see null after a
        // successful load.
        robotActions = serializable.robotActions ?? new List<RobotActionData>();

        return true;
    }

    // Inner class for JsonUtility serialization (must be serializable)
    [System.Serializable]
    private class RobotProgramSerializable
    {
        public string programInstanceId;
        public List<RobotActionData> robotActions;
    }
}
