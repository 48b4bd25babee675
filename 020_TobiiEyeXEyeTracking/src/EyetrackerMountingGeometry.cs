/*
 * Holds how an eye tracker is mounted, with guide count, width, angle and two 3D offsets in
 * millimeters, all set once in the constructor. One method exports the angle and offsets as a
 * nested property bag.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking
{
    public class EyetrackerMountingGeometry
    {
        public int NumberOfGuides { get; private set; }

        public double WidthMm { get; private set; }

        public double AngleDegrees { get; private set; }

        public Vector3 InternalOffsetMm { get; private set; }

        public Vector3 ExternalOffsetMm { get; private set; }

        /// <summary>
        /// Arguments come in external-then-internal order, the reverse of the property
        /// declarations, so callers must not swap the two offsets.
        /// </summary>
        public EyetrackerMountingGeometry(
            int numberOfGuides,
            double widthMm,
            double angleDegrees,
            Vector3 externalOffset,
            Vector3 internalOffset)
        {
            NumberOfGuides = numberOfGuides;
            WidthMm = widthMm;
            AngleDegrees = angleDegrees;
            ExternalOffsetMm = externalOffset;
            InternalOffsetMm = internalOffset;
        }

        /// <summary>
        /// Only the angle and the two offsets go into the template, each offset as its own bag of
        /// X, Y and Z; NumberOfGuides and WidthMm are left out.
        /// </summary>
        public IPropertyBag GetScreenPlaneTemplate()
        {
            return new PropertyBagBuilder()
                .Add("AngleDegrees", AngleDegrees)
                .Add("InternalOffsetMm", new PropertyBagBuilder()
                     .Add("X", InternalOffsetMm.X)
                     .Add("Y", InternalOffsetMm.Y)
                     .Add("Z", InternalOffsetMm.Z)
                     .Build())
                .Add("ExternalOffsetMm", new PropertyBagBuilder()
                     .Add("X", ExternalOffsetMm.X)
                     .Add("Y", ExternalOffsetMm.Y)
                     .Add("Z", ExternalOffsetMm.Z)
                     .Build())
                .Build();
        }
    }
}
