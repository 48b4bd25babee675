/*
 * Projects a grid HeadDirection onto one axis, so direction logic can ask only about horizontal or
 * only about vertical placement.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    public static class DirectionExtensions
    {
        public static HeadDirection ToHorizontalDirection(this HeadDirection headDirection)
        {
            // Columns collapse to Left, Center or Right, e.g. TopLeft becomes Left and Bottom
            // becomes Center; values outside the grid, such as Invalid, pass through unchanged.
            return headDirection switch
            {
                HeadDirection.Top or HeadDirection.Center or HeadDirection.Bottom => HeadDirection.Center,
                HeadDirection.TopLeft or HeadDirection.Left or HeadDirection.BottomLeft => HeadDirection.Left,
                HeadDirection.TopRight or HeadDirection.Right or HeadDirection.BottomRight => HeadDirection.Right,
                _ => headDirection
            };
        }

        public static HeadDirection ToVerticalDirection(this HeadDirection headDirection)
        {
            // Rows collapse to Top, Center or Bottom, e.g. TopRight becomes Top and Right becomes
            // Center; unlisted values pass through unchanged.
            return headDirection switch
            {
                HeadDirection.TopLeft or HeadDirection.Top or HeadDirection.TopRight => HeadDirection.Top,
                HeadDirection.Left or HeadDirection.Center or HeadDirection.Right => HeadDirection.Center,
                HeadDirection.BottomLeft or HeadDirection.Bottom or HeadDirection.BottomRight => HeadDirection.Bottom,
                _ => headDirection
            };
        }
    }
}
