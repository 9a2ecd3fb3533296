/*
 * Each frame, reads a move direction and a dash flag from the inspector-assigned input component
 * and passes them to the MovementController on the same object. Awake resolves the IMovementInput
 * interface once, and a missing or wrong provider leaves Update idle.
 */
using UnityEngine;
using GallebexRpg.Core;

[RequireComponent(typeof(MovementController))]
public class CharacterFacade : MonoBehaviour
{
    [Tooltip("Assign a component that implements IMovementInput (e.g. PlayerInputHandler_Legacy or a UI joystick script)")]
    public MonoBehaviour inputProvider;

    MovementController movement;
    AnimatorBridge animatorBridge;
    IMovementInput input;

    void Awake()
    {
        movement = GetComponent<MovementController>();
        animatorBridge = GetComponent<AnimatorBridge>();

        if (inputProvider != null && inputProvider is IMovementInput movementInput)
        {
            input = movementInput;
        }
        else
        {
            if (inputProvider != null)
                Debug.LogWarning("inputProvider does not implement IMovementInput");
        }
    }

    void Update()
    {
        // Without a valid provider, MovementController keeps its last input, which is zero unless
        // something else sets it.
        if (input == null) return;
        Vector2 dir = input.GetMoveInput();
        movement.SetInput(dir);
        movement.SetSprint(input.GetDashInput());
    }
}
