/*
 * Implements IMovementInput using the legacy Input Manager. Each Update caches the raw horizontal
 * and vertical axes, clamped to length 1, and dash is reported while dashKey is held.
 */
using UnityEngine;
using GallebexRpg.Core;

[DisallowMultipleComponent]
public class PlayerInputHandler_Legacy : MonoBehaviour, IMovementInput
{
    [Tooltip("Axis names from Input Manager (Horizontal / Vertical by default)")]
    public string horizontalAxis = "Horizontal";
    public string verticalAxis = "Vertical";

    public KeyCode dashKey = KeyCode.LeftShift;

    Vector2 cached;
    void Update()
    {
        cached.x = Input.GetAxisRaw(horizontalAxis);
        cached.y = Input.GetAxisRaw(verticalAxis);
        
        // A diagonal such as (1, 1), with length 1.41, becomes about (0.71, 0.71). Shorter vectors
        // are left unchanged.
        if (cached.sqrMagnitude > 1f)
            cached.Normalize();
    }

    public Vector2 GetMoveInput()
    {
        return cached;
    }

    public bool GetDashInput()
    {
        return Input.GetKey(dashKey);
    }
}
