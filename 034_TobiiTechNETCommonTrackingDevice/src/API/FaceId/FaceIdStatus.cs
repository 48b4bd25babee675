/*
 * Lists face identification outcomes, numbered implicitly from zero with Unknown first.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.FaceId
{
    public enum FaceIdStatus
    {
        Unknown,
        Recognized,
        NotRecognized,
        UserNotEnrolled,
    }
}
