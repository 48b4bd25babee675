/*
 * Holds how an eye tracker is mounted: guide count, width, angle and two 3D offsets. All values
 * are set once in the constructor and are read-only from outside.
 */
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup
{
    public class EyetrackerMountingGeometry
    {
        public int NumberOfGuides { get; private set; }
        public double WidthMm { get; private set; }
        public double AngleDegrees { get; private set; }
        public Vector3 InternalOffsetMm { get; private set; }
        public Vector3 ExternalOffsetMm { get; private set; }

        /// <summary>
        /// The external offset comes before the internal one in the argument order, which is the
        /// reverse of the property order.
        /// </summary>
        public EyetrackerMountingGeometry(
            int numberOfGuides, double widthMm, double angleDegrees,
            Vector3 externalOffset,
            Vector3 internalOffset)
        {
            NumberOfGuides = numberOfGuides;
            WidthMm = widthMm;
            AngleDegrees = angleDegrees;
            ExternalOffsetMm = externalOffset;
            InternalOffsetMm = internalOffset;
        }
    }
}
