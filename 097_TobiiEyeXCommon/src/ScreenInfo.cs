/*
 * Describes one display and converts lengths between device pixels, Diu (96 to an inch) and
 * millimetres. ScreenInformation holds values that are set inside the assembly: bounds, work area,
 * physical size, DPI factors and Ppm. Every conversion comes from those values: millimetre methods
 * scale by Ppm, and Diu methods scale by Dpi against 96. ScreenBoundsChangedEventArgs carries a
 * new bounds rectangle to event handlers.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Tobii.EyeX.Common
{
    public class ScreenBoundsChangedEventArgs : EventArgs
    {
        public Rect ScreenBounds { get; private set; }

        public ScreenBoundsChangedEventArgs(Rect screenBounds)
        {
            ScreenBounds = screenBounds;
        }
    }

    [DebuggerDisplay("DeviceBounds: {DeviceBounds}")]
    public struct ScreenInformation
    {
        public string DeviceName { get; internal set; }

        public bool IsPrimaryScreen { get; internal set; }

        public Rectangle DeviceBounds { get; internal set; }

        /// <summary>
        /// Recomputed on each access from the current DeviceBounds and Dpi.
        /// </summary>
        public Rectangle DeviceBoundsDiu => PixelToDiu(DeviceBounds);

        public Rectangle WorkArea { get; internal set; }

        public Tobii.Tech.NETCommon.Mathematics.Size PhysicalDimensions { get; internal set; }

        public Vector2 Dpi { get; internal set; }

        public Vector2 MonitorDpi { get; internal set; }

        public Vector2 WindowsScaling { get; internal set; }

        public Vector2 Ppm { get; internal set; }

        /// <summary>
        /// Multiplies by Ppm.X; for example, 10 mm at a Ppm.X of 3.78 gives 37.8 px. With a Ppm of
        /// zero, the inverse methods below divide by zero and return Infinity or NaN rather than
        /// throwing.
        /// </summary>
        public double XPixelsFromMillimeters(double millimeters)
        {
            return (millimeters * Ppm.X);
        }

        public double XMillimeterFromPixels(double pixels)
        {
            return pixels / Ppm.X;
        }

        public double YPixelsFromMillimeters(double millimeters)
        {
            return (millimeters * Ppm.Y);
        }

        public double YMillimeterFromPixels(double pixels)
        {
            return pixels / Ppm.Y;
        }

        public Size MmToPixel(Size mmSize)
        {
            return new Size(XPixelsFromMillimeters(mmSize.Width), YPixelsFromMillimeters(mmSize.Height));
        }

        public Size PixelToMm(Size pxSize)
        {
            return new Size(XMillimeterFromPixels(pxSize.Width), YMillimeterFromPixels(pxSize.Height));
        }

        /// <summary>
        /// Origin and size scale by the same per-axis factor. For example, x 1920 and width 1920 at
        /// Dpi.X 144 become 1280 and 1280.
        /// </summary>
        public Rectangle PixelToDiu(Rectangle pixelRectangle)
        {
            return new Rectangle(XPixelToDiu(pixelRectangle.X), YPixelToDiu(pixelRectangle.Y), XPixelToDiu(pixelRectangle.Width), YPixelToDiu(pixelRectangle.Height));
        }

        public Point PixelToDiu(Point pixel)
        {
            return new Point(PixelValueToDiu(pixel.X, Dpi.X), PixelValueToDiu(pixel.Y, Dpi.Y));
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
        /// value / dpi gives inches, and times 96 gives Diu; for example, 300 px at 120 dpi gives
        /// 240.
        /// </summary>
        private static double PixelValueToDiu(double value, double dpi)
        {
            return (value * 96.0) / dpi;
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
        /// Inverse of PixelValueToDiu: 240 Diu at 120 dpi gives back 300 px.
        /// </summary>
        private static double DiuValueToPixel(double diuValue, double dpi)
        {
            return diuValue * dpi / 96;
        }

        public double YDiuToPixel(double yDiuValue)
        {
            return DiuValueToPixel(yDiuValue, Dpi.Y);
        }

        public double XDiuToPixel(double xDiuValue)
        {
            return DiuValueToPixel(xDiuValue, Dpi.X);
        }

        public Point DiuToPixel(Point diuValue)
        {
            return new Point(XDiuToPixel(diuValue.X), YDiuToPixel(diuValue.Y));
        }

        public Rectangle DiuToPixel(Rectangle diuRectangle)
        {
            return new Rectangle(XDiuToPixel(diuRectangle.X), YDiuToPixel(diuRectangle.Y),
                                   XDiuToPixel(diuRectangle.Width), YDiuToPixel(diuRectangle.Height));
        }

        /// <summary>
        /// Returned as stored in DeviceBounds, with no DPI conversion.
        /// </summary>
        public double GetPixelScreenHeight()
        {
            return DeviceBounds.Height;
        }

        public double GetPixelScreenWidth()
        {
            return DeviceBounds.Width;
        }

        /// <summary>
        /// Because the scaling is linear, left plus width in Diu equals the converted pixel right
        /// edge.
        /// </summary>
        public double GetDiuScreenRight()
        {
            return GetDiuScreenLeft() + GetDiuScreenWidth();
        }

        public double GetDiuScreenBottom()
        {
            return GetDiuScreenTop() + GetDiuScreenHeight();
        }
    }
}
