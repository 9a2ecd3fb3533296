using UnityEngine;
using System.Collections.Generic;

// Представляє один пресет (шаблон) дії, який можна додати в бібліотеку
[System.Serializable]
public class RobotActionPreset
{
    public RobotActionData robotActionData;
    public string robotComponentId = "base"; // "base", "servo_shoulder"...
}

[System.Serializable]
public class RobotActionData
{
    /// <summary>
    /// Shared by every copy of the same action; blocks on the panel are told apart by InstanceId.
    /// </summary>
    public string Id;                                               // stable catalog key
    public string InstanceId;                                       // unique ID for instance (GUID)
    public string TypeName;                                         // назва акції (View)  
    public Sprite icon;                                             // іконка акції
    public Vector2 Position;                                        // позиція для візуалізації в редакторі
    public List<ParameterData> Parameters = new List<ParameterData>(); // параметри дії
    public List<string> OutputConnections = new List<string>(); // output connections storage

    public RobotActionData()
    {
    }

    // Пошук параметра за його ключем
    public ParameterData GetParameter(string key)
    {
        return Parameters.Find(p => p.Key == key);
    }

    public void AddConnection(string toActionId)
    {
        // Keeps OutputConnections free of duplicate target ids.
        if (OutputConnections.Contains(toActionId)) return;
        OutputConnections.Add(toActionId);
    }
}
