/*
 * Describes one monitor as seen in a single enumeration pass: its identity, whether it is a real
 * screen, whether it is internal or plugged in, its pixel bounds, its native resolution and
 * whether it is duplicated. Resolution and the aspect ratios are derived from the stored bounds
 * and native size. Value equality covers only the stored fields, and the property-bag form exports
 * them for the state system.
 */
using System;
using System.Text;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class ScreenInformation : IPropertyBagConvertible
    {
        /// <summary>
        /// The defaults describe an unknown, unplugged monitor with empty bounds and an empty
        /// native size.
        /// </summary>
        public ScreenInformation()
        {
            IsScreen = false;
            InstanceId = new PhysicalMonitorInstanceId("Unknown");
            IsMachineInternal = false;
            IsPluggedIn = false;

            ScreenBounds = Rectangle.Empty;
            NativeResolution = Size.Empty;

            IsDuplicated = false;
        }

        public bool IsScreen { get; internal set; }

        public PhysicalMonitorInstanceId InstanceId { get; internal set; }

        public bool IsMachineInternal { get; internal set; }

        public bool IsPluggedIn { get; internal set; }


        public Rectangle ScreenBounds { get; internal set; }

        /// <summary>
        /// Taken from the bounds, so it reflects the current mode rather than the native one.
        /// </summary>
        public Size Resolution
        {
            get
            {
                return new Size(ScreenBounds.Width, ScreenBounds.Height);
            }
        }

        public double AspectRatio
        {
            get
            {
                return ComputeAspectRatioFromResolution(Resolution);
            }
        }

        public Size NativeResolution { get; internal set; }

        public double NativeAspectRatio
        {
            get
            {
                return ComputeAspectRatioFromResolution(NativeResolution);
            }
        }

        /// <summary>
        /// Native size with width and height swapped: 1920x1080 becomes 1080x1920, giving a ratio
        /// of 0.5625, which matches a screen turned to portrait.
        /// </summary>
        public double NativeAspectRatioRotated
        {
            get
            {
                return ComputeAspectRatioFromResolution(Rotate(NativeResolution));
            }
        }

        /// <summary>
        /// An unknown native resolution counts as native. Otherwise, bounds of 1080x1920 give
        /// 0.5625, which misses the native 1.777… but matches the rotated ratio, so the result is
        /// true.
        /// </summary>
        public bool AspectRatioIsNative(double delta = 1e-6)
        {
            if (NativeResolution.IsEmpty)
            {
                return true;
            }
            // Some screens list their native resolution with a different aspect ratio, so just accept that as well
            return Math.Abs(NativeAspectRatio - AspectRatio) < delta || Math.Abs(NativeAspectRatioRotated - AspectRatio) < delta;
        }

        public bool IsDuplicated { get; internal set; }

        /// <summary>
        /// Exports the stored fields plus Resolution; the aspect ratios are left out.
        /// </summary>
        public IPropertyBag ConvertToPropertyBag()
        {
            var b = new PropertyBagBuilder();

            b.Add("IsScreen", IsScreen);
            b.Add("InstanceId", InstanceId);
            b.Add("IsMachineInternal", IsMachineInternal);
            b.Add("IsPluggedIn", IsPluggedIn);
            b.Add("ScreenBounds", ScreenBounds);
            b.Add("Resolution", Resolution);
            b.Add("NativeResolution", NativeResolution);
            b.Add("IsDuplicated", IsDuplicated);

            return b.Build();
        }

        public override bool Equals(Object obj)
        {
            // Check for null values and compare run-time types.
            if (obj == null)
                return false;

            // Reference equality through the default operator, a shortcut before the field
            // comparison.
            if (this == obj)
                return true;

            if (!(obj is ScreenInformation))
                return false;

            return Equals((ScreenInformation)obj);
        }

        /// <summary>
        /// Compares every stored property; the derived Resolution and aspect ratios follow from
        /// these. ScreenEnumerator relies on this to detect changed monitors.
        /// </summary>
        protected bool Equals(ScreenInformation other)
        {
            return IsScreen.Equals(other.IsScreen)
                   && InstanceId.Equals(other.InstanceId)
                   && IsMachineInternal.Equals(other.IsMachineInternal)
                   && IsPluggedIn.Equals(other.IsPluggedIn)
                   && ScreenBounds.Equals(other.ScreenBounds)
                   && NativeResolution.Equals(other.NativeResolution)
                   && IsDuplicated.Equals(other.IsDuplicated);
        }

        /// <summary>
        /// Mixes the same fields that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (IsScreen.GetHashCode() * 397) ^ IsScreen.GetHashCode();
                hashCode = (hashCode * 397) ^ (InstanceId != null ? InstanceId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsMachineInternal.GetHashCode();
                hashCode = (hashCode * 397) ^ IsPluggedIn.GetHashCode();
                hashCode = (hashCode * 397) ^ ScreenBounds.GetHashCode();
                hashCode = (hashCode * 397) ^ NativeResolution.GetHashCode();
                hashCode = (hashCode * 397) ^ IsDuplicated.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return new StringBuilder().Append("Id: ").Append(InstanceId).Append(", IsMachineInternal: ").Append(IsMachineInternal)
                .Append(", IsPluggedIn: ").Append(IsPluggedIn).Append(", ScreenBounds: ").Append(ScreenBounds).Append(", Resolution: ").Append(Resolution)
                .Append(", IsDuplicated: ").Append(IsDuplicated).Append(", AspectRatio: ").Append(AspectRatio).Append(", NativeResolution: ").Append(NativeResolution)
                .Append(", NativeAspectRatio: ").Append(NativeAspectRatio).Append(", NativeAspectRatioRotated: ").Append(NativeAspectRatioRotated)
                .Append(", AspectRatioIsNative: ").Append(AspectRatioIsNative()).ToString();
        }

        private static double ComputeAspectRatioFromResolution(Size resolution) { return ComputeAspectRatioFromResolution(resolution.Width, resolution.Height); }

        /// <summary>
        /// A height of zero or less gives 0 instead of dividing, so an empty size has an aspect
        /// ratio of 0.
        /// </summary>
        private static double ComputeAspectRatioFromResolution(double width, double height) { return height > 0 ? width / height : 0; }

        private static Size Rotate(Size size) { return new Size(size.Height, size.Width); }
    }
}
