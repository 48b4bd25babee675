/*
 * Converts between the framework Rectangle and the client Rect.
 */
using Tobii.Interaction.Client;

namespace Tobii.Interaction
{
    internal static class RectangleExtensions
    {
        private static readonly Client.Rect EmptyClientRect = new Client.Rect { X = 0, Y = 0, Width = 1, Height = 1 };

        internal static Client.Rect ToRect(this Rectangle rect)
        {
            // An empty rectangle becomes a 1×1 rect at the origin, not a zero-sized one.
            if (rect.Equals(Rectangle.Empty))
            {
                return EmptyClientRect;
            }

            return new Client.Rect()
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height
            };
        }

        internal static bool OverlapsWithRect(this Rectangle rect, Client.Rect other)
        {
            // The client Rect is rebuilt as a Rectangle so that Rectangle.IntersectsWith can do
            // the overlap test.
            return rect.IntersectsWith(new Rectangle(other.X, other.Y, other.Width, other.Height));
        }
    }
}
