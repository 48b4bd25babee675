/*
 * Reads and moves the Windows cursor. Positions are read in pixels through GetCursorPos and set as
 * fractions of the virtual desktop, which is the union of all screens' device bounds. The bounds
 * are rebuilt whenever the screen manager reports changed display settings, so moves after a
 * monitor change use the new layout.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class WindowsCursorPositionAccessor : ICursorPositionAccessor
    {
        private readonly IScreenManager _screenManager;
        private readonly User32Facade _user32;
        private Rectangle _virtualDesktopBounds;

        public WindowsCursorPositionAccessor(IScreenManager screenManager, User32Facade user32)
        {
            _screenManager = screenManager;
            _user32 = user32;

            // Keep track of display setting changes and update the virtual desktop size accordingly
            screenManager.DisplaySettingsChanged += (sender, args) => RefreshVirtualDesktopBounds();
            RefreshVirtualDesktopBounds();
        }

        public Vector2? GetCursorPosition()
        {
            Win32Point p;
            // A failed GetCursorPos returns null, not a default position.
            if (_user32.GetCursorPos(out p))
            {
                return new Vector2(p);
            }
            return null;
        }

        public void SetCursorPosition(Vector2 position)
        {
            // The cursor is set from coordinates normalised to the virtual desktop rather than raw
            // pixels.
            InputHelper.SetMousePosNormalized(NormalizeToVirtualDesktop(position));
        }

        public Vector2 NormalizeToVirtualDesktop(Vector2 pixelPosition)
        {
            // Makes the position relative to the desktop's top-left corner, then divides by its
            // size. With bounds starting at X = -1920 and 3840 wide, pixel X 0 becomes (0 + 1920)
            // / 3840 = 0.5.
            return new Vector2
            {
                X = (pixelPosition.X - _virtualDesktopBounds.X) / _virtualDesktopBounds.Width,
                Y = (pixelPosition.Y - _virtualDesktopBounds.Y) / _virtualDesktopBounds.Height
            };
        }

        private void RefreshVirtualDesktopBounds()
        {
            // Rebuilt from scratch on each refresh, so screens that have been removed do not widen
            // the bounds.
            _virtualDesktopBounds = new Rectangle();
            foreach (var screen in _screenManager.Current.Screens)
            {
                _virtualDesktopBounds.Union(screen.DeviceBounds);
            }
        }
    }
}
