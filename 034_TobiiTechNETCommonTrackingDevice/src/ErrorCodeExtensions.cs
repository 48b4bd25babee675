/*
 * Translates native stream-engine result enums into the library's API.ResultCode, so callers see
 * one set of result values. Each subscription class calls ToResultCode on the value returned by a
 * native subscribe or unsubscribe call and returns that result. The two overloads handle
 * unexpected input differently. An unmapped face-id enrollment result throws, while an unmapped
 * error code becomes UnknownError.
 */
using System;
using Tobii.StreamEngine;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    internal static class ErrorCodeExtensions
    {
        /// <summary>
        /// Maps each of the five listed enrollment outcomes one-to-one. A successful enrollment
        /// becomes the same ResultCode.Success that a successful error code produces, so callers
        /// can test both kinds of result the same way.
        /// </summary>
        public static API.ResultCode ToResultCode(this tobii_face_id_enroll_result_t enrollResult)
        {
            switch (enrollResult)
            {
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_SUCCESS:
                    return API.ResultCode.Success;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_PRESENCE_TIMEOUT:
                    return API.ResultCode.FaceIdEnrollTimeout;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_PRESENCE_NO_FACE:
                    return API.ResultCode.FaceIdEnrollNoFace;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_FACE_NOT_ACCEPTED:
                    return API.ResultCode.FaceIdEnrollFaceNotAccepted;
                case tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_INTERNAL_ERROR:
                    return API.ResultCode.FaceIdEnrollInternalError;

                // Any enrollment value outside the five listed cases throws
                // ArgumentOutOfRangeException carrying that value, instead of returning a code.
                default:
                    throw new ArgumentOutOfRangeException(nameof(enrollResult), enrollResult, null);
            }
        }

        /// <summary>
        /// Each listed native error maps to the ResultCode of matching name. TOBII_ERROR_NO_ERROR
        /// becomes Success, which is what the subscription start and end methods return when the
        /// native call worked.
        /// </summary>
        public static API.ResultCode ToResultCode(this tobii_error_t errorCode)
        {
            switch (errorCode)
            {
                case tobii_error_t.TOBII_ERROR_NO_ERROR:
                    return API.ResultCode.Success;
                case tobii_error_t.TOBII_ERROR_INTERNAL:
                    return API.ResultCode.Internal;
                case tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE:
                    return API.ResultCode.InsufficientLicense;
                case tobii_error_t.TOBII_ERROR_NOT_SUPPORTED:
                    return API.ResultCode.NotSupported;
                case tobii_error_t.TOBII_ERROR_NOT_AVAILABLE:
                    return API.ResultCode.NotAvailable;
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED:
                    return API.ResultCode.ConnectionFailed;
                case tobii_error_t.TOBII_ERROR_TIMED_OUT:
                    return API.ResultCode.TimedOut;
                case tobii_error_t.TOBII_ERROR_ALLOCATION_FAILED:
                    return API.ResultCode.AllocationFailed;
                case tobii_error_t.TOBII_ERROR_INVALID_PARAMETER:
                    return API.ResultCode.InvalidParameter;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_ALREADY_STARTED:
                    return API.ResultCode.CalibrationAlreadyStarted;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED:
                    return API.ResultCode.CalibrationNotStarted;
                case tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED:
                    return API.ResultCode.AlreadySubscribed;
                case tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED:
                    return API.ResultCode.NotSubscribed;
                case tobii_error_t.TOBII_ERROR_OPERATION_FAILED:
                    return API.ResultCode.OperationFailed;
                case tobii_error_t.TOBII_ERROR_CONFLICTING_API_INSTANCES:
                    return API.ResultCode.ConflictingApiInstances;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY:
                    return API.ResultCode.CalibrationBusy;
                case tobii_error_t.TOBII_ERROR_CALLBACK_IN_PROGRESS:
                    return API.ResultCode.CallbackInProgress;
                case tobii_error_t.TOBII_ERROR_TOO_MANY_SUBSCRIBERS:
                    return API.ResultCode.TooManySubscribers;
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER:
                    return API.ResultCode.ConnectionFailedDriver;
                case tobii_error_t.TOBII_ERROR_UNAUTHORIZED:
                    return API.ResultCode.Unauthorized;
                case tobii_error_t.TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS:
                    return API.ResultCode.FirmwareUpgradeInProgress;
                // Unlike the enrollment overload, an unlisted or out-of-range error value never
                // throws. Every such value becomes UnknownError, so the caller cannot recover the
                // original numeric code.
                default:
                    return API.ResultCode.UnknownError;
            }
        }
    }
}
