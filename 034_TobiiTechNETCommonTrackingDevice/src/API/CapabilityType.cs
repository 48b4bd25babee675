namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    /// <summary>
    /// Specifies the different product capability types.
    /// </summary>
    public enum CapabilityType
    {
        /// <summary>
        /// Indicates if the display area is writable.
        /// </summary>
        DisplayAreaWritable = 0,
        /// <summary>
        /// Indicates if calculating 2D points, such as gaze points, for calibration is supported.
        /// </summary>
        Calibration2D = 1,
        /// <summary>
        /// Indicates if calculating 3D points, such as gaze points, for calibration is supported.
        /// </summary>
        Calibration3D = 2,
        /// <summary>
        /// Indicates whether peristent storage is supported whereby information is saved between sessions.
        /// </summary>
        PersistentStorage = 3,
        /// <summary>
        /// Indicates if calculating eye-specific points, such as gaze points, for calibration is supported.
        /// </summary>
        CalibrationPerEye = 4,
        /// <summary>
        /// Indicates if the compound stream 3D gaze combined is supported.
        /// </summary>
        CompoundStreamWearable3DGazeCombined = 5,
        /// <summary>
        /// Indicates the face recording scheme of the user in relation to the eye tracking device.
        /// </summary>
        FaceType = 6,
        /// <summary>
        /// Indicates whether the eyeball center data is supported.
        /// </summary>
        EyeballCenter = 7,
        /// <summary>
        /// Indicates whether the diagnostic images retrieve function is supported.
        /// </summary>
        DiagnosticImagesRetrieve = 8,
        /// <summary>
        /// Indicates whether remote wake function is supported.
        /// </summary>
        RemoteWake = 9,
        /// <summary>
        /// Indicates whether power save function is supported.
        /// </summary>
        PowerSave = 10,
        /// <summary>
        /// Indicates whether face identification feature is supported.
        /// </summary>
        FaceId = 11,
        /// <summary>
        /// Indicates whether the api logs retrieve function is supported.
        /// </summary>
        LogsRetrieve = 12,
        /// <summary>
        /// Indicates whether the user position guide XY is supported.
        /// </summary>
        CompoundStreamUserPositionGuideXY = 13,
        /// <summary>
        /// Indicates whether the user position guide Z is supported.
        /// </summary>
        CompoundStreamUserPositionGuideZ = 14,
        /// <summary>
        /// Indicates whether the compound stream wearable limited image is supported.
        /// </summary>
        CompoundStreamWearableLimitedImage = 15,
        /// <summary>
        /// Indicates whether the compound stream wearable pupil diamater is supported.
        /// </summary>
        CompoundStreamWearablePupilDiameter = 16,
        /// <summary>
        /// Indicates whether the compound stream wearable pupil position is supported.
        /// </summary>
        CompoundStreamWearablePupilPosition = 17,
        /// <summary>
        /// Indicates whether the compound stream wearable eye openess is supported.
        /// </summary>
        CompoundStreamWearableEyeOpenness = 18,
        /// <summary>
        /// Indicates whether the compound stream wearable 3D gaze per eye is supported.
        /// </summary>
        CompoundStreamWearable3DGazePerEye = 19,
        /// <summary>
        /// Indicates whether the compound stream wearable user position guide XY is supported.
        /// </summary>
        CompoundStreamWearableUserPositionGuideXY = 20,
        /// <summary>
        /// Indicates whether the compound stream wearable tracking improvements feature is supported.
        /// </summary>
        CompoundStreamWearableTrackingImprovements = 21,
        /// <summary>
        /// Indicates whether the compound stream wearable convergence distance is supported.
        /// </summary>
        CompoundStreamWearableConvergenceDistance = 22,
        /// <summary>
        /// Indicates whether the compound stream wearable improved user positioning in HMD is supported.
        /// </summary>
	    CompoundStreamWearableImproveUserPositionHMD = 23,
        /// <summary>
        /// Indicates whether the compound stream wearable increased eye relief is supported.
        /// </summary>
	    CompoundStreamWearableIncreaseEyeRelief = 24,
	    /// <summary>
	    /// Indicates presence stream.
	    /// </summary>
	    Presence = 25,
        /// <summary>
        /// Indicates support for the faults notification stream.
        /// </summary>
	    Faults = 26,
        /// <summary>
        /// Indicates support for the warnings notification stream.
        /// </summary>
	    Warnings = 27,
        /// <summary>
        /// Indicates support for the ambient light level stream.
        /// </summary>
	    AmbientLightLevel = 28,

	    /// <summary>
	    /// Placed after the last real capability; new capabilities must be added before it and it
	    /// must be renumbered.
	    /// </summary>
	    NotHandled = 29,
    }
}
