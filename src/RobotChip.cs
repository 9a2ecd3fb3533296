using UnityEngine;

/// <summary>
/// Chip installed in a robot; it limits how many actions the robot's program may hold.
/// </summary>
[System.Serializable]
public class RobotChip
{
    [Tooltip("Largest number of action blocks a program on this chip may hold.")]
    public int maxActionCount;
}
