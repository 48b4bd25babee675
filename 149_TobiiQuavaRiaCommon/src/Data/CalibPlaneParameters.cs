/*
 * Carries the screen size and the distance, height, angle and mounting offsets that describe a
 * calibration plane, serialized by data contract with an empty namespace.
 */
using System.Runtime.Serialization;
using System.Windows;

namespace Tobii.QuavaRia.Common.Data
{
    [DataContract(Namespace = "")]
    public sealed class CalibPlaneParameters
    {
        public CalibPlaneParameters(
            Size screenSize,
            double distance,
            double height,
            double angle,
            double mountOffsetX,
            double mountOffsetY,
            double mountOffsetZ,
            double mountAngle)
        {
            // Assigns each argument unchanged, with no range checks; the setters are public, so
            // any value can also be replaced after construction.
            ScreenSize = screenSize;
            Distance = distance;
            Height = height;
            Angle = angle;
            MountOffsetX = mountOffsetX;
            MountOffsetY = mountOffsetY;
            MountOffsetZ = mountOffsetZ;
            MountAngle = mountAngle;
        }

        [DataMember]
        public Size ScreenSize { get; set; }

        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public double Angle { get; set; }

        [DataMember]
        public double MountOffsetX { get; set; }

        [DataMember]
        public double MountOffsetY { get; set; }

        [DataMember]
        public double MountOffsetZ { get; set; }

        [DataMember]
        public double MountAngle { get; set; }
    }
}
