/*
 * Adapts the Overlays mouse commands to the application mouse. Buttons go through ToMouseButton,
 * which maps any unrecognised button to the left button. Cursor points are converted between the
 * Overlays and WPF point types in both directions.
 */
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse;
using Briteza.Overlays.Core.Models.Types;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Phoenix.Wpf.Common.Input.Mouse;
using Briteza.Phoenix.Wpf.Utils.Extensions;
using Briteza.Phoenix.Overlay.Wpf.Utils.Extensions;

namespace Briteza.Phoenix.Overlay.Wpf.Mouse;

///<summary>An implementation of <see cref="IOverlaysMouse"/>.</summary>
public class OverlaysMouse : IOverlaysMouse
{
    ///<summary>The mouse.</summary>
    private readonly IMouse _mouse;

    ///<summary>Initializes an instance of the <see cref="OverlaysMouse"/> class.</summary>
    ///<param name="mouse">The mouse.</param>
    public OverlaysMouse(IMouse mouse)
    {
        _mouse = mouse;
    }

    ///<inheritdoc/>
    public Point CursorLocation
    {
        // Reads the live position from the mouse on every get, so no cursor state is cached here.
        get => _mouse.CursorPosition.ToOverlaysPoint();
        set => _mouse.CursorPosition = value.ToWpfPoint();
    }

    ///<inheritdoc/>
    public void Click(MouseButton button, int clicks = 1) => _mouse.Click(button.ToMouseButton(), clicks);

    ///<inheritdoc/>
    public void Press(MouseButton button) => _mouse.Press(button.ToMouseButton());

    ///<inheritdoc/>
    public void Release(MouseButton button) => _mouse.Release(button.ToMouseButton());

    ///<inheritdoc/>
    public void Scroll(int verticalAmount, int horizontalAmount = 0)
    {
        // Scroll amounts are passed through unchanged, and horizontal scrolling defaults to zero.
        _mouse.Scroll(verticalAmount, horizontalAmount);
    }
}
