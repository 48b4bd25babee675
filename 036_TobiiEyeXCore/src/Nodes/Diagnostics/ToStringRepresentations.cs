/*
 * Extension methods turn numbers, vectors and eye-tracking samples into comma-separated text,
 * building each larger record from the double formatter upward so that one EyeInfoData becomes one
 * flat line. Doubles are formatted with the invariant culture, so the decimal separator is a point
 * and never clashes with the commas between fields.
 */
namespace Tobii.EyeX.Core.Nodes.Diagnostics {
    using System.Globalization;
    using Tobii.Tech.NETCommon.Mathematics;
    using EyeTracking;

    public static class ToStringRepresentations {
        public static string ToStringRepresentation(this double data) {
            return data.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToStringRepresentation(this Vector2 vector2) {
            // Writes X, then a comma, then Y; for example, (1.5, -2) gives "1.5,-2".
            return vector2.X.ToStringRepresentation() + "," + vector2.Y.ToStringRepresentation();
        }

        public static string ToStringRepresentation(this Vector3 vector3) {
            return vector3.X.ToStringRepresentation() + "," + vector3.Y.ToStringRepresentation() + "," +
                   vector3.Z.ToStringRepresentation();
        }

        public static string ToStringRepresentation(this EyeInfo eyeInfo) {
            return ""
                   + eyeInfo.GazePointOnDisplayNormalized.ToStringRepresentation() + ","
                   + eyeInfo.GazePointFromScreenCenterMM.ToStringRepresentation() + ","
                   + eyeInfo.EyePositionInTrackBoxNormalized.ToStringRepresentation() + ","
                   + eyeInfo.EyePositionFromScreenCenterMM.ToStringRepresentation();
        }

        public static string ToStringRepresentation(this EyeInfoData data) {
            // Enum fields are cast to int, so the text holds their numeric values rather than
            // their names. Any reader of this record must follow the same field order.
            return ""
                   + ((int) data.ConfiguredEyesWithGaze) + ","
                   + ((int) data.DetectedEyes) + ","
                   + data.Left.ToStringRepresentation() + ","
                   + data.Right.ToStringRepresentation() + ","
                   + data.Timestamp.ToStringRepresentation() + ","
                   + ((int) data.TrackedEyes);
        }

        public static string ToStringRepresentation(this bool data) {
            // Writes booleans as 1 or 0 instead of True or False.
            return data ? "1" : "0";
        }
    }
}
