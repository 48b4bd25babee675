using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Looks up one screen by its GDI device name, as \\.\DISPLAY1.
    /// </summary>
    public class MonitorEnumerator
    {
        private readonly string _deviceName;

        public MonitorEnumerator(string deviceName)
        {
            _deviceName = deviceName;
        }

        /// <summary>
        /// Bounds in pixels, or an empty rectangle when no screen has the name.
        /// </summary>
        public Rectangle GetDisplayBounds()
        {
            var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == _deviceName);
            return screen == null
                ? Rectangle.Empty
                : new Rectangle(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
        }
    }
}
