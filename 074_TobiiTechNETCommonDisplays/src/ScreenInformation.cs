/*
 * Immutable snapshot of one screen: its device name, pixel bounds and work area, DPI values,
 * physical size, pixels per millimetre, scaling, rotation, and the physical display devices that
 * show it. The constructor requires at least one display device and keeps its own list of them.
 * Millimetre conversions multiply or divide by Ppm. Pixel-to-Diu conversions scale by 96 over Dpi,
 * one axis at a time. Equality and hashing look only at DeviceName, so two snapshots of the same
 * screen compare equal even if their bounds or DPI differ.
 */
using System;
using System.Linq;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Point = System.Windows.Point;
using Size = Tobii.Tech.NETCommon.Mathematics.Size;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    ///  Information about a screen 
    /// </summary>
    public readonly struct ScreenInformation
    {
        public ScreenInformation(
            string deviceName, bool isPrimaryScreen, Rectangle deviceBounds, Vector2 dpi, Vector2 monitorDpi,
            Size physicalDimensions, Vector2 ppm, Vector2 windowsScaling, Rectangle workArea,
            System.Collections.Generic.IEnumerable<IDisplayDevice> physicalDisplays, MonitorRotation rotation,
            bool physicalDimensionsGuesstimated = false)
        {
            // A null sequence is rejected before it is enumerated.
            if (physicalDisplays == null)
            {
                throw new System.NullReferenceException(nameof(physicalDisplays));
            }

            // The sequence is enumerated only once. DisplayDevices is then built from this array,
            // so later changes to the caller's collection do not reach this struct.
            var array = physicalDisplays.ToArray();

            // Rejecting an empty sequence is what lets FirstDisplayDevice read index 0 and lets
            // IsDuplicated be a plain count test.
            if (array.Length == 0)
            {
                throw new System.ArgumentException("displayDevices");
            }

            DeviceName = deviceName;
            IsPrimaryScreen = isPrimaryScreen;
            DeviceBounds = deviceBounds;
            Dpi = dpi;
            MonitorDpi = monitorDpi;
            PhysicalDimensions = physicalDimensions;
            Ppm = ppm;
            WindowsScaling = windowsScaling;
            WorkArea = workArea;
            Rotation = rotation;
            PhysicalDimensionsGuesstimated = physicalDimensionsGuesstimated;
            DisplayDevices = array.ToList();
        }

        public string DeviceName { get; }
        public bool IsPrimaryScreen { get; }
        public System.Collections.Generic.IReadOnlyList<IDisplayDevice> DisplayDevices { get; }

        public IDisplayDevice FirstDisplayDevice
        {
            get { return DisplayDevices[0]; }
        }

        /// <summary>
        /// True when more than one physical display backs this screen: two devices give true, one
        /// gives false.
        /// </summary>
        public bool IsDuplicated
        {
            get { return DisplayDevices.Count > 1; }
        }
        public Rectangle DeviceBounds { get; }
        public Rectangle WorkArea { get; }
        public Size PhysicalDimensions { get; }
        public bool PhysicalDimensionsGuesstimated { get; }
        public Vector2 Dpi { get; }
        public Vector2 MonitorDpi { get; }
        public Vector2 WindowsScaling { get; }
        public MonitorRotation Rotation { get; }
        public Vector2 Ppm { get; }

        /// <summary>
        /// Ppm is pixels per millimetre. With Ppm.X = 4, 10 mm gives 40 pixels.
        /// </summary>
        public double XPixelsFromMillimeters(double millimeters)
        {
            return millimeters * Ppm.X;
        }

        /// <summary>
        /// This is the inverse of XPixelsFromMillimeters. With Ppm.X = 4, 40 pixels gives 10 mm.
        /// </summary>
        public double XMillimeterFromPixels(double pixels)
        {
            return pixels / Ppm.X;
        }

        public double YPixelsFromMillimeters(double millimeters)
        {
            return millimeters * Ppm.Y;
        }

        /// <summary>
        /// Each component is converted on its own: X and Width use Dpi.X, and Y and Height use
        /// Dpi.Y.
        /// </summary>
        public Rectangle PixelToDiu(Rectangle pixelRectangle)
        {
            return new Rectangle(
                XPixelToDiu(pixelRectangle.X),
                YPixelToDiu(pixelRectangle.Y),
                XPixelToDiu(pixelRectangle.Width),
                YPixelToDiu(pixelRectangle.Height)
            );
        }

        public Point PixelToDiu(Point pixel)
        {
            return new Point(
                PixelValueToDiu(pixel.X, Dpi.X),
                PixelValueToDiu(pixel.Y, Dpi.Y)
            );
        }

        public Point DiuToPixel(Point diu)
        {
            return new Point(
                DiuToPixelValue(diu.X, Dpi.X),
                DiuToPixelValue(diu.Y, Dpi.Y)
            );
        }

        public double XPixelToDiu(double xPixel)
        {
            return PixelValueToDiu(xPixel, Dpi.X);
        }

        public double YPixelToDiu(double yPixel)
        {
            return PixelValueToDiu(yPixel, Dpi.Y);
        }

        /// <summary>
        /// 96 is the reference DPI at which one pixel equals one Diu. At a Dpi of 144, 150 pixels
        /// give 150 * 96 / 144 = 100.
        /// </summary>
        private static double PixelValueToDiu(double value, double dpi)
        {
            return value * 96 / dpi;
        }

        /// <summary>
        /// This is the inverse of PixelValueToDiu. At a Dpi of 144, 100 Diu give 100 * 144 / 96 =
        /// 150 pixels.
        /// </summary>
        private static double DiuToPixelValue(double value, double dpi)
        {
            return value * dpi / 96;
        }

        
        /// <summary>
        /// Both the origin and the size of DeviceBounds are scaled by this screen's own Dpi. A
        /// screen at x = 1920 px with Dpi.X = 192 gets a left edge of 960.
        /// </summary>
        public Rectangle GetDiuScreenBounds()
        {
            return new Rectangle(
                GetDiuScreenLeft(),
                GetDiuScreenTop(),
                GetDiuScreenWidth(),
                GetDiuScreenHeight());
        }
 

        public double GetDiuScreenHeight()
        {
            return YPixelToDiu(DeviceBounds.Height);
        }

        public double GetDiuScreenWidth()
        {
            return XPixelToDiu(DeviceBounds.Width);
        }

        public double GetDiuScreenTop()
        {
            return YPixelToDiu(DeviceBounds.Y);
        }

        public double GetDiuScreenLeft()
        {
            return XPixelToDiu(DeviceBounds.X);
        }

        /// <summary>
        /// Only another boxed ScreenInformation can be equal; the test then defers to operator ==,
        /// which compares DeviceName alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ScreenInformation x)
            {
                return this == x;
            }
            return false;
        }

        /// <summary>
        /// The hash uses DeviceName, matching the name-only equality, so equal values hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return DeviceName.GetHashCode();
        }

        /// <summary>
        /// This is an ordinal, case-sensitive string comparison of the device names. It ignores
        /// every other property.
        /// </summary>
        public static bool operator ==(ScreenInformation x, ScreenInformation y)
        {
            return x.DeviceName == y.DeviceName;
        }

        public static bool operator !=(ScreenInformation x, ScreenInformation y)
        {
            return !(x == y);
        }
    }
}
