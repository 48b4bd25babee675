/*
 * Adds face id enrollment and clearing to a command-interface subscription, each returning a
 * ResultCode.
 */
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;

namespace Tobii.Tech.NETCommon.TrackingDevice.FaceId
{
    public interface IFaceIdEnrollmentSubscription : ICommandInterfaceSubscription
    {
        ResultCode Enroll();
        ResultCode ClearEnrollment();
    }
}
