using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse;
using input = System.Windows.Input;

namespace Briteza.Phoenix.Wpf.Utils.Extensions;

///<summary>A collection of Overlays extension methods.</summary>
public static class OverlaysExtensions
{
    ///<summary>Converts <see cref="MouseButton"/> to WPF <c>MouseButton</c>.</summary>
    ///<param name="mouseButton">The <see cref="MouseButton"/> to convert.</param>
    ///<returns>WPF <c>MouseButton</c> equivalent, or the left button for unknown values.</returns>
    public static input.MouseButton ToMouseButton(this MouseButton mouseButton)
    => mouseButton switch
    {
        MouseButton.Left => input.MouseButton.Left,
        MouseButton.Right => input.MouseButton.Right,
        MouseButton.Middle => input.MouseButton.Middle,
        _ => input.MouseButton.Left
    };
}
