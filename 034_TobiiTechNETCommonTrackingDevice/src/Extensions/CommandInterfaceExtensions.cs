/*
 * Casts a command-interface subscription to the face id enrollment kind. A subscription of any
 * other kind throws InvalidCastException, and null stays null.
 */
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;
using Tobii.Tech.NETCommon.TrackingDevice.FaceId;

namespace Tobii.Tech.NETCommon.TrackingDevice.Extensions
{
    public static class CommandInterfaceExtensions
    {
        public static IFaceIdEnrollmentSubscription AsFaceIdEnrollmentSubscription(this ICommandInterfaceSubscription commandInterfaceSubscription)
        {
            return (IFaceIdEnrollmentSubscription)commandInterfaceSubscription;
        }
    }
}
