/*
 * Converts face detections into a WPF Rect and sorts a face into a peeker role by comparing its
 * Distance with two fixed thresholds.
 */
using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
    public static class FaceDataExtensionMethods
    {
        private static readonly int _peekerRoleUserThreshold = 900;
        private static readonly int _peekerRolePeekerThreshold = 1000;

        public static Rect ToRect(this FaceData face)
        {
            return new Rect(face.X, face.Y, face.Width, face.Height);
        }

        /// <summary>
        /// The bands are half-open: a Distance of 899 gives NotPeeker, 900 through 999 give
        /// NotSure, and 1000 or more gives Peeker.
        /// </summary>
        public static PeekerRole ToPeekerRole(this FaceData face)
        {
            var distance = face.Distance;

            if (distance < _peekerRoleUserThreshold)
            {
                return PeekerRole.NotPeeker;
            }

            if (distance < _peekerRolePeekerThreshold)
            {
                return PeekerRole.NotSure;
            }

            return PeekerRole.Peeker;
        }
    }
}
