/*
 * Describes a tracker's physical layout: number of guides, body width, total width, mounting
 * angle, and internal and external offsets. MountingAngle and ExternalOffset can be changed after
 * construction, while the other values are fixed by the constructor.
 */
using Tobii.Configuration.Common.Utils;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    public class EyeTrackerSpecifications
    {
        public EyeTrackerSpecifications(
            NumberOfGuides numberOfGuides,
            double eyeTrackerWidth,
            double totalWidth,
            Angle mountingAngle,
            Vector3 internalOffset,
            Vector3 externalOffset)
        {
            NumberOfGuides = numberOfGuides;
            EyeTrackerWidth = eyeTrackerWidth;
            TotalWidth = totalWidth;
            MountingAngle = mountingAngle;
            InternalOffset = internalOffset;
            ExternalOffset = externalOffset;
        }

        public NumberOfGuides NumberOfGuides { get; private set; }

        /// <summary>
        /// Width of the tracker body alone; callers pass the device's WidthMm or a value from the
        /// static table.
        /// </summary>
        public double EyeTrackerWidth { get; private set; }

        // The width of the eye tracker, including guides and toggles.
        public double TotalWidth { get; private set; }

        public Angle MountingAngle { get; set; }

        public Vector3 InternalOffset { get; private set; }

        public Vector3 ExternalOffset { get; set; }
    }
}
