/*
 * Reads the cursor position and sets it through coordinates normalized to the virtual desktop. The
 * virtual desktop is the union of every screen's device bounds and is rebuilt whenever display
 * settings change.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Win32;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
    public class WindowsCursorPositionAccessor : ICursorPositionAccessor
    {
        private readonly IScreenManager _screenManager;
        private readonly User32Facade _user32;
        private Rectangle _virtualDesktopBounds;

        public WindowsCursorPositionAccessor(
            IScreenManager screenManager,
            User32Facade user32)
        {
            _screenManager = screenManager;
            _user32 = user32;
            // Keeps the bounds current so normalization matches the present screen layout.
            screenManager.DisplaySettingsChanged += (sender, args) => RefreshVirtualDesktopBounds();
            RefreshVirtualDesktopBounds();
        }

        /// <summary>
        /// Get current cursor position in pixel coordinates.
        /// </summary>
        public Vector2? GetCursorPosition()
        {
            if (_user32.GetCursorPos(out var cursorPos))
            {
                // A failed GetCursorPos call yields null instead of a position.
                return new Vector2(cursorPos);
            }

            return null;
        }

        public void SetCursorPosition(Vector2 position)
        {
            // The position is handed over as fractions of the virtual desktop.
            InputHelper.SetMousePosNormalized((Point) NormalizeToVirtualDesktop(position));
        }

        /// <summary>
        /// Converts a pixel position in physical screen coordinates to normalized values. (0, 0) is
        /// upper left corner of the virtual desktop and (1, 1) is lower right corner of the virtual desktop.
        /// </summary>
        public Vector2 NormalizeToVirtualDesktop(Vector2 pixelPosition)
        {
            // Example: with screens spanning X from -1920 to 1920 (width 3840), pixel X 0 becomes
            // 0.5 and pixel X -1920 becomes 0.
            return new Vector2
            {
                X = (pixelPosition.X - _virtualDesktopBounds.X) / _virtualDesktopBounds.Width,
                Y = (pixelPosition.Y - _virtualDesktopBounds.Y) / _virtualDesktopBounds.Height,
            };
        }

        private void RefreshVirtualDesktopBounds()
        {
            // Starts from an empty rectangle and grows it by each screen's bounds.
            _virtualDesktopBounds = new Rectangle();

            foreach (var screen in _screenManager.Current.Screens)
            {
                _virtualDesktopBounds.Union(screen.DeviceBounds);
            }
        }
    }
}
