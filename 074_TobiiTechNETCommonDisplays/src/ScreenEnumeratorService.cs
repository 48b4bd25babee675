using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Builds the screen configuration from the Windows screens, the active display paths and the
    /// monitors' EDID, and reports the system's display settings changes.
    /// </summary>
    public sealed class ScreenEnumeratorService : IScreenEnumerator, IDisposable
    {
        private const double MillimetersPerInch = 25.4;
        private const double ReferenceDpi = 96;

        public ScreenEnumeratorService()
        {
            SystemEvents.DisplaySettingsChanged += OnSystemDisplaySettingsChanged;
        }

        public event EventHandler DisplaySettingsChanged;

        public void Dispose()
        {
            SystemEvents.DisplaySettingsChanged -= OnSystemDisplaySettingsChanged;
        }

        /// <summary>
        /// Screens that show no monitor of an active path (being reconfigured) are left out. Any
        /// failure, such as a configuration that changes while it is read, sets failed.
        /// </summary>
        public IScreenAndDisplayConfiguration CreateScreenConfigurationSnapshot(Func<bool> cancel, out bool failed)
        {
            failed = false;
            try
            {
                var pathsAndModes = PathsAndModes.GetActive(new Ccd());
                var displayDevices = DisplayDevices.FromPathsAndModes(pathsAndModes);
                var dpiScaling = ScreenResolutionHelper.GetDpiAndScalingFactor().Item1;
                var dpi = new Vector2(ReferenceDpi * dpiScaling, ReferenceDpi * dpiScaling);

                var screens = new List<ScreenInformation>();
                foreach (var screen in System.Windows.Forms.Screen.AllScreens)
                {
                    if (cancel())
                    {
                        return null;
                    }

                    var devices = displayDevices.GetFromDeviceName(screen.DeviceName).ToArray();
                    if (devices.Length == 0)
                    {
                        this.LogWarning($"No display device found for screen {screen.DeviceName}");
                        continue;
                    }

                    var rotation = pathsAndModes.FindPathIndexFromMonitorInstanceId(devices[0].DeviceInstancePath)?.GetRotation()
                                   ?? MonitorRotation.Identity;
                    screens.Add(CreateScreenInformation(screen, devices, rotation, dpi));
                }

                return screens.Count == 0 ? null : new ScreenAndDisplayConfiguration(screens);
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to enumerate screens", e);
                failed = true;
                return null;
            }
        }

        /// <summary>
        /// The physical size comes from the first monitor's EDID, turned with the screen; without
        /// one it is guessed from the DPI.
        /// </summary>
        internal static ScreenInformation CreateScreenInformation(System.Windows.Forms.Screen screen, IDisplayDevice[] devices,
            MonitorRotation rotation, Vector2 dpi)
        {
            var bounds = ToRectangle(screen.Bounds);
            var sizeHint = devices[0].SizeHint;
            var guessed = sizeHint.IsEmpty;
            var turned = rotation == MonitorRotation.Rotate90 || rotation == MonitorRotation.Rotate270;
            var physicalDimensions = guessed
                ? new Size(bounds.Width / dpi.X * MillimetersPerInch, bounds.Height / dpi.Y * MillimetersPerInch)
                : turned
                    ? new Size(sizeHint.Height * 10, sizeHint.Width * 10)
                    : new Size(sizeHint.Width * 10, sizeHint.Height * 10);
            var ppm = new Vector2(bounds.Width / physicalDimensions.Width, bounds.Height / physicalDimensions.Height);

            return new ScreenInformation(
                screen.DeviceName,
                screen.Primary,
                bounds,
                dpi,
                new Vector2(ppm.X * MillimetersPerInch, ppm.Y * MillimetersPerInch),
                physicalDimensions,
                ppm,
                new Vector2(dpi.X / ReferenceDpi, dpi.Y / ReferenceDpi),
                ToRectangle(screen.WorkingArea),
                devices,
                rotation,
                guessed);
        }

        private static Rectangle ToRectangle(System.Drawing.Rectangle rectangle)
        {
            return new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        private void OnSystemDisplaySettingsChanged(object sender, EventArgs e)
        {
            DisplaySettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
