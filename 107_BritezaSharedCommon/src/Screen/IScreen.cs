using Briteza.Shared.Common.Structures;

namespace Briteza.Shared.Common.Screen
{
    /// <summary>
    /// A screen and its bounds.
    /// </summary>
    public interface IScreen
    {
        Rectangle Bounds { get; set; }
    }
}
