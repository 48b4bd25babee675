/*
 * Mouse click kinds; the single-click names are aliases that share the LeftClick and RightClick
 * values.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public enum EventKind
    {
        None,
        LeftClick,
        RightClick,
        LeftDoubleClick,
        LeftSingleClick = LeftClick,
        RightSingleClick = RightClick,
    }
}
