using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard;
using Briteza.Overlays.Core.Models.Types;
using System;
using rect = System.Windows.Rect;
using wpfPoint = System.Windows.Point;
using wpfSize = System.Windows.Size;
using overlayRect = Briteza.Overlays.Core.Models.Types.Rectangle;
using inputKey = System.Windows.Input.Key;
using KeyInterop = System.Windows.Input.KeyInterop;

namespace Briteza.Phoenix.Overlay.Wpf.Utils.Extensions;

///<summary>A collection of mapping extension methods.</summary>
public static class MappingExtensions
{
    ///<summary>Converts an Overlays key code into WPF key.</summary>
    public static inputKey? ToWpfKey(this Key key)
    {
        // Keys are matched by name first, ignoring case, and the numeric value is only a fallback.
        if (Enum.TryParse(key.ToString(), true, out inputKey wpfKey))
        {
            return wpfKey;
        }

        // The fallback treats the Overlays key value as a Win32 virtual-key code.
        var keyFromVirtualKey = KeyInterop.KeyFromVirtualKey((int) key);
        // A virtual key with no WPF equivalent maps to None; that is a failure unless the source
        // key was None itself.
        if (keyFromVirtualKey == inputKey.None && key != Key.None)
        {
            return null;
        }

        return keyFromVirtualKey;
    }

    ///<summary>Converts a WPF key code into Overlays key.</summary>
    public static Key? ToOverlaysKey(this inputKey key)
    {
        // When the name does not match, TryParse leaves wpfKey at default, which is Key.None in
        // the check below.
        if (Enum.TryParse(key.ToString(), true, out Key wpfKey))
        {
            return wpfKey;
        }

        var virtualKey = KeyInterop.VirtualKeyFromKey(key);

        Key? overlaysKey = null;
        // Only virtual-key codes that are defined members of Key are cast, so no unnamed enum
        // values come out.
        if (Enum.IsDefined(typeof(Key), virtualKey))
        {
            overlaysKey = (Key) virtualKey;
        }

        // Returns null when no mapping was found for any key except None; None maps to None.
        if (wpfKey == Key.None && ((overlaysKey is null || overlaysKey == Key.None) && key != inputKey.None))
        {
            return null;
        }

        return overlaysKey;
    }

    ///<summary>Converts Overlays <see cref="Point"/> to WPF <see cref="wpfPoint"/>.</summary>
    public static wpfPoint ToWpfPoint(this Point point)
    => new(point.X, point.Y);

    ///<summary>Converts WPF <see cref="wpfPoint"/> to Overlays <see cref="Point"/>.</summary>
    public static Point ToOverlaysPoint(this wpfPoint point)
    => new(point.X, point.Y);

    ///<summary>Converts Overlays <see cref="Size"/> to WPF <see cref="wpfSize"/>.</summary>
    public static wpfSize ToWpfSize(this Size size)
    => new(size.Width, size.Height);

    ///<summary>Converts WPF <see cref="wpfSize"/> to Overlays <see cref="Size"/>.</summary>
    public static Size ToOverlaysSize(this wpfSize size)
    => new(size.Width, size.Height);

    ///<summary>Converts Overlays <see cref="overlayRect"/> to WPF <see cref="rect"/>.</summary>
    public static rect ToWpfRectangle(this overlayRect rectangle)
    => new(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

    ///<summary>Converts WPF <see cref="rect"/> to Overlays <see cref="overlayRect"/>.</summary>
    public static overlayRect ToOverlaysRectangle(this rect rectangle)
    => new(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
}
