using UnityEngine;

namespace GallebexRpg.Core
{
    /// <summary>
    /// Interface for all interactable objects in the game
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// Called when the interactable is focused (e.g., player is looking at it)
        /// </summary>
        void OnFocus();

        /// <summary>
        /// Called when the interactable loses focus
        /// </summary>
        void OnDefocus();

        /// <summary>
        /// Called when the interactable is activated
        /// </summary>
        /// <param name="interactor">GameObject that is interacting with this object</param>
        void Interact(GameObject interactor);

        /// <summary>
        /// Gets the point where interaction should occur
        /// </summary>
        /// <returns>World position of interaction point</returns>
        Vector3 GetInteractionPoint();

        /// <summary>
        /// Checks if this interactable can currently be interacted with
        /// </summary>
        /// <returns>True if interactable, false otherwise</returns>
        bool IsInteractable();
    }

    /// <summary>
    /// Interface for movement input providers
    /// </summary>
    public interface IMovementInput
    {
        /// <summary>
        /// Gets the movement input vector
        /// </summary>
        /// <returns>Movement direction vector</returns>
        Vector2 GetMoveInput();
        
        /// <summary>
        /// Gets the dash input state
        /// </summary>
        /// <returns>True if dash button is pressed</returns>
        bool GetDashInput();
    }
}
