/*
 * Translates outcome codes into the adapter's own ResultCode so callers deal with a single result
 * type. One extension maps a face-ID enrollment outcome. The other maps the native Stream Engine
 * tobii_error_t, and the factory in this document applies it to each native result it returns. The
 * two differ on unrecognised input: the enrollment mapping throws, while the error mapping falls
 * back to a catch-all code.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions {
    internal static class ErrorCodeExtensions {
        /// <summary>
        /// Maps each of the five named enrollment outcomes one-to-one, and only Success becomes
        /// ResultCode.Success, so a caller can treat any other returned code as a failed
        /// enrollment.
        /// </summary>
        public static ResultCode ToResultCode(this FaceIdEnrollResult enrollResult) {
            switch (enrollResult) {
                case FaceIdEnrollResult.Success:
                    return ResultCode.Success;
                case FaceIdEnrollResult.Timeout:
                    return ResultCode.FaceIdEnrollTimeout;
                case FaceIdEnrollResult.NoFace:
                    return ResultCode.FaceIdEnrollNoFace;
                case FaceIdEnrollResult.FaceNotAccepted:
                    return ResultCode.FaceIdEnrollFaceNotAccepted;
                case FaceIdEnrollResult.InternalError:
                    return ResultCode.FaceIdEnrollInternalError;
                default:
                    // A value outside the five cases, such as an integer cast to
                    // FaceIdEnrollResult, throws here instead of yielding a code, so callers must
                    // pass only the enum's named values.
                    throw new ArgumentOutOfRangeException(nameof(enrollResult), enrollResult, null);
            }
        }

        /// <summary>
        /// Converts a native Stream Engine error to the matching ResultCode through a name-for-name
        /// table, in which TOBII_ERROR_NO_ERROR is the only case that maps to Success.
        /// </summary>
        public static ResultCode ToResultCode(this tobii_error_t errorCode) {
            switch (errorCode) {
                case tobii_error_t.TOBII_ERROR_NO_ERROR:
                    return ResultCode.Success;
                case tobii_error_t.TOBII_ERROR_INTERNAL:
                    return ResultCode.Internal;
                case tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE:
                    return ResultCode.InsufficientLicense;
                case tobii_error_t.TOBII_ERROR_NOT_SUPPORTED:
                    return ResultCode.NotSupported;
                case tobii_error_t.TOBII_ERROR_NOT_AVAILABLE:
                    return ResultCode.NotAvailable;
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED:
                    return ResultCode.ConnectionFailed;
                case tobii_error_t.TOBII_ERROR_TIMED_OUT:
                    return ResultCode.TimedOut;
                case tobii_error_t.TOBII_ERROR_ALLOCATION_FAILED:
                    return ResultCode.AllocationFailed;
                case tobii_error_t.TOBII_ERROR_INVALID_PARAMETER:
                    return ResultCode.InvalidParameter;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_ALREADY_STARTED:
                    return ResultCode.CalibrationAlreadyStarted;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED:
                    return ResultCode.CalibrationNotStarted;
                case tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED:
                    return ResultCode.AlreadySubscribed;
                case tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED:
                    return ResultCode.NotSubscribed;
                case tobii_error_t.TOBII_ERROR_OPERATION_FAILED:
                    return ResultCode.OperationFailed;
                case tobii_error_t.TOBII_ERROR_CONFLICTING_API_INSTANCES:
                    return ResultCode.ConflictingApiInstances;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY:
                    return ResultCode.CalibrationBusy;
                case tobii_error_t.TOBII_ERROR_CALLBACK_IN_PROGRESS:
                    return ResultCode.CallbackInProgress;
                case tobii_error_t.TOBII_ERROR_TOO_MANY_SUBSCRIBERS:
                    return ResultCode.TooManySubscribers;
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER:
                    return ResultCode.ConnectionFailedDriver;
                case tobii_error_t.TOBII_ERROR_UNAUTHORIZED:
                    return ResultCode.Unauthorized;
                case tobii_error_t.TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS:
                    return ResultCode.FirmwareUpgradeInProgress;
                default:
                    // Any native code without a case here becomes UnknownError rather than an
                    // exception, so converting a native result never throws.
                    return ResultCode.UnknownError;
            }
        }
    }
}
