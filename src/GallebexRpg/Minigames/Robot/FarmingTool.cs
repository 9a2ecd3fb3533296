/*
 * Declares four farming tool values; Hand is the default, valued zero.
 */
namespace GallebexRpg.Minigames.Robot
{
    public enum FarmingTool
    {
        Hand,
        Hoe,
        WateringCan,
        Seed
    }
}
