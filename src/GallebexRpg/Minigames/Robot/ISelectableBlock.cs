namespace GallebexRpg.Minigames.Robot
{
    /// <summary>
    /// Interface for blocks or objects that can be selected/highlighted
    /// </summary>
    public interface ISelectableBlock
    {
        /// <summary>
        /// Called when the block is selected for editing
        /// </summary>
        void OnSelect();

        /// <summary>
        /// Called when the block is deselected
        /// </summary>
        void OnDeselect();
    }
}
