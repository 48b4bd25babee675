using System;

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// Defines paths for state values and actions.
    /// </summary>
    [CLSCompliant(true)]
    public class StatePaths
    {
        /// <summary>
        /// The eye tracking state path (root in other words)
        /// </summary>
        public const string EyeTracking = "eyeTracking";

        /// <summary>
        /// The eye tracking screen bounds
        /// </summary>
        public const string EyeTrackingScreenBounds = "eyeTracking.screenBounds";

        /// <summary>
        /// The display size
        /// </summary>
        public const string EyeTrackingDisplaySize = "eyeTracking.displaySize";

        /// <summary>
        /// The eye tracking state
        /// </summary>
        public const string EyeTrackingState = "eyeTracking.state";

        /// <summary>
        /// The eye tracking profiles
        /// </summary>
        public const string EyeTrackingProfiles = "eyeTracking.profiles";

        /// <summary>
        /// The current eye tracking profile
        /// </summary>
        public const string EyeTrackingCurrentProfile = "eyeTracking.currentprofile";

        /// <summary>
        /// The current eye tracking profile name
        /// </summary>
        public const string EyeTrackingCurrentProfileName = "eyeTracking.currentprofile.name";

        /// <summary>
        /// The eyes being tracked with the current profile
        /// </summary>
        public const string EyeTrackingCurrentProfileTrackedEyes = "eyeTracking.currentprofile.trackedeyes";

        /// <summary>
        /// The eye tracking configuration status
        /// </summary>
        public const string EyeTrackingConfigurationStatus = "eyeTracking.configurationStatus";

        /// <summary>
        /// The tracker information
        /// </summary>
        public const string EyeTrackingInfo = "eyeTracking.info";

        /// <summary>
        /// Model Name of device.
        /// </summary>
        public const string EyeTrackingInfoModelName = "eyeTracking.info.modelname";

        /// <summary>
        /// Serial number of device.
        /// </summary>
        public const string EyeTrackingInfoSerialNumber = "eyeTracking.info.serialnumber";

        /// <summary>
        /// Generation of device.
        /// </summary>
        public const string EyeTrackingInfoGeneration = "eyeTracking.info.generation";

        /// <summary>
        /// Firmware Version of device.
        /// </summary>
        public const string EyeTrackingInfoFirmwareVersion = "eyeTracking.info.firmwareversion";

        /// <summary>
        /// Device has fixed display area.
        /// </summary>
        public const string EyeTrackingInfoHasFixedDisplayArea = "eyeTracking.info.hasfixeddisplayarea";

        /// <summary>
        /// Device is power save capable.
        /// </summary>
        public const string EyeTrackingInfoIsPowerSaveCapable = "eyeTracking.info.ispowersavecapable";

        /// <summary>
        /// Device supports wake on gaze.
        /// </summary>
        public const string EyeTrackingInfoIsWakeOnGazeCapable = "eyeTracking.info.iswakeongazecapable";

        /// <summary>
        /// Integration type of the device.
        /// </summary>
        public const string EyeTrackingInfoIntegrationType = "eyeTracking.info.integrationtype";

        /// <summary>
        /// Version of the controller core plugin.
        /// </summary>
        public const string EyeTrackingInfoTobiiEyeXControllerCoreVersion = "eyeTracking.info.tobiieyexcontrollercoreversion";

        /// <summary>
        /// The version of the underlying framework.
        /// </summary>
        public const string EngineInfoVersion = "engine.info.version";

        /// <summary>
        /// Internal information about the version of the underlying framework.
        /// </summary>
        public const string EngineInfoInternal = "engine.info.internal";

        /// <summary>
        /// Capabilities of the system
        /// </summary>
        public const string Capabilities = "capabilities";

        /// <summary>
        /// Gaze Tracking capability
        /// </summary>
        public const string CapabilitiesGazeTracking = "capabilities.gazeTracking";

        /// <summary>
        /// State of GazeTracking
        /// </summary>
        public const string CapabilitiesGazeTrackingEnabled = "capabilities.gazeTracking.enabled";

        /// <summary>
        /// Stats of the availability for the gazeTracking capability!
        /// </summary>
        public const string CapabilitiesGazeTrackingAvailability = "capabilities.gazeTracking.availability";

        /// <summary>
        /// Presence data
        /// </summary>
        public const string CapabilitiesPresence = "capabilities.presence";

        /// <summary>
        /// State of Presence
        /// </summary>
        public const string CapabilitiesPresenceEnabled = "capabilities.presence.enabled";

        /// <summary>
        /// Stats of the availability for the presentCapability!
        /// </summary>
        public const string CapabilitiesPresenceAvailability = "capabilities.presence.availability";

        /// <summary>
        /// Head position and rotation
        /// </summary>
        public const string CapabilitiesHeadPose = "capabilities.headpose";

        /// <summary>
        /// State of Head position and rotation
        /// </summary>
        public const string CapabilitiesHeadPoseEnabled = "capabilities.headpose.enabled";

        /// <summary>
        /// Stats of the availability for the head pose!
        /// </summary>
        public const string CapabilitiesHeadPoseAvailability = "capabilities.headpose.availability";

        /// <summary>
        /// Low frequency head position
        /// </summary>
        public const string CapabilitiesLowFreqHeadPosition = "capabilities.lowfreqheadposition";

        /// <summary>
        /// State of Low frequency head position
        /// </summary>
        public const string CapabilitiesLowFreqHeadPositionEnabled = "capabilities.lowfreqheadposition.enabled";

        /// <summary>
        /// Stats of the availability for the low freq head position!
        /// </summary>
        public const string CapabilitiesLowFreqHeadPositionAvailability = "capabilities.lowfreqheadposition.availability";

        /// <summary>
        /// Low frequency head rotation
        /// </summary>
        public const string CapabilitiesLowFreqHeadRotation = "capabilities.lowfreqheadrotation";

        /// <summary>
        /// State of low frequency head rotation
        /// </summary>
        public const string CapabilitiesLowFreqHeadRotationEnabled = "capabilities.lowfreqheadrotation.enabled";

        /// <summary>
        /// Stats of the availability for the low freq head rotation!
        /// </summary>
        public const string CapabilitiesLowFreqHeadRotationAvailability = "capabilities.lowfreqheadrotation.availability";

        /// <summary>
        /// Multiple faces capability
        /// </summary>
        public const string CapabilitiesMultipleFaces = "capabilities.multiplefaces";

        /// <summary>
        /// State of multiple faces
        /// </summary>
        public const string CapabilitiesMultipleFacesEnabled = "capabilities.multiplefaces.enabled";

        /// <summary>
        /// Stats of the availability for the multiple faces!
        /// </summary>
        public const string CapabilitiesMultipleFacesAvailability = "capabilities.multiplefaces.availability";

        /// <summary>
        /// Face ID capability
        /// </summary>
        public const string CapabilitiesFaceId = "capabilities.faceid";

        /// <summary>
        /// State of Face ID
        /// </summary>
        public const string CapabilitiesFaceIdEnabled = "capabilities.faceid.enabled";

        /// <summary>
        /// Stats of the availability for the Face ID!
        /// </summary>
        public const string CapabilitiesFaceIdAvailability = "capabilities.faceid.availability";

        /// <summary>
        /// The status of gaze tracking
        /// </summary>
        public const string GazeTracking = "status.gazeTracking";

        /// <summary>
        /// The user presence
        /// </summary>
        public const string UserPresence = "userPresence";

        /// <summary>
        /// The status of face id
        /// </summary>
        public const string FaceId = "status.faceid";

        /// <summary>
        /// The status of the current interaction mode
        /// </summary>
        public const string InteractionModes = "status.interaction.interactionModes";

        /// <summary>
        /// The last displayed failed action notification
        /// </summary>
        public const string FailedAction = "failedAction";

        /// <summary>
        /// Retrieves id of the profile that is in use
        /// </summary>
        public const string ProfileName = "eyeTracking.profileName";

        /// <summary>
        /// Retrieves the version of the engine
        /// </summary>
        public const string EngineVersion = "engineVersion";

        /// <summary>
        /// The configuration process status
        /// </summary>
        public const string ConfigurationStatus = "eyeTracking.configurationStatus";

        /// <summary>
        /// Calibration Procedure Screen Bounds (part of 'calibration status')
        /// </summary>
        public const string ScreenBounds = "eyeTracking.screenBounds";

        /// <summary>
        /// The size of the physical display.
        /// </summary>
        public const string DisplaySize = "eyeTracking.displaySize";
    }
}
