/*
 * Turns a position inside a one-dimensional viewport into a signed panning speed in millimetres
 * per second: negative near the lower bound, positive near the upper bound and zero in between.
 * The width of the pan zone at each edge comes from the viewport width. Inside that zone the speed
 * follows a shared two-segment spline, and just outside the bound a linear leading zone ramps it
 * down. When enabled, the speed is also scaled by the viewport width against a 200 mm reference.
 * The constructor sets defaults, and all settings stay writable afterwards.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Describes a panning velocity curve for use when browsing.
    /// </summary>
    internal class BrowsingPanningVelocityProfile : IPanningVelocityProfile
    {
        #region ** implementation of IPanningVelocityProfile **
        /// <inheritdoc />
        public double PeakVelocityMmPerSecond { get; set; }
        /// <inheritdoc />
        public bool AdaptVelocityToViewport { get; set; }
        /// <inheritdoc />
        public double MaxPanZoneFractionOfFullWidth { get; set; }
        /// <inheritdoc />
        public double MinPanZoneWidthMm { get; set; }
        /// <inheritdoc />
        public double MaxPanZoneWidthMm { get; set; }
        /// <inheritdoc />
        public double LeadingZoneWidthMm { get; set; }
        /// <inheritdoc />
        public virtual double GetPanningVelocityMmPerSecond(double positionMm, double lowerBoundMm, double upperBoundMm)
        {
            // Example with the defaults, bounds 0 and 200 and position 10: pan zone 200*0.25 = 50,
            // scaling clamps (200-200)/200 = 0 up to 0.5, the position is at or below the centre
            // 100, so the result is -200*0.5*spline(10/50).
            var viewportWidthMm = upperBoundMm - lowerBoundMm;
            var panZoneWidthMm = GetPanZoneWidthMm(viewportWidthMm);

            // A zero-width pan zone means the viewport is too narrow to pan at all; returning
            // early also avoids dividing by zero in GetRelativeVelocityByPosition.
            if (panZoneWidthMm == 0)
            {
                return 0;
            }

            var scalingFactor = 1.0;
            if (AdaptVelocityToViewport)
            {
                scalingFactor = GetVelocityScalingFactorByViewportSize(upperBoundMm - lowerBoundMm);
            }

            var viewportCenterPositionMm = (lowerBoundMm + upperBoundMm) / 2;
            
            // The exact centre counts as the lower half. On each side the distance is measured
            // inward from the nearer bound.
            if (positionMm <= viewportCenterPositionMm)
            {
                return -PeakVelocityMmPerSecond * scalingFactor * GetRelativeVelocityByPosition(positionMm - lowerBoundMm, panZoneWidthMm);
            }
            else
            {
                return PeakVelocityMmPerSecond * scalingFactor * GetRelativeVelocityByPosition(upperBoundMm - positionMm, panZoneWidthMm);
            }
        }

        #endregion
        #region ** private methods **

        /// <summary>
        /// relPosMm is the distance inward from a bound, negative outside the viewport. From
        /// -LeadingZoneWidthMm up to 0 the value rises linearly from 0 toward 1 (leading zone 10,
        /// relPos -5 gives 0.5). Inside the pan zone it is the spline at the fraction of the zone.
        /// Beyond either zone it is 0. A zero leading zone never matches the first test, so it is
        /// never divided by.
        /// </summary>
        private double GetRelativeVelocityByPosition(double relPosMm, double panZoneWidthMm)
        {
            if (-LeadingZoneWidthMm <= relPosMm && relPosMm < 0)
            {
                return (relPosMm + LeadingZoneWidthMm)/LeadingZoneWidthMm;
            }

            if (0 <= relPosMm && relPosMm < panZoneWidthMm)
            {
                return _spline.GetValue(relPosMm / panZoneWidthMm);
            }

            return 0;
        }

        /// <summary>
        /// Calculate the width of the pan zone.
        /// </summary>
        /// <param name="viewportWidthMm">Viewportwidth in millimeters</param>
        /// <returns>
        /// If viewportWidthMm * MaxPanZoneFractionOfFullWidth is smaller than MinPanZoneWidthMm: 0; Else min(MaxPanZoneWidthMm, viewportWidthMm * MaxPanZoneFractionOfFullWidth)
        /// </returns>
        private double GetPanZoneWidthMm(double viewportWidthMm)
        {
            // With the defaults: a 40 mm viewport gives 10 < 15, so 0; a 120 mm viewport gives 30;
            // a 400 mm viewport gives 100, capped to 50.
            var fractionalPanZoneWidthMm = viewportWidthMm * MaxPanZoneFractionOfFullWidth;

            if (fractionalPanZoneWidthMm < MinPanZoneWidthMm)
            {
                return 0;
            }

            return Math.Min(fractionalPanZoneWidthMm, MaxPanZoneWidthMm);
        }

        private const double DefaultPeakVelocityMmPerSecond = 200;
        private const bool DefaultAdaptVelocityToViewport = true;
        private const double DefaultMaxPanZoneFractionOfFullWidth = 0.25;
        private const double DefaultMinPanZoneWidthMm = 15;
        private const double DefaultMaxPanZoneWidthMm = 50;
        private const double DefaultLeadingZoneWidthMm = 10;

        /// <summary>
        /// Given in millimeters, reference width that applies when the setting AdaptVelocityToViewport is true.
        /// </summary>
        private const double BaseViewportWidthMm = 200.0;

        /// <summary>
        /// One spline is shared by all instances; its shape is fixed and is not affected by the
        /// settable properties.
        /// </summary>
        private static readonly SplineFunction _spline = SplineHelper.CreateTwoSegmentSplineFunction(q: 0.3, p: 1.0, yq: 0.8);


        #endregion
        #region ** constructor **

        public BrowsingPanningVelocityProfile()
        {
                PeakVelocityMmPerSecond = DefaultPeakVelocityMmPerSecond;
                AdaptVelocityToViewport = DefaultAdaptVelocityToViewport;
                MaxPanZoneFractionOfFullWidth = DefaultMaxPanZoneFractionOfFullWidth;
                MinPanZoneWidthMm = DefaultMinPanZoneWidthMm;
                MaxPanZoneWidthMm = DefaultMaxPanZoneWidthMm;
                LeadingZoneWidthMm = DefaultLeadingZoneWidthMm;                
        }

        #endregion 

        #region ** private methods **

        /// <summary>
        /// Example: 300 mm gives (300-200)/200 = 0.5, 500 mm gives 1.5, 800 mm gives 3, clamped to
        /// 2.5; any width of 300 mm or less ends at the 0.5 floor.
        /// </summary>
        private double GetVelocityScalingFactorByViewportSize(double viewportWidthMm)
        {
            var scalingFactor = (viewportWidthMm - BaseViewportWidthMm) / BaseViewportWidthMm;
            scalingFactor = Math.Max(0.5, Math.Min(2.5, scalingFactor));
            return scalingFactor;
        }
        #endregion
    }
}
