namespace GallebexRpg.Minigames.Robot
{
    /// <summary>
    /// Action types for the robot program blocks
    /// </summary>
    public enum RobotActionType
    {
        /// <summary>
        /// Members carry no explicit values, so inserting one renumbers every action after it.
        /// </summary>
        FindTarget,
        MoveToTarget,
        UseTool,
        Wait
    }
}
