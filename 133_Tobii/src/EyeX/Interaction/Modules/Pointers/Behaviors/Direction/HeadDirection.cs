/*
 * Nine head directions in three rows of left, middle and right cells, plus an Invalid value.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction {
    public enum HeadDirection {
        Invalid,
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }
}
