/*
 * Position of a screen region: Left, Mid, Right or Center.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public enum RegionPosition
    {
        Left,
        Mid,
        Right,
        Center
    }
}
