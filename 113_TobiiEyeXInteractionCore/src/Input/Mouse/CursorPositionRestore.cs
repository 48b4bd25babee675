/*
 * The restore-position choice passed to cursor moves; MoveTo uses Clear as its default.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public enum CursorPositionRestore
    {
        Clear,
        NoChange,
        Set,
        TrySet,
    }
}
