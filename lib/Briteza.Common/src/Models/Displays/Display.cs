using System.Windows;

namespace Briteza.Common.Models.Displays
{
    /// <summary>
    /// A display: its device name, its monitor's hardware id, its physical size in millimetres and
    /// its bounds in pixels and in device-independent units.
    /// </summary>
    public class Display
    {
        public string DeviceName { get; set; }
        public string MonitorId { get; set; }
        public Size PhysicalSize { get; set; }
        public Rect Bounds { get; set; }
        public Rect DiuBounds { get; set; }

        public override string ToString() => $"{DeviceName} ({MonitorId}), {PhysicalSize.Width} x {PhysicalSize.Height} mm, {Bounds}";
    }
}
