using UnityEngine;

/// <summary>
/// A programmable robot: its chip and tool decide what the programming panel offers, and the
/// program it runs is stopped before the program is edited.
/// </summary>
public class RobotController : MonoBehaviour
{
    [Header("Hardware")]
    [Tooltip("Chip installed in the robot; sets the action limit of its program.")]
    public RobotChip chip;
    [Tooltip("Tool mounted on the robot; its id selects the tool's action presets.")]
    public RobotTool tool;

    /// <summary>
    /// Stops the program the robot is running; the program runs as this robot's coroutines.
    /// </summary>
    public void StopAlgorithm()
    {
        StopAllCoroutines();
    }
}
