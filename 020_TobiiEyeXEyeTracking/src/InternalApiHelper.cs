/*
 * Converts values at the boundary between Stream Engine's native enums and exceptions and the EyeX
 * types used elsewhere: error codes, exceptions, user presence and the tracked-eye setting. Each
 * method is a single switch or constructor call with no shared state. The error and presence
 * conversions fall back to a catch-all value for unknown input. The tracked-eye conversions throw
 * instead.
 */
using System;
using Tobii.EyeX.Config;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking
{
    public static class InternalApiHelper
    {
        /// <summary>
        /// Most codes map to the EyeX value of the same name. Configuration failure and any code
        /// not listed both become UnknownError, so callers cannot tell them apart from the result
        /// alone.
        /// </summary>
        public static EyeXInternalErrorCode ApiResultToEyeXInternalErrorCode(tobii_error_t result)
        {
            switch (result)
            {
                case tobii_error_t.TOBII_ERROR_NO_ERROR: return EyeXInternalErrorCode.NoError;
                case tobii_error_t.TOBII_ERROR_INTERNAL: return EyeXInternalErrorCode.Internal;
                case tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE: return EyeXInternalErrorCode.InsufficientLicense;
                case tobii_error_t.TOBII_ERROR_NOT_SUPPORTED: return EyeXInternalErrorCode.NotSupported;
                case tobii_error_t.TOBII_ERROR_NOT_AVAILABLE: return EyeXInternalErrorCode.NotAvailable;
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED: return EyeXInternalErrorCode.ConnectionFailed;
                case tobii_error_t.TOBII_ERROR_TIMED_OUT: return EyeXInternalErrorCode.TimedOut;
                case tobii_error_t.TOBII_ERROR_ALLOCATION_FAILED: return EyeXInternalErrorCode.AllocationFailed;
                case tobii_error_t.TOBII_ERROR_INVALID_PARAMETER: return EyeXInternalErrorCode.InvalidParameter;
                case tobii_error_t.TOBII_ERROR_BUFFER_TOO_SMALL: return EyeXInternalErrorCode.BufferTooSmall;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED: return EyeXInternalErrorCode.CalibrationNotStarted;
                case tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED: return EyeXInternalErrorCode.AlreadySubscribed;
                case tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED: return EyeXInternalErrorCode.NotSubscribed;
                case tobii_error_t.TOBII_ERROR_OPERATION_FAILED: return EyeXInternalErrorCode.OperationFailed;
                case tobii_error_t.TOBII_ERROR_CONFLICTING_API_INSTANCES: return EyeXInternalErrorCode.ConflictingApiInstances;
                case tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY: return EyeXInternalErrorCode.CalibrationBusy;
                case tobii_error_t.TOBII_ERROR_CALLBACK_IN_PROGRESS: return EyeXInternalErrorCode.CallbackInProgress;
                case tobii_error_t.TOBII_ERROR_TOO_MANY_SUBSCRIBERS: return EyeXInternalErrorCode.TooManySubscribers;
                case tobii_error_t.TOBII_ERROR_WRONG_THREAD: return EyeXInternalErrorCode.ConnectionFailed;
                case tobii_error_t.TOBII_ERROR_CONFIGURATION_FAILED: return EyeXInternalErrorCode.UnknownError;
                case tobii_error_t.TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS: return EyeXInternalErrorCode.FirmwareUpgradeInProgress;                    
                default: return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// The whole Stream Engine exception is passed to the EyeXInternalException constructor; no
        /// error-code mapping is applied here.
        /// </summary>
        public static EyeXInternalException TobiiApiExceptionToEyeXInternalException(TobiiApiException ex)
        {
            return new EyeXInternalException(ex);
        }

        /// <summary>
        /// Only away and present are recognized. Every other native status returns Unknown instead
        /// of throwing, so callers always get a value.
        /// </summary>
        public static PresenceStatus UserPresenceStatusToPresenceStatus(tobii_user_presence_status_t status)
        {
            switch (status)
            {
                case tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY:
                    return PresenceStatus.NotPresent;
                case tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT:
                    return PresenceStatus.Present;
                default:
                    return PresenceStatus.Unknown;
            }
        }

        /// <summary>
        /// The three TrackedEyes values map one-to-one onto the native enabled-eye values, and
        /// EnabledEyeToTrackedEyes below is the exact inverse, so Left comes back as Left after
        /// passing through both. Any other value, such as an undefined integer cast to the enum,
        /// throws ArgumentException naming the value. Callers setting tracked eyes must be ready
        /// for that exception.
        /// </summary>
        public static tobii_enabled_eye_t TrackedEyesToEnabledEye(TrackedEyes trackedEyes)
        {
            switch (trackedEyes)
            {
                case TrackedEyes.Left:
                    return tobii_enabled_eye_t.TOBII_ENABLED_EYE_LEFT;
                case TrackedEyes.Right:
                    return tobii_enabled_eye_t.TOBII_ENABLED_EYE_RIGHT;
                case TrackedEyes.LeftAndRight:
                    return tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH;
                default:
                    throw new ArgumentException("Unsupported tracked eyes: " + trackedEyes.ToString());
            }
        }

        /// <summary>
        /// Throws for unknown native values rather than picking a default, in the same way as the
        /// conversion above.
        /// </summary>
        public static TrackedEyes EnabledEyeToTrackedEyes(tobii_enabled_eye_t enabledEye)
        {
            switch (enabledEye)
            {
                case tobii_enabled_eye_t.TOBII_ENABLED_EYE_LEFT:
                    return TrackedEyes.Left;
                case tobii_enabled_eye_t.TOBII_ENABLED_EYE_RIGHT:
                    return TrackedEyes.Right;
                case tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH:
                    return TrackedEyes.LeftAndRight;
                default:
                    throw new ArgumentException("Unsupported enabled eye: " + enabledEye.ToString());
            }
        }
    }
}
