/*
 * Mutable holder for a screen's bounds, implementing IScreen.
 */
using Briteza.Shared.Common.Structures;

namespace Briteza.Shared.Common.Screen
{
    public class Screen : IScreen
    {
        public Rectangle Bounds { get; set; }
    }
}
