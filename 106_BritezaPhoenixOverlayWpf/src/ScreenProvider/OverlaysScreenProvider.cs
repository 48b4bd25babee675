/*
 * Maps relative screen coordinates, with values from 0 to 1 for the full screen, to absolute
 * positions and sizes. The pixel methods use the screen's Bounds and the DIU methods use its
 * DiuBounds. Every call reads the current screen from the general provider, so a change of screen
 * takes effect on the next call.
 */
using Briteza.Common.Devices.Screen;
using Briteza.Overlays.Core.Models.Types;
using Briteza.Overlays.Player.Models.Screen;
using Briteza.Phoenix.Overlay.Wpf.Utils.Extensions;

namespace Briteza.Phoenix.Overlay.Wpf.ScreenProvider;

///<summary>A screen provider expected by Overlays.</summary>
public class OverlaysScreenProvider : IOverlaysScreenProvider
{
    ///<summary>The general screen provider.</summary>
    private readonly IScreenProvider _screenProvider;

    ///<summary>Initializes an instance of the <see cref="OverlaysScreenProvider"/> class.</summary>
    public OverlaysScreenProvider(IScreenProvider screenProvider)
    {
        // For example, on bounds of 1920×1080, GetPixelPosition(0.5, 0.25) multiplies each axis
        // and returns (960, 270). Nothing clamps the input, so values outside 0–1 give points
        // beyond the screen edges.
        _screenProvider = screenProvider;
    }

    ///<inheritdoc/>
    public Point GetPixelPosition(Point relativePosition)
    => new(_screenProvider.Screen.Bounds.Width * relativePosition.X, _screenProvider.Screen.Bounds.Height * relativePosition.Y);

    ///<inheritdoc/>
    public Point GetDiuPosition(Point relativePosition)
    => new(_screenProvider.Screen.DiuBounds.Width * relativePosition.X, _screenProvider.Screen.DiuBounds.Height * relativePosition.Y);

    ///<inheritdoc/>
    public Size GetPixelSize(Size relativeSize)
    => new(_screenProvider.Screen.Bounds.Width * relativeSize.Width, _screenProvider.Screen.Bounds.Height * relativeSize.Height);

    ///<inheritdoc/>
    public Size ScreenSize => _screenProvider.Screen.Bounds.Size.ToOverlaysSize();

    ///<inheritdoc/>
    public Size GetDiuSize(Size relativeSize)
    => new(_screenProvider.Screen.DiuBounds.Width * relativeSize.Width, _screenProvider.Screen.DiuBounds.Height * relativeSize.Height);
}
