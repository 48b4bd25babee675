/*
 * Extension methods that turn a tracked face into a WPF Rect of its position and size, and into a
 * peeker role by comparing its distance with two fixed thresholds.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using System.Windows;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
    public static class FaceDataExtensionMethods
    {
        private static readonly int _peekerRoleUserThreshold = 900;
        private static readonly int _peekerRolePeekerThreshold = 1000;

        public static Rect ToRect(this FaceData face) => new Rect(face.X, face.Y, face.Width, face.Height);

        public static PeekerRole ToPeekerRole(this FaceData face)
        {
            var distance = face.Distance;
            // Example: distance 850 gives NotPeeker, 950 gives NotSure, and 1000 or more gives
            // Peeker.
            if (distance < _peekerRoleUserThreshold) return PeekerRole.NotPeeker;
            if (distance < _peekerRolePeekerThreshold) return PeekerRole.NotSure;

            return PeekerRole.Peeker;
        }
    }
}
