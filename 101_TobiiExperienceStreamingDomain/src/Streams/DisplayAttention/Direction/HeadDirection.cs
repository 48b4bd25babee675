/*
 * Head direction as a 3x3 grid from TopLeft to BottomRight, plus Invalid as the zero default.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    public enum HeadDirection
    {
        Invalid,
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}
