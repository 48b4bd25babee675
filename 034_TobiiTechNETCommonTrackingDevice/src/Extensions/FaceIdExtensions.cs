/*
 * Translates a device face id enrollment outcome into this library's ResultCode, with one case for
 * each of the five handled outcomes.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Tech.NETCommon.TrackingDevice.Extensions
{
    internal static class FaceIdExtensions
    {
        public static ResultCode ToResultCode(this FaceIdEnrollResult enrollResult)
        {
            switch (enrollResult)
            {
                case FaceIdEnrollResult.Ok:
                    return ResultCode.Ok;
                case FaceIdEnrollResult.ErrUndefined:
                    return ResultCode.FaceIdEnrollErrUndefined;
                case FaceIdEnrollResult.ErrUserPresenceNeedCalibration:
                    return ResultCode.FaceIdEnrollErrUserPresenceNeedsCalibration;
                case FaceIdEnrollResult.ErrUserPresenceTooFarAway:
                    return ResultCode.FaceIdEnrollErrUserPresenceTooFarAway;
                case FaceIdEnrollResult.ErrUserPresenceTooClose:
                    return ResultCode.FaceIdEnrollErrUserPresenceTooClose;
                // An outcome without a mapping throws ArgumentOutOfRangeException carrying the
                // value. FaceIdContext.Enroll calls this for every non-Ok device outcome, so an
                // unmapped outcome reaches its caller as an exception rather than as a result
                // code.
                default:
                    throw new ArgumentOutOfRangeException(nameof(enrollResult), enrollResult, null);
            }
        }
    }
}
