/*
 * Adds to stream readiness whether the user must re-enroll and whether the device supports
 * enrollment.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.FaceId
{
    public interface IFaceIdStreamReadiness : IStreamReadiness
    {
        bool ReEnrollmentNeeded { get; }
        bool DeviceReady { get; }
    }
}
