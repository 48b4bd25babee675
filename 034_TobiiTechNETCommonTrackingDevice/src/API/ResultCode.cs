/*
 * Enumerates operation outcomes with explicit numbers that callers can match. Zero is success, 1
 * to 20 and 30 to 33 are specific failures, and 999 is the catch-all unknown error. The values 21
 * to 29 name no member.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public enum ResultCode
    {
		Success = 0,
		Internal = 1,
		InsufficientLicense = 2,
		NotSupported = 3,
		NotAvailable = 4,
		ConnectionFailed = 5,
        TimedOut = 6,
		AllocationFailed = 7,
		InvalidParameter = 8,
		CalibrationAlreadyStarted = 9,
		CalibrationNotStarted = 10,
		AlreadySubscribed = 11,
		NotSubscribed = 12,
		OperationFailed = 13,
		ConflictingApiInstances = 14,
		CalibrationBusy = 15,
		CallbackInProgress = 16,
		TooManySubscribers = 17,
		ConnectionFailedDriver = 18,
		Unauthorized = 19,
		FirmwareUpgradeInProgress = 20,
		FaceIdEnrollTimeout = 30,
		FaceIdEnrollNoFace = 31,
		FaceIdEnrollFaceNotAccepted = 32,
		FaceIdEnrollInternalError = 33,

        UnknownError = 999,
    }
}
