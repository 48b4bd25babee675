/*
 * Computes a panning speed along one axis from a position and the bounds of a region. The speed
 * follows a spline inside a zone ending at the upper bound, ramps linearly down to zero in a
 * leading zone just past it, and is zero everywhere else. It is also zero when the region is
 * narrower than the minimum pan zone.
 */
using System;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core
{
    internal class ReadingPanningVelocityProfile : IPanningVelocityProfile
    {
        private const double DefaultPeakVelocityMmPerSecond = 50.0;

        protected const double DefaultMinPanZoneWidthMm = 15;
        private const double DefaultPanZoneWidthMm = 40;
        protected const double DefaultLeadingZoneWidthMm = 10;

        public ReadingPanningVelocityProfile()
        {
            PeakVelocityMmPerSecond = DefaultPeakVelocityMmPerSecond;
            MinPanZoneWidthMm = DefaultMinPanZoneWidthMm;
            PanZoneWidthMm = DefaultPanZoneWidthMm;
            LeadingZoneWidthMm = DefaultLeadingZoneWidthMm;
        }

        public double PeakVelocityMmPerSecond { get; set; }

        public double MinPanZoneWidthMm { get; set; }

        public double PanZoneWidthMm { get; set; }

        public double LeadingZoneWidthMm { get; set; }

        /// <summary>
        /// Example with the default settings and bounds 0 to 100: the pan zone is 40 mm wide, so
        /// positions from 60 to 100 give 50 × spline((100 − pos) / 40). At 105 the ramp gives 50 ×
        /// (110 − 105) / 10 = 25 mm/s, falling to 0 at 110. Bounds of 0 to 10 give 0, because 10 is
        /// less than 15.
        /// </summary>
        public double GetPanningVelocityMmPerSecond(double positionMm, double lowerBoundMm, double upperBoundMm)
        {
            var panZoneWidthMm = Math.Min(PanZoneWidthMm, upperBoundMm - lowerBoundMm);
            if (panZoneWidthMm < MinPanZoneWidthMm)
            {
                // We're in a zone that's too small; no panning to do here at all.
                return 0;
            }
            else if (upperBoundMm - panZoneWidthMm <= positionMm && positionMm <= upperBoundMm)
            {
                var s = (upperBoundMm - positionMm) / panZoneWidthMm;
                return PeakVelocityMmPerSecond * _spline.GetValue(s);
            }
            else if (upperBoundMm < positionMm && positionMm < upperBoundMm + LeadingZoneWidthMm)
            {
                var s = (upperBoundMm + LeadingZoneWidthMm - positionMm) / LeadingZoneWidthMm;
                return PeakVelocityMmPerSecond * s;
            }
            else
            {
                return 0;
            }
        }

        private static readonly SplineFunction _spline = SplineHelper.CreateTwoSegmentSplineFunction(0.3, 1.0, 0.5);
    }
}
