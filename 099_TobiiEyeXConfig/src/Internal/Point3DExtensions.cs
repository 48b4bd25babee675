using Tobii.Gaze.Core;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Config.Internal
{
    /// <summary>
    /// Extensions methods for <see cref="Point3D"/> struct.
    /// </summary>
    internal static class Point3DExtensions
    {
        /// <summary>
        /// Compares this instance to a specified <paramref name="otherPoint"/> parameter with a given <paramref name="tolerance"/>
        /// and returns an indication of whether the value of this instance is equal to  the value of
        /// the <paramref name="otherPoint"/> parameter.
        ///
        /// Returns true if X, Y and Z are all within a defined <paramref name="tolerance"/>.
        /// </summary>
        /// <param name="point">The point struct reference</param>
        /// <param name="otherPoint">A point struct to compare with this instance.</param>
        /// <param name="tolerance">The tolerance value with which to compare this instance.</param>
        /// <returns>
        /// Returns true if X, Y and Z are all within a defined <paramref name="tolerance"/>.
        /// </returns>
        public static bool CompareTo(this Point3D point, Point3D otherPoint, double tolerance)
        {
            // The tolerance is applied to each axis on its own, not to the straight-line distance
            // between the points, so a point near the limit on all three axes can still match. All
            // three axes must pass, and checking stops at the first axis that fails.
            return
                point.X.IsCloseTo(otherPoint.X, tolerance) &&
                point.Y.IsCloseTo(otherPoint.Y, tolerance) &&
                point.Z.IsCloseTo(otherPoint.Z, tolerance);
        }
    }
}
