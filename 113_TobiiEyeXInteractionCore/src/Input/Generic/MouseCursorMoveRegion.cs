/*
 * Names the target regions for cursor moves: gaze point, right edge, title bar or center.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    public enum MouseCursorMoveRegion
    {
        GazePoint,
        RightEdge,
        TitleBar,
        Center,
    }
}
