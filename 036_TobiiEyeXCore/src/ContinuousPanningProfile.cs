/*
 * Turns a gaze point inside a pannable area into a panning velocity in pixels per second. The
 * constructor reads the profile name and tuning values from the behavior's property bag and picks
 * a reading or a browsing velocity curve. GetPanningVelocity converts pixel coordinates to
 * millimetres, asks that curve for a speed per axis, or along the ray from the centre in radial
 * mode, and scales the result back to pixels. It then zeroes any component that points in a
 * direction not offered by the pan-direction flags.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core
{
    internal class ContinuousPanningProfile
    {
        private double _pixelsPerMillimeter;
        private PanningProfile _panningProfile;
        private IPanningVelocityProfile _profile;

        public ContinuousPanningProfile(IBehavior pannableBehavior, double pixelsPerMillimeter)
        {
            _pixelsPerMillimeter = pixelsPerMillimeter;
            var data = pannableBehavior.Data;
            // The parse ignores case; if the value is missing or names no member, the out field is
            // left at the enum's zero value.
            Enum.TryParse(data.GetValueOrDefault<string>("Profile"), true, out _panningProfile);

            // Only the Reading profile gets the reading curve; every other profile, Radial
            // included, uses the browsing curve.
            if (_panningProfile == PanningProfile.Reading)
            {
                _profile = CreateReadingProfile(data);
                return;
            }

            _profile = CreateBrowsingProfile(data);
        }

        public Vector2 GetPanningVelocity(Vector2 gazePoint, Rectangle pannableBounds, PanDirections panDirectionsAvailable)
        {
            // Radial mode pans along the gaze direction from the centre instead of treating each
            // axis on its own.
            if (_panningProfile == PanningProfile.Radial)
            {
                return GetRadialPanningVelocity(gazePoint, pannableBounds, panDirectionsAvailable);
            }

            var horizontalVelocity = 0.0;
            var verticalVelocity = 0.0;

            // Horizontal, Vertical and the two "first then" profiles each evaluate their own axes,
            // and Reading evaluates only the vertical one. Any axis that is not evaluated stays at
            // zero.
            if (_panningProfile == PanningProfile.Horizontal ||
                _panningProfile == PanningProfile.VerticalFirstThenHorizontal ||
                _panningProfile == PanningProfile.HorizontalFirstThenVertical)
            {
                // Positions are divided by pixels per millimetre so the curve works in
                // millimetres, and the result is multiplied back. For example, at 4 px/mm a gaze X
                // of 400 px becomes 100 mm, and a curve result of 20 mm/s becomes 80 px/s.
                horizontalVelocity = _pixelsPerMillimeter * _profile.GetPanningVelocityMmPerSecond(
                    positionMm: gazePoint.X / _pixelsPerMillimeter,
                    lowerBoundMm: pannableBounds.Left / _pixelsPerMillimeter,
                    upperBoundMm: pannableBounds.Right / _pixelsPerMillimeter);
            }

            if (_panningProfile == PanningProfile.Vertical ||
                _panningProfile == PanningProfile.VerticalFirstThenHorizontal ||
                _panningProfile == PanningProfile.HorizontalFirstThenVertical ||
                _panningProfile == PanningProfile.Reading)
            {
                verticalVelocity = _pixelsPerMillimeter * _profile.GetPanningVelocityMmPerSecond(
                    positionMm: gazePoint.Y / _pixelsPerMillimeter,
                    lowerBoundMm: pannableBounds.Top / _pixelsPerMillimeter,
                    upperBoundMm: pannableBounds.Bottom / _pixelsPerMillimeter);
            }

            // The vertical axis has priority here: horizontal panning survives only while the
            // vertical speed is about zero.
            if (_panningProfile == PanningProfile.VerticalFirstThenHorizontal && !MathHelper.Approximately(verticalVelocity, 0.0))
            {
                horizontalVelocity = 0.0;
            }

            // This is the mirror rule, where horizontal panning wins and vertical survives only
            // while horizontal is about zero.
            if (_panningProfile == PanningProfile.HorizontalFirstThenVertical && !MathHelper.Approximately(horizontalVelocity, 0.0))
            {
                verticalVelocity = 0.0;
            }

            var panningVelocity = new Vector2(x: horizontalVelocity, y: verticalVelocity);
            ConstrainVelocityToAvailablePanDirections(ref panningVelocity, panDirectionsAvailable);
            return panningVelocity;
        }

        private static IPanningVelocityProfile CreateReadingProfile(IPropertyBag data)
        {
            var profile = new ReadingPanningVelocityProfile();

            // Each setter runs only when the key is present, so a missing key keeps the profile's
            // own default.
            LoadState("PeakVelocity", x => profile.PeakVelocityMmPerSecond = x, data);
            LoadState("PanZoneSize", x => profile.PanZoneWidthMm = x, data);

            return profile;
        }

        private static IPanningVelocityProfile CreateBrowsingProfile(IPropertyBag data)
        {
            var profile = new BrowsingPanningVelocityProfile();

            LoadState("PeakVelocity", x => profile.PeakVelocityMmPerSecond = x, data);
            // The explicitly typed bool parameter selects the overload that reads an integer flag;
            // the untyped lambdas bind to the double overload.
            LoadState("AdaptVelocityToViewport", (bool x) => profile.AdaptVelocityToViewport = x, data);
            LoadState("MaxPanZoneRelativeSize", x => profile.MaxPanZoneFractionOfFullWidth = x, data);
            LoadState("MaxPanZoneSize", x => profile.MaxPanZoneWidthMm = x, data);

            return profile;
        }

        private static void LoadState(string propertyName, Action<double> propertySetter, IPropertyBag data)
        {
            var value = 0.0;
            if (data.TryGetValue(propertyName, out value))
            {
                propertySetter.Invoke(value);
            }
        }

        private static void LoadState(string propertyName, Action<bool> propertySetter, IPropertyBag data)
        {
            // The flag is stored as an integer, and any non-zero value means true.
            var value = 0;
            if (data.TryGetValue(propertyName, out value))
            {
                propertySetter.Invoke(value != 0);
            }
        }

        private Vector2 GetRadialPanningVelocity(Vector2 gazePoint, Rectangle pannableBounds, PanDirections panDirectionsAvailable)
        {
            // For each axis, RelativeDistance gives how many gaze offsets fit between the centre
            // and the left or top edge. The smaller magnitude belongs to the edge the gaze ray
            // reaches first. Example: with centre (100,50), left edge 0 and gaze (150,50), the
            // horizontal value is (0-100)/(150-100) = -2 and the vertical value is +infinity, so
            // the result is 2.
            var center = pannableBounds.Center;
            var relativeDistanceHorizontal = RelativeDistance(center.X, gazePoint.X, pannableBounds.Left);
            var relativeDistanceVertical = RelativeDistance(center.Y, gazePoint.Y, pannableBounds.Top);

            var relativeDistance = Math.Min(
                Math.Abs(relativeDistanceHorizontal),
                Math.Abs(relativeDistanceVertical));

            var directionVector = gazePoint - center;
            var gazeDistanceFromCenter = directionVector.Length();

            // With the gaze on the centre there is no direction, so zero velocity is returned;
            // this also avoids dividing by zero below.
            if (gazeDistanceFromCenter < 0.000001)
            {
                return new Vector2();
            }

            var gazeDistanceFromCenterInMillimeters = gazeDistanceFromCenter / _pixelsPerMillimeter;
            // The bounds are ± the centre-to-edge distance along the gaze ray, in millimetres. In
            // the example that is ±2 × 50 px, so the edge lies 100 px from the centre.
            var panningSpeed = _pixelsPerMillimeter * _profile.GetPanningVelocityMmPerSecond(gazeDistanceFromCenterInMillimeters,
                -relativeDistance * gazeDistanceFromCenterInMillimeters,
                relativeDistance * gazeDistanceFromCenterInMillimeters);

            // Dividing the speed by the distance and multiplying by the offset vector gives a
            // vector of length |speed| that points from the centre toward the gaze. Taking the
            // absolute value means the sign comes only from the direction.
            var velocity = (Math.Abs(panningSpeed) / gazeDistanceFromCenter) * directionVector;

            ConstrainVelocityToAvailablePanDirections(ref velocity, panDirectionsAvailable);

            return velocity;
        }

        private static double RelativeDistance(double center, double gaze, double edge)
        {
            if (Math.Abs(gaze - center) < 0.000001)
            {
                // Infinity keeps an axis the gaze does not move along from ever being chosen by
                // the Math.Min in the caller.
                return double.PositiveInfinity;
            }

            var absoluteDistanceCenterToEdge = edge - center;
            var absoluteDistanceCenterToGaze = gaze - center;
            return absoluteDistanceCenterToEdge / absoluteDistanceCenterToGaze;
        }

        private void ConstrainVelocityToAvailablePanDirections(ref Vector2 vector, PanDirections panDirectionsAvailable)
        {
            // Negative X is checked against Left and positive X against Right; negative Y is
            // checked against Up and positive Y against Down. Components that are already about
            // zero are left as they are.
            if (!MathHelper.Approximately(vector.X, 0.0))
            {
                var allowHorizontalPanningNegative = panDirectionsAvailable.HasFlag(PanDirections.Left);
                var allowHorizontalPanningPositive = panDirectionsAvailable.HasFlag(PanDirections.Right);

                if (!allowHorizontalPanningNegative && vector.X < 0.0)
                    vector.X = 0.0;
                if (!allowHorizontalPanningPositive && vector.X > 0.0)
                    vector.X = 0.0;
            }

            if (!MathHelper.Approximately(vector.Y, 0.0))
            {
                var allowVerticalPanningNegative = panDirectionsAvailable.HasFlag(PanDirections.Up);
                var allowVerticalPanningPositive = panDirectionsAvailable.HasFlag(PanDirections.Down);

                if (!allowVerticalPanningNegative && vector.Y < 0.0)
                    vector.Y = 0.0;
                if (!allowVerticalPanningPositive && vector.Y > 0.0)
                    vector.Y = 0.0;
            }
        }
    }
}
