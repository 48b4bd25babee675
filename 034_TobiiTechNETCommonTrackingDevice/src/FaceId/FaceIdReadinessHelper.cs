/*
 * Reports false when the stream manager has no face id state capability, when that capability has
 * no readiness, or when its readiness is not face id readiness.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.FaceId
{
    public static class FaceIdReadinessHelper
    {
        public static bool IsReEnrollmentNeeded(IStreamManager streamManager)
        {
            var service = streamManager.GetCapability(StreamType.FaceIdState)?.StreamReadiness as IFaceIdStreamReadiness;

            return service != null && service.ReEnrollmentNeeded;
        }
    }
}
