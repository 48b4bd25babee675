/*
 * Turns a FaceData into a WPF Rect of its position and size, and classifies it as user, peeker or
 * uncertain by its Distance.
 */
using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;

namespace Tobii.Tech.NETCommon.TrackingDevice.Peeker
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
        /// Distance below 900 gives NotPeeker, above 1000 gives Peeker, and 900 through 1000
        /// inclusive gives NotSure; for example 950 is NotSure.
        /// </summary>
        public static PeekerRole ToPeekerRole(this FaceData face)
        {
            var faceDistance = face.Distance;
            if (faceDistance < _peekerRoleUserThreshold)
            {
                return PeekerRole.NotPeeker;
            }

            if (faceDistance > _peekerRolePeekerThreshold)
            {
                return PeekerRole.Peeker;
            }

            return PeekerRole.NotSure;
        }
    }
}
