using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Common
{
    /// <summary>
    /// The screens the system has configured, read from the desktop (bounds, work area, system DPI)
    /// and read again when the display settings change.
    /// </summary>
    public class ScreenManager : IScreenManager
    {
        private List<ScreenInformation> _screens;

        public ScreenManager()
        {
            Initialize(false);
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
        }

        public event EventHandler DisplaySettingsChanged;

        /// <summary>
        /// The system DPI (the desktop's), e.g. 96 x 96 at 100 % scaling.
        /// </summary>
        public static Vector2 GetSystemDpi()
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return new Vector2(graphics.DpiX, graphics.DpiY);
            }
        }

        /// <summary>
        /// Converts a point in screen pixels into the device-independent units of the visual's
        /// presentation source; without a source (the window not yet shown) the system DPI is used.
        /// </summary>
        public static System.Windows.Point PixelsToDiu(System.Windows.Media.Visual visual, System.Windows.Point pixels)
        {
            var source = visual == null ? null : System.Windows.PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget != null)
            {
                return source.CompositionTarget.TransformFromDevice.Transform(pixels);
            }

            var dpi = GetSystemDpi();
            return new System.Windows.Point(pixels.X * 96.0 / dpi.X, pixels.Y * 96.0 / dpi.Y);
        }

        public static Vector2 PixelsToDiu(System.Windows.Media.Visual visual, Vector2 pixels)
        {
            var diu = PixelsToDiu(visual, new System.Windows.Point(pixels.X, pixels.Y));
            return new Vector2(diu.X, diu.Y);
        }

        public IEnumerable<ScreenInformation> Screens => _screens;

        public ScreenInformation PrimaryScreen => _screens.FirstOrDefault(screen => screen.IsPrimaryScreen);

        /// <summary>
        /// Reads the screens when none are read yet, or again when forced.
        /// </summary>
        protected void Initialize(bool forceRefresh)
        {
            if (_screens != null && !forceRefresh)
            {
                return;
            }

            var dpi = GetSystemDpi();

            _screens = System.Windows.Forms.Screen.AllScreens.Select(screen => new ScreenInformation
            {
                DeviceName = screen.DeviceName,
                IsPrimaryScreen = screen.Primary,
                DeviceBounds = new Rectangle(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height),
                WorkArea = new Rectangle(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height),
                Dpi = dpi,
                MonitorDpi = dpi,
                WindowsScaling = new Vector2(dpi.X / 96.0, dpi.Y / 96.0)
            }).ToList();
        }

        /// <summary>
        /// The screen whose bounds contain the pixel, or null when none does.
        /// </summary>
        public ScreenInformation? ScreenFromPixel(Vector2 pixel)
        {
            foreach (var screen in _screens)
            {
                if (screen.DeviceBounds.Contains(pixel))
                {
                    return screen;
                }
            }
            return null;
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs e)
        {
            Initialize(true);
            DisplaySettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
