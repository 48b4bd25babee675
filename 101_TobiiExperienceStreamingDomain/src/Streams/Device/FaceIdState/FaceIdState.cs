namespace Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState
{
    /// <summary>
    /// Outcome of an enrollment attempt.
    /// </summary>
    public enum FaceIdEnrollResult
    {
        Ok,
        Timeout,             //< Did not manage to capture a proper image/embedding over a period of time               
        NoFace,              //< Did not find a face in captured image
        FaceNotAccepted,     //< A face was found in captured image/emb, but it did not come from the face for which we captured
        InternalError,       //< Interface called without a proper bitmask, SDK or HW failure
        AlreadyEnrolled,     //< The user already has enrollment data
        MultipleUsersDetected,
        UnableToStoreData,
        NotEnoughEnrollments,
        ErrUndefined,
        ErrUserPresenceNeedCalibration,
        ErrUserPresenceTooFarAway,
        ErrUserPresenceTooClose,
        Success = Ok,
        EnrolledFace = Ok
    }

    /// <summary>
    /// Face id status for the user of interest.
    /// </summary>
    public enum FaceIdStatus
    {
        Unknown,                //< face id not supported, disabled or camera in use
        Recognized,             //< face id matching, matched against user id of interest
        NotRecognized,          //< face id not matching, unknown face, or other user id enrolled
        UserNotEnrolled,        //< The given user id does not have enrollment data
        NewEnrollmentNeeded,    //< The user must re-enroll to use FaceID
        NotCalibrated,
        NotHomogeneousCalibration,
        DisabledForUser,
        NotActivated,
        Valid = Recognized,
        NeedReEnroll = NewEnrollmentNeeded,
        NotEnrolled = UserNotEnrolled,
        NotPresent = Unknown
    }

    /// <summary>
    /// Selects the user id for face id operations.
    /// </summary>
    public struct FaceIdParameters
    {
        public uint userId;
    };
}
