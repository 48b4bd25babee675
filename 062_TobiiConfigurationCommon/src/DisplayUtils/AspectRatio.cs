using System;
using System.Globalization;
using Tobii.Configuration.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    /// <summary>
    /// Width-to-height ratio of a monitor in pixels or millimetres. Equality compares ratios within
    /// a tolerance, not sizes, so 1920x1080 equals 3840x2160.
    /// </summary>
    public class AspectRatio
    {
        private const double DefaultTolerance = 0.001;

        private readonly double _width;
        private readonly double _height;

        /// <summary>
        /// Creates a new AspectRatio from the specified size.
        /// </summary>
        /// <param name="size">The size in pixel or mm, only the height and width will be used for the AspectRatio</param>
        public AspectRatio(Size size)
            : this(size.Width, size.Height)
        {
        }

        /// <summary>
        /// Creates a new <see cref="AspectRatio"/> from the specified <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="bounds">The bounds, only the width and height will be used for the AspectRatio.</param>
        public AspectRatio(Rectangle bounds)
            : this(bounds.Width, bounds.Height)
        {
        }

        /// <summary>Creates a AspectRatio with the specified width and height.</summary>
        /// <param name="width">The width in pixels or mm.</param>
        /// <param name="height">The height in pixels or mm .</param>
        /// <remarks>Use only pixel or mm, since the aspect ratio is calculated by the width / height.</remarks>
        public AspectRatio(double width, double height)
        {
            // Negative or infinite sizes throw. NaN passes these checks, which Unknown relies on.
            if (width < 0 || double.IsInfinity(width))
            {
                throw new ArgumentException("Width must be positive and cannot be infinity.", "width");
            }

            if (height < 0 || double.IsInfinity(height))
            {
                throw new ArgumentException("Height must be positive and cannot be infinity.", "height");
            }

            _width = width;
            _height = height;
        }

        public static AspectRatio Unknown
        {
            // A new NaN-sized instance each call, whose Orientation is Unknown.
            get { return new AspectRatio(double.NaN, double.NaN); }
        }

        /// <summary>
        /// Ratio between the width and height of the monitor.
        /// </summary>
        public double Ratio
        {
            // For example, 1920 / 1080 ≈ 1.778. A zero height gives infinity, or NaN when the
            // width is also zero.
            get { return _width / _height; }
        }

        /// <summary>
        /// Ratio between the width and height of the monitor, assuming its orientation is flipped, 
        /// e.g. if vertical XOR horizontal == false 
        /// </summary>
        public double FlippedRatio
        {
            // For example, 1080 / 1920 = 0.5625.
            get { return  _height / _width; }
        }

        public MonitorOrientation Orientation
        {
            get { return AsOrientation(_width, _height); }
        }

        public static bool operator !=(AspectRatio ratio1, AspectRatio ratio2)
        {
            return !(ratio1 == ratio2);
        }

        public static bool operator ==(AspectRatio ratio1, AspectRatio ratio2)
        {
            // Two nulls are equal; exactly one null is not.
            return ratio1?.Equals(ratio2) ?? ReferenceEquals(ratio2, null);
        }
        
        /// <summary>
        /// Returns the orientation of a size based on its aspect ratio.
        /// If dimensions are either NaN or near zero, returns <see cref="MonitorOrientation.Unknown"/>.
        /// </summary>
        public static MonitorOrientation AsOrientation(double width, double height, double tolerance = DefaultTolerance)
        {
            // NaN or near-zero sides give Unknown. A height exceeding the width by more than
            // tolerance gives Portrait, e.g. 1080x1920. Square sizes count as Landscape.
            if (double.IsNaN(width) || double.IsNaN(height)
                || height.IsCloseToZero() || width.IsCloseToZero())
            {
                return MonitorOrientation.Unknown;
            }

            if (height - width > tolerance)
            {
                return MonitorOrientation.Portrait;
            }

            return MonitorOrientation.Landscape;
        }

        /// <summary>
        /// Determines whether the two ratios are the same.
        /// </summary>
        /// <param name="tolerance">The desired certainty in determining whether the number are close.</param>
        /// <returns>True if the ratio are close, false otherwise. Can be false if otherAspectRatio is null.</returns>
        public bool IsSameAspectRatio(AspectRatio otherAspectRatio, double tolerance = DefaultTolerance)
        {
            if (otherAspectRatio == null)
            {
                return false;
            }

            // Compares Ratio within an absolute tolerance, so a pixel size and a millimetre size
            // of the same shape match.
            return Ratio.IsCloseTo(otherAspectRatio.Ratio, tolerance);
        }

        /// <summary>
        /// Determines whether this ratio is the same, disregarding orientation, as another ratio.
        /// </summary>
        public bool IsSameIgnoreOrientation(AspectRatio otherAspectRatio, double tolerance = DefaultTolerance)
        {
            if (otherAspectRatio == null)
            {
                return false;
            }

            // Also accepts the other ratio's flipped value, so 1920x1080 matches 1080x1920.
            return Ratio.IsCloseTo(otherAspectRatio.Ratio, tolerance) || Ratio.IsCloseTo(otherAspectRatio.FlippedRatio, tolerance);
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.CurrentCulture, "{0} (Orientation: {1})", Ratio.ToString(CultureInfo.CurrentCulture), Orientation);
        }

        public override bool Equals(object obj)
        {
            var other = obj as AspectRatio;
            if (other == null)
            {
                return false;
            }
            // Equality uses the default tolerance.
            return IsSameAspectRatio(other);
        }
        public override int GetHashCode()
        {
            return Ratio.GetHashCode();
        }
    }
}
