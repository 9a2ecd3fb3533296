/*
 * Tuning asset read by MovementController: speed in units per second, acceleration and
 * deceleration in units per second squared, Slerp turn rate, sprint factor, and the speed below
 * which motion snaps to zero.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MovementSettings", menuName = "Game/MovementSettings")]
public class MovementSettings : ScriptableObject
{
    [Header("Basic movement")]
    public float maxSpeed = 4f;          // максимум по горизонтали
    public float acceleration = 30f;     // ускорение
    public float deceleration = 25f;     // торможение
    public float rotationSpeed = 10f;    // скорость разворота
        
    [Header("Dash / special")]
    public float sprintMultiplier = 1.25f;
    public float dashDuration = 0.18f;

    [Header("Misc")]
    public float stopThreshold = 0.01f;
}
