using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction {
    /// <summary>
    /// Computes a head direction; IsValidInput decides whether a sample can be used, and the
    /// current direction is passed in so implementations can apply hysteresis.
    /// </summary>
    public interface IDirectionAlgorithm
    {
        bool IsValidInput(AggregatedHeadPosition position, AggregatedHeadRotation rotation);

        /// <summary>
        /// Calculates the point at the requested input.
        /// </summary>
        /// <param name="currentHeadDirection">The point we're pointing at currently (Invalid if we didn't point at anything)</param>
        ///	<param name="position">The current head position (if applicable)</param>
        /// <param name="rotationRad">The current head rotation</param>
        /// <param name="trackedScreenPhysicalSizeMm">The physical size of the tracked screen in millimeters</param>
        /// <returns>The point on the screen.</returns>
        HeadDirectionResult ComputeDirection(HeadDirection currentHeadDirection, Vector3 position, Vector3 rotationRad,
            Size trackedScreenPhysicalSizeMm);
    }
}
