/*
 * Converts values between the Stream Engine interop types and the streaming domain types, in both
 * directions. Outgoing methods turn domain enums and values into native enums and structs for
 * requests such as field of use, capabilities, streams, enabled eyes and display area. Incoming
 * methods turn native structs and enums from the device into domain data such as gaze, head pose,
 * presence, face ID, calibration points and camera images. Most enum mappers throw
 * ArgumentOutOfRangeException for values without a case, while a few private or status mappers
 * fall back to an Unknown or failed member. Several methods build on others here:
 * ToFaceIdStateData uses ToFaceIdStatus, to_tobii_display_area_t uses ToTobiiVector3, and
 * GetDisplayArea uses DisplayAreaChanged and ToDisplayArea. The class is static and holds no
 * state.
 */
using System;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using SEC = Tobii.Experience.Streaming.Domain;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Previously validated.")]
    internal static class StreamEngineExtensions
    {
        /// <summary>
        /// Maps the two domain field-of-use values onto their native counterparts:
        /// NoStoreOrTransfer becomes the stream value and StoreOrTransfer the persistence value.
        /// Any other value, including an integer cast to the enum without a matching member, throws
        /// ArgumentOutOfRangeException carrying the offending value.
        /// </summary>
        public static StreamEngine.tobii_field_of_use_t to_tobii_field_of_use_t(this SEC_FieldOfUse fieldOfUse)
        {
            switch (fieldOfUse)
            {
                case SEC_FieldOfUse.NoStoreOrTransfer: return StreamEngine.tobii_field_of_use_t.field_of_use_t_stream;
                case SEC_FieldOfUse.StoreOrTransfer: return StreamEngine.tobii_field_of_use_t.field_of_use_t_persistence;
                default: throw new ArgumentOutOfRangeException(nameof(fieldOfUse), fieldOfUse, null);
            }
        }

        /// <summary>
        /// Translates each of the eleven native license validation results into the domain enum,
        /// one case per result. LICENSE_REVOKED maps to a member named Revoked, so the names do not
        /// line up one to one. A native value with no case here throws instead of being silently
        /// mapped, so a new native result needs a new case before it can reach callers.
        /// </summary>
        public static SEC_LicenseValidationResult ToLicenseValidationResult(this StreamEngine.tobii_license_validation_result_t result)
        {
            switch (result)
            {
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK: return SEC_LicenseValidationResult.Ok;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_TAMPERED: return SEC_LicenseValidationResult.Tampered;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID_APPLICATION_SIGNATURE: return SEC_LicenseValidationResult.InvalidApplicationSignature;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_NONSIGNED_APPLICATION: return SEC_LicenseValidationResult.NonsignedApplication;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_EXPIRED: return SEC_LicenseValidationResult.Expired;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_PREMATURE: return SEC_LicenseValidationResult.Premature;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID_PROCESS_NAME: return SEC_LicenseValidationResult.InvalidProcessName;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID_SERIAL_NUMBER: return SEC_LicenseValidationResult.InvalidSerialNumber;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID_MODEL: return SEC_LicenseValidationResult.InvalidModel;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID_PLATFORM_TYPE: return SEC_LicenseValidationResult.InvalidPlatformType;
                case StreamEngine.tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_LICENSE_REVOKED: return SEC_LicenseValidationResult.Revoked;
                default: throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Maps the nineteen domain capability types listed below onto native capability values for
        /// querying the device. Adding a member to SEC_CapabilityType without a case here makes
        /// every call with that member throw ArgumentOutOfRangeException.
        /// </summary>
        public static StreamEngine.tobii_capability_t to_tobii_capability_t(this SEC_CapabilityType capability)
        {
            switch (capability)
            {
                case SEC_CapabilityType.DisplayAreaWritable: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE;
                case SEC_CapabilityType.Calibration2D: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_CALIBRATION_2D;
                case SEC_CapabilityType.Calibration3D: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_CALIBRATION_3D;
                case SEC_CapabilityType.PersistentStorage: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_PERSISTENT_STORAGE;
                case SEC_CapabilityType.CalibrationPerEye: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_CALIBRATION_PER_EYE;
                case SEC_CapabilityType.CompoundStreamWearable3DGazeCombined: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_COMBINED;
                case SEC_CapabilityType.FaceType: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_FACE_TYPE;
                case SEC_CapabilityType.CompoundStreamUserPositionGuideXY: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_XY;
                case SEC_CapabilityType.CompoundStreamUserPositionGuideZ: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_Z;
                case SEC_CapabilityType.CompoundStreamWearableLimitedImage: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_LIMITED_IMAGE;
                case SEC_CapabilityType.CompoundStreamWearablePupilDiameter: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_DIAMETER;
                case SEC_CapabilityType.CompoundStreamWearablePupilPosition: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_POSITION;
                case SEC_CapabilityType.CompoundStreamWearableEyeOpenness: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_EYE_OPENNESS;
                case SEC_CapabilityType.CompoundStreamWearable3DGazePerEye: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_PER_EYE;
                case SEC_CapabilityType.CompoundStreamWearableUserPositionGuideXY: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_USER_POSITION_GUIDE_XY;
                case SEC_CapabilityType.CompoundStreamWearableTrackingImprovements: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_TRACKING_IMPROVEMENTS;
                case SEC_CapabilityType.CompoundStreamWearableConvergenceDistance: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_CONVERGENCE_DISTANCE;
                case SEC_CapabilityType.CompoundStreamWearableImproveUserPositionHMD: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_IMPROVE_USER_POSITION_HMD;
                case SEC_CapabilityType.CompoundStreamWearableIncreaseEyeRelief: return StreamEngine.tobii_capability_t.TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_INCREASE_EYE_RELIEF;
                default: throw new ArgumentOutOfRangeException(nameof(capability), capability, null);
            }
        }

        /// <summary>
        /// Maps the thirteen internal capability types onto native internal capability values,
        /// throwing for anything else.
        /// </summary>
        public static StreamEngine.tobii_internal_capability_t to_tobii_internal_capability_t(this SEC_InternalCapabilityType capability)
        {
            switch(capability)
            {
                case SEC_InternalCapabilityType.EyeballCenter: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_EYEBALL_CENTER;
                case SEC_InternalCapabilityType.DiagnosticImagesRetrieve: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_DIAGNOSTIC_IMAGES_RETRIEVE;
                case SEC_InternalCapabilityType.RemoteWake: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_REMOTE_WAKE;
                case SEC_InternalCapabilityType.PowerSave: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_POWER_SAVE;
                case SEC_InternalCapabilityType.FaceId: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_FACE_ID;
                case SEC_InternalCapabilityType.LogsRetrieve: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_LOGS_RETRIEVE;
                case SEC_InternalCapabilityType.Presence: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_PRESENCE;
                case SEC_InternalCapabilityType.Faults: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_FAULTS;
                case SEC_InternalCapabilityType.Warnings: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_WARNINGS;
                case SEC_InternalCapabilityType.AmbientLightLevel: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_AMBIENT_LIGHT_LEVEL;
                case SEC_InternalCapabilityType.FacialLandmarks: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_FACIAL_LANDMARKS;
                // The domain names RemoteCameraListener and RemoteCamera map to the native
                // SECONDARY_CAMERA_LISTENER and SECONDARY_CAMERA values, so a search by name will
                // not match across the two enums.
                case SEC_InternalCapabilityType.RemoteCameraListener: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_SECONDARY_CAMERA_LISTENER;
                case SEC_InternalCapabilityType.RemoteCamera: return StreamEngine.tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_SECONDARY_CAMERA;
                default: throw new ArgumentOutOfRangeException(nameof(capability), capability, null);
            }
        }

        /// <summary>
        /// Maps the thirteen public domain stream types onto native stream identifiers used when
        /// subscribing; an unmatched value throws ArgumentOutOfRangeException.
        /// </summary>
        public static StreamEngine.tobii_stream_t to_tobii_stream_t(this SEC_StreamType streamType)
        {
            switch (streamType)
            {
                case SEC_StreamType.GazePoint: return StreamEngine.tobii_stream_t.TOBII_STREAM_GAZE_POINT;
                case SEC_StreamType.GazeOrigin: return StreamEngine.tobii_stream_t.TOBII_STREAM_GAZE_ORIGIN;
                case SEC_StreamType.EyePositionNormalized: return StreamEngine.tobii_stream_t.TOBII_STREAM_EYE_POSITION_NORMALIZED;
                case SEC_StreamType.UserPresence: return StreamEngine.tobii_stream_t.TOBII_STREAM_USER_PRESENCE;
                case SEC_StreamType.HeadPose: return StreamEngine.tobii_stream_t.TOBII_STREAM_HEAD_POSE;
                case SEC_StreamType.GazeData: return StreamEngine.tobii_stream_t.TOBII_STREAM_GAZE_DATA;
                case SEC_StreamType.DigitalSyncPort: return StreamEngine.tobii_stream_t.TOBII_STREAM_DIGITAL_SYNC_PORT;
                case SEC_StreamType.DiagnosticsImage: return StreamEngine.tobii_stream_t.TOBII_STREAM_DIAGNOSTICS_IMAGE;
                case SEC_StreamType.UserPositionGuide: return StreamEngine.tobii_stream_t.TOBII_STREAM_USER_POSITION_GUIDE;
                case SEC_StreamType.WearableConsumer: return StreamEngine.tobii_stream_t.TOBII_STREAM_WEARABLE_CONSUMER;
                case SEC_StreamType.WearableAdvanced: return StreamEngine.tobii_stream_t.TOBII_STREAM_WEARABLE_ADVANCED;
                case SEC_StreamType.WearableFoveatedGaze: return StreamEngine.tobii_stream_t.TOBII_STREAM_WEARABLE_FOVEATED_GAZE;
                case SEC_StreamType.ResponsiveGazePoint: return StreamEngine.tobii_stream_t.TOBII_STREAM_RESPONSIVE_GAZE_POINT;
                default: throw new ArgumentOutOfRangeException(nameof(streamType), streamType, null);
            }
        }

        /// <summary>
        /// Maps the fifteen internal domain stream types onto native internal stream identifiers;
        /// an unmatched value throws ArgumentOutOfRangeException.
        /// </summary>
        public static StreamEngine.tobii_internal_stream_t to_tobii_internal_stream_t(this SEC_InternalStreamType streamType)
        {
            switch (streamType)
            {
                case SEC_InternalStreamType.Image: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_IMAGE;
                case SEC_InternalStreamType.CleanIr: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_CLEAN_IR;
                case SEC_InternalStreamType.CustomBinary: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_CUSTOM_BINARY;
                case SEC_InternalStreamType.LowFreqHeadRotation: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_LOW_FREQ_HEAD_ROTATION;
                case SEC_InternalStreamType.LowFreqHeadPosition: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_LOW_FREQ_HEAD_POSITION;
                case SEC_InternalStreamType.MultiFace: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_MULTI_FACE;
                case SEC_InternalStreamType.ImageCollection: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_IMAGE_COLLECTION;
                case SEC_InternalStreamType.WearableLimitedImage: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_WEARABLE_LIMITED_IMAGE;
                case SEC_InternalStreamType.SecondaryCameraImage: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_SECONDARY_CAMERA_IMAGE;
                case SEC_InternalStreamType.DataCollection: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_DATA_COLLECTION;
                case SEC_InternalStreamType.EntrancePupilPosition: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_ENTRANCE_PUPIL_POSITION;
                case SEC_InternalStreamType.CameraImage: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_CAMERA_IMAGE;
                case SEC_InternalStreamType.WearableDiagnosticsImage: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_WEARABLE_DIAGNOSTICS_IMAGE;
                case SEC_InternalStreamType.WearableImage: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_WEARABLE_IMAGE;
                case SEC_InternalStreamType.FacialLandmarks3d: return StreamEngine.tobii_internal_stream_t.TOBII_INTERNAL_STREAM_FACIAL_LANDMARKS_3D;
                default: throw new ArgumentOutOfRangeException(nameof(streamType), streamType, null);
            }
        }

        /// <summary>
        /// Builds a DeviceInfo mostly from the public device info struct, taking only the platform
        /// and subplatform types from the internal struct. When the caller omits
        /// internal_device_info it is a default struct, so PlatformType and SubplatformType receive
        /// whatever a default struct holds for those fields rather than real device values.
        /// </summary>
        public static DeviceInfo ToDeviceInfo(this StreamEngine.tobii_device_info_t device_info, StreamEngine.InternalInterop.tobii_device_info_internal_t internal_device_info = default)
        {
            return new DeviceInfo
            {
                SerialNumber = device_info.serial_number,
                Model = device_info.model,
                Generation = device_info.generation,
                FirmwareVersion = device_info.firmware_version,
                IntegrationId = device_info.integration_id,
                HwCalibrationVersion = device_info.hw_calibration_version,
                HwCalibrationDate = device_info.hw_calibration_date,
                LotId = device_info.lot_id,
                IntegrationType = device_info.integration_type,
                RuntimeBuildVersion = device_info.runtime_build_version,
                PlatformType = internal_device_info.platform_type,
                SubplatformType = internal_device_info.subplatform_type
            };
        }

        /// <summary>
        /// Creates the mounting geometry from guides, width in millimetres and angle in degrees,
        /// plus the external and internal offsets copied component by component into two Vector3
        /// values.
        /// </summary>
        public static DisplaySetup.EyetrackerMountingGeometry ToEyetrackerMountingGeometry(this StreamEngine.tobii_geometry_mounting_t geometry)
        {
            return new DisplaySetup.EyetrackerMountingGeometry(geometry.guides, geometry.width_mm, geometry.angle_deg,
                new Tech.NETCommon.Mathematics.Vector3(geometry.external_offset_mm_xyz.x, geometry.external_offset_mm_xyz.y, geometry.external_offset_mm_xyz.z),
                new Tech.NETCommon.Mathematics.Vector3(geometry.internal_offset_mm_xyz.x, geometry.internal_offset_mm_xyz.y, geometry.internal_offset_mm_xyz.z));
        }

        /// <summary>
        /// Only user_id is set from the domain parameters; any other fields of the native struct
        /// keep their default values.
        /// </summary>
        public static StreamEngine.tobii_face_id_parameters_t to_tobii_face_id_parameters_t(this SEC.Streams.Device.FaceIdState.FaceIdParameters parameters)
        {
            return new StreamEngine.tobii_face_id_parameters_t { user_id = parameters.userId };
        }

        /// <summary>
        /// Maps the five native face ID enrollment results onto the domain enum one to one and
        /// throws for any other value.
        /// </summary>
        public static SEC.Streams.Device.FaceIdState.FaceIdEnrollResult ToFaceIdEnrollResult(this StreamEngine.tobii_face_id_enroll_result_t result)
        {
            switch(result)
            {
                case StreamEngine.tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_SUCCESS: return SEC.Streams.Device.FaceIdState.FaceIdEnrollResult.Success;
                case StreamEngine.tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_ALREADY_ENROLLED: return SEC.Streams.Device.FaceIdState.FaceIdEnrollResult.AlreadyEnrolled;
                case StreamEngine.tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_MULTIPLE_USERS_DETECTED: return SEC.Streams.Device.FaceIdState.FaceIdEnrollResult.MultipleUsersDetected;
                case StreamEngine.tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_UNABLE_TO_STORE_DATA: return SEC.Streams.Device.FaceIdState.FaceIdEnrollResult.UnableToStoreData;
                case StreamEngine.tobii_face_id_enroll_result_t.TOBII_FACE_ID_ENROLL_RESULT_NOT_ENOUGH_ENROLLMENTS: return SEC.Streams.Device.FaceIdState.FaceIdEnrollResult.NotEnoughEnrollments;
                default: throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Maps the five native face ID statuses onto the domain enum; an unlisted value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static SEC.Streams.Device.FaceIdState.FaceIdStatus ToFaceIdStatus(this StreamEngine.tobii_face_id_status_t status)
        {
            switch(status)
            {
                case StreamEngine.tobii_face_id_status_t.TOBII_FACE_ID_STATUS_VALID: return SEC.Streams.Device.FaceIdState.FaceIdStatus.Valid;
                case StreamEngine.tobii_face_id_status_t.TOBII_FACE_ID_STATUS_NOT_HOMOGENEOUS_CALIBRATION: return SEC.Streams.Device.FaceIdState.FaceIdStatus.NotHomogeneousCalibration;
                case StreamEngine.tobii_face_id_status_t.TOBII_FACE_ID_STATUS_NOT_CALIBRATED: return SEC.Streams.Device.FaceIdState.FaceIdStatus.NotCalibrated;
                case StreamEngine.tobii_face_id_status_t.TOBII_FACE_ID_STATUS_UNKNOWN: return SEC.Streams.Device.FaceIdState.FaceIdStatus.Unknown;
                case StreamEngine.tobii_face_id_status_t.TOBII_FACE_ID_STATUS_DISABLED_FOR_USER: return SEC.Streams.Device.FaceIdState.FaceIdStatus.DisabledForUser;
                default: throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        /// Wraps only the status of the native face ID state, through ToFaceIdStatus, so an unknown
        /// native status makes this method throw as well.
        /// </summary>
        public static SEC.Streams.Device.FaceIdState.FaceIdStateData ToFaceIdStateData(this StreamEngine.tobii_face_id_state_t state)
        {
            return new SEC.Streams.Device.FaceIdState.FaceIdStateData { Status = state.status.ToFaceIdStatus() };
        }

        /// <summary>
        /// Maps the five native log levels from Error to Trace onto the domain log levels, throwing
        /// for any other value.
        /// </summary>
        public static SEC_LogLevel ToLogLevel(this StreamEngine.tobii_log_level_t level)
        {
            switch(level)
            {
                case StreamEngine.tobii_log_level_t.TOBII_LOG_LEVEL_ERROR: return SEC_LogLevel.Error;
                case StreamEngine.tobii_log_level_t.TOBII_LOG_LEVEL_WARNING: return SEC_LogLevel.Warning;
                case StreamEngine.tobii_log_level_t.TOBII_LOG_LEVEL_INFO: return SEC_LogLevel.Info;
                case StreamEngine.tobii_log_level_t.TOBII_LOG_LEVEL_DEBUG: return SEC_LogLevel.Debug;
                case StreamEngine.tobii_log_level_t.TOBII_LOG_LEVEL_TRACE: return SEC_LogLevel.Trace;
                default: throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }

        /// <summary>
        /// Turns a native multi-face sample into domain data, keeping only faces whose region has
        /// positive width and height, so NumberOfFaces counts the kept faces rather than the native
        /// face_count.
        /// </summary>
        public static SEC.Streams.Device.MultiFace.MultiFaceData ToMultiFaceData(this StreamEngine.tobii_multiple_faces_t data)
        {
            //filtering faces without positions (in case of too few retrieved faces)
            var filteredFaces = new System.Collections.Generic.List<StreamEngine.tobii_face_data_t>();
            // Reads face_data only up to face_count, so entries past that index are ignored even
            // if the array is longer. For face_count 3 with widths 40, 0 and 25 and all heights
            // positive, the second face is skipped and the result holds two faces.
            for (var i = 0; i < data.face_count; i++)
            {
                var rectWidth = data.face_data[i].region.width;
                var rectHeight = data.face_data[i].region.height;

                // A zero or negative width or height is treated as an empty region and the face is
                // dropped before mapping.
                if (rectWidth <= 0 || rectHeight <= 0)
                    continue;

                filteredFaces.Add(data.face_data[i]);
            }

            //mapping filtered data
            return new SEC.Streams.Device.MultiFace.MultiFaceData
            {
                Validity = data.validity == StreamEngine.tobii_validity_t.TOBII_VALIDITY_VALID ? SEC.Streams.Device.Validity.Valid : SEC.Streams.Device.Validity.Invalid,
                NumberOfFaces = filteredFaces.Count,
                Faces = filteredFaces.Select(f => new SEC.Streams.Device.MultiFace.FaceData
                {
                    X = f.region.left,
                    Y = f.region.top,
                    Width = f.region.width,
                    Height = f.region.height,
                    Distance = f.distance_mm,
                    Attention = ConvertAttentionEnum(f.attention)
                }).ToArray()
            };
        }
        /// <summary>
        /// Unlike the public enum mappers, an unrecognised native attention value falls back to
        /// Unknown instead of throwing, so one odd face does not abort the whole multi-face
        /// conversion.
        /// </summary>
        private static SEC.Streams.Device.MultiFace.FaceAttention ConvertAttentionEnum(StreamEngine.tobii_face_attention_t value)
        {
            switch (value)
            {
                case StreamEngine.tobii_face_attention_t.TOBII_FACE_ATTENTION_AWAY_FROM_TRACKER: return SEC.Streams.Device.MultiFace.FaceAttention.AwayFromTracker;
                case StreamEngine.tobii_face_attention_t.TOBII_FACE_ATTENTION_TOWARDS_TRACKER: return SEC.Streams.Device.MultiFace.FaceAttention.TowardsTracker;
                case StreamEngine.tobii_face_attention_t.TOBII_FACE_ATTENTION_UNKNOWN: return SEC.Streams.Device.MultiFace.FaceAttention.Unknown;
                default: return SEC.Streams.Device.MultiFace.FaceAttention.Unknown;
            }
        }

        /// <summary>
        /// Copies the native microsecond timestamp into a domain Timestamp and converts the status
        /// through ConvertAmbientLightLevelEnum.
        /// </summary>
        public static SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelData ToAmbientLightLevelData(this StreamEngine.tobii_ambient_light_level_t ambientLightLevel)
        {
            return new SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelData
            {
                Timestamp = new SEC.Timestamp { Value = ambientLightLevel.timestamp_us },
                Status = ConvertAmbientLightLevelEnum(ambientLightLevel.status)
            };
        }
        /// <summary>
        /// Any native status other than OK or TOO_DARK, including values with no member, becomes
        /// AmbientLightLevelUnknown rather than an exception.
        /// </summary>
        private static SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus ConvertAmbientLightLevelEnum(StreamEngine.tobii_ambient_light_level_status_t status)
        {
            switch (status)
            {
                case StreamEngine.tobii_ambient_light_level_status_t.TOBII_AMBIENT_LIGHT_LEVEL_STATUS_UNKNOWN: return SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus.AmbientLightLevelUnknown;
                case StreamEngine.tobii_ambient_light_level_status_t.TOBII_AMBIENT_LIGHT_LEVEL_STATUS_OK: return SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus.AmbientLightLevelOk;
                case StreamEngine.tobii_ambient_light_level_status_t.TOBII_AMBIENT_LIGHT_LEVEL_STATUS_TOO_DARK: return SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus.AmbientLightLevelTooDark;
                default: return SEC.Streams.Device.AmbientLightLevel.AmbientLightLevelStatus.AmbientLightLevelUnknown;
            }
        }

        /// <summary>
        /// Position validity is a single flag compared directly against VALID, so any other native
        /// value means Invalid, while rotation validity is kept per axis by converting each of the
        /// three axis flags through ToValidity.
        /// </summary>
        public static SEC.Streams.Device.HeadPose.HeadPoseData ToHeadPoseData(this StreamEngine.tobii_head_pose_t headPose)
        {
            return new SEC.Streams.Device.HeadPose.HeadPoseData
            {
                Timestamp = new SEC.Timestamp { Value = headPose.timestamp_us },
                PositionValidity = headPose.position_validity == StreamEngine.tobii_validity_t.TOBII_VALIDITY_VALID ? SEC.Streams.Device.Validity.Valid : SEC.Streams.Device.Validity.Invalid,
                Position = new Tech.NETCommon.Mathematics.Vector3
                {
                    X = headPose.position_xyz.x,
                    Y = headPose.position_xyz.y,
                    Z = headPose.position_xyz.z
                },
                RotationValidity = new SEC.Streams.Device.HeadPose.HeadRotationValidity(headPose.rotation_x_validity.ToValidity(), headPose.rotation_y_validity.ToValidity(), headPose.rotation_z_validity.ToValidity()),
                Rotation = new Tech.NETCommon.Mathematics.Vector3
                {
                    X = headPose.rotation_xyz.x,
                    Y = headPose.rotation_xyz.y,
                    Z = headPose.rotation_xyz.z
                }
            };
        }

        /// <summary>
        /// The timestamp comes in as a separate argument rather than from a struct field, and is
        /// copied into the result before the status is mapped.
        /// </summary>
        public static SEC.Streams.Device.UserPresence.UserPresenceData ToUserPresenceData(this StreamEngine.tobii_user_presence_status_t status, long timestamp_us)
        {
            var result = new SEC.Streams.Device.UserPresence.UserPresenceData
            {
                Timestamp = new SEC.Timestamp {Value = timestamp_us}
            };
            // The switch has no default, so a status outside these three cases leaves Status at
            // whatever UserPresenceData initialises it to instead of throwing.
            switch (status)
            {
                case StreamEngine.tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY:
                    result.Status = SEC.Streams.Device.UserPresence.UserPresenceStatus.Away;
                    break;
                case StreamEngine.tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT:
                    result.Status = SEC.Streams.Device.UserPresence.UserPresenceStatus.Present;
                    break;
                case StreamEngine.tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_UNKNOWN:
                    result.Status = SEC.Streams.Device.UserPresence.UserPresenceStatus.Unknown;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Converts a native presence sample into domain data, first checking whether the status
        /// field holds a defined enum value and, if not, reading the two fields the other way
        /// round.
        /// </summary>
        public static SEC.Streams.Device.Presence.PresenceData ToPresenceData(this StreamEngine.tobii_presence_t presence)
        {
            // Both fields are copied into locals so they can be swapped without touching the
            // incoming struct.
            StreamEngine.tobii_presence_status_t status = presence.status;
            long timestamp = presence.timestamp_us;
            // A status field that actually holds a timestamp will almost always be a number that
            // matches no defined member, which is what triggers the swapped reading below.
            var isValid = Enum.IsDefined(typeof(StreamEngine.tobii_presence_status_t), status);
            if (!isValid)
            {
                // Fix for old/incorrect layout of presence struct. This bug exists in 1.5.0 and older SEL3 releases.
                // The data is sent like this: First 8 bytes = status, next 8 bytes = timestamp; However, in the .Net layer it is read as: First 8 bytes = timestamp, next 8 bytes = status

                timestamp = (long)status;
                // Status is rebuilt from the decimal string of the timestamp field. For example, a
                // raw status field of 1234567890 and a timestamp field of 1 gives a timestamp of
                // 1234567890 and the status member whose numeric value is 1. The return value of
                // TryParse is ignored; a numeric string parses even when it names no member, and a
                // failed parse leaves status at its default.
                System.Enum.TryParse(presence.timestamp_us.ToString(), out status);
            }
            // The timestamp is set before the status so it is present even if no case below
            // matches.
            var result = new SEC.Streams.Device.Presence.PresenceData
            {
                Timestamp = new SEC.Timestamp { Value = timestamp }
            };
            
            // No default case, so a status still undefined after the swap leaves Status at the
            // value PresenceData starts with.
            switch (status)
            {
                case StreamEngine.tobii_presence_status_t.TOBII_PRESENCE_STATUS_UNKNOWN:
                    result.Status = SEC.Streams.Device.Presence.PresenceStatus.UnKnown;
                    break;
                case StreamEngine.tobii_presence_status_t.TOBII_PRESENCE_STATUS_PRESENT:
                    result.Status = SEC.Streams.Device.Presence.PresenceStatus.Present;
                    break;
                case StreamEngine.tobii_presence_status_t.TOBII_PRESENCE_STATUS_AWAY:
                    result.Status = SEC.Streams.Device.Presence.PresenceStatus.Away;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds gaze data from the system timestamp and maps both eyes field by field with the
        /// same ToValidity, ToVector3 and ToVector2 conversions. The two eye blocks are written out
        /// separately, so a change to one eye's mapping has to be repeated for the other.
        /// </summary>
        public static SEC.Streams.Device.Gaze.GazeData ToGazeData(this StreamEngine.tobii_gaze_data_t gazeData)
        {
            return new SEC.Streams.Device.Gaze.GazeData
            {
                Timestamp = new SEC.Timestamp { Value = gazeData.timestamp_system_us },
                Left =
                    new SEC.Streams.Device.Gaze.GazeDataEye
                    {
                        GazeOriginValidity = gazeData.left.gaze_origin_validity.ToValidity(),
                        GazeOriginFromEyeTrackerMmXyz = gazeData.left.gaze_origin_from_eye_tracker_mm_xyz.ToVector3(),
                        EyePositionValidity = gazeData.left.eye_position_validity.ToValidity(),
                        EyePositionInTrackBoxNormalizedXyz = gazeData.left.eye_position_in_track_box_normalized_xyz.ToVector3(),
                        GazePointValidity = gazeData.left.gaze_point_validity.ToValidity(),
                        GazePointFromEyeTrackerMmXyz = gazeData.left.gaze_point_from_eye_tracker_mm_xyz.ToVector3(),
                        GazePointOnDisplayNormalizedXy = gazeData.left.gaze_point_on_display_normalized_xy.ToVector2(),
                        EyeballCenterValidity = gazeData.left.eyeball_center_validity.ToValidity(),
                        EyeballCenterFromEyeTrackerMmXyz = gazeData.left.eyeball_center_from_eye_tracker_mm_xyz.ToVector3(),
                        PupilValidity = gazeData.left.pupil_validity.ToValidity(),
                        PupilDiameterMm = gazeData.left.pupil_diameter_mm
                    },
                Right = new SEC.Streams.Device.Gaze.GazeDataEye
                {
                    GazeOriginValidity = gazeData.right.gaze_origin_validity.ToValidity(),
                    GazeOriginFromEyeTrackerMmXyz = gazeData.right.gaze_origin_from_eye_tracker_mm_xyz.ToVector3(),
                    EyePositionValidity = gazeData.right.eye_position_validity.ToValidity(),
                    EyePositionInTrackBoxNormalizedXyz = gazeData.right.eye_position_in_track_box_normalized_xyz.ToVector3(),
                    GazePointValidity = gazeData.right.gaze_point_validity.ToValidity(),
                    GazePointFromEyeTrackerMmXyz = gazeData.right.gaze_point_from_eye_tracker_mm_xyz.ToVector3(),
                    GazePointOnDisplayNormalizedXy = gazeData.right.gaze_point_on_display_normalized_xy.ToVector2(),
                    EyeballCenterValidity = gazeData.right.eyeball_center_validity.ToValidity(),
                    EyeballCenterFromEyeTrackerMmXyz = gazeData.right.eyeball_center_from_eye_tracker_mm_xyz.ToVector3(),
                    PupilValidity = gazeData.right.pupil_validity.ToValidity(),
                    PupilDiameterMm = gazeData.right.pupil_diameter_mm
                }
            };
        }

        /// <summary>
        /// Builds a domain display area from three native corners: top left, top right and bottom
        /// left, each copied component by component; no fourth corner is carried in either type
        /// here.
        /// </summary>
        public static SEC.Streams.Device.DisplayArea.DisplayArea ToDisplayArea(this StreamEngine.tobii_display_area_t displayArea)
        {
            return new SEC.Streams.Device.DisplayArea.DisplayArea(new Tech.NETCommon.Mathematics.Vector3(displayArea.top_left_mm_xyz.x, displayArea.top_left_mm_xyz.y, displayArea.top_left_mm_xyz.z),
                                            new Tech.NETCommon.Mathematics.Vector3(displayArea.top_right_mm_xyz.x, displayArea.top_right_mm_xyz.y, displayArea.top_right_mm_xyz.z),
                                            new Tech.NETCommon.Mathematics.Vector3(displayArea.bottom_left_mm_xyz.x, displayArea.bottom_left_mm_xyz.y, displayArea.bottom_left_mm_xyz.z));
        }

        /// <summary>
        /// Inverse of ToDisplayArea: each of the three corners goes through ToTobiiVector3, so
        /// every coordinate is narrowed to float before it reaches the native struct.
        /// </summary>
        public static StreamEngine.tobii_display_area_t to_tobii_display_area_t(this SEC.Streams.Device.DisplayArea.DisplayArea displayArea)
        {
            return new StreamEngine.tobii_display_area_t
            {
                top_left_mm_xyz = ToTobiiVector3(displayArea.TopLeft),
                top_right_mm_xyz = ToTobiiVector3(displayArea.TopRight),
                bottom_left_mm_xyz = ToTobiiVector3(displayArea.BottomLeft)
            };
        }

        /// <summary>
        /// Returns a display area only when the notification is a display-area notification and its
        /// value is tagged as holding a display area; in every other case it returns null, so
        /// callers must check the result.
        /// </summary>
        public static SEC.Streams.Device.DisplayArea.DisplayArea GetDisplayArea(this StreamEngine.tobii_notification_t notification)
        {
            // Checking value_type as well as the type guards the read of value.display_area, which
            // is only meaningful when the value is tagged that way.
            if(notification.DisplayAreaChanged() && notification.value_type == StreamEngine.tobii_notification_value_type_t.TOBII_NOTIFICATION_VALUE_TYPE_DISPLAY_AREA)
            {
                return notification.value.display_area.ToDisplayArea();
            }
            return null;
        }

        /// <summary>
        /// True exactly when the notification type is the display-area notification; the attached
        /// value is not inspected here.
        /// </summary>
        public static bool DisplayAreaChanged(this StreamEngine.tobii_notification_t notification)
        {
            return notification.type == StreamEngine.tobii_notification_type_t.TOBII_NOTIFICATION_TYPE_DISPLAY_AREA;
        }

        /// <summary>
        /// Copies timestamp, validity and position of a low-frequency head position sample,
        /// converting validity and the position vector with the shared ToValidity and ToVector3
        /// helpers.
        /// </summary>
        public static SEC.Streams.Device.LowFreqHeadPosition.LowFreqHeadPositionData ToLowFreqHeadPositionData(this StreamEngine.tobii_low_frequency_head_position_t headPosition)
        {
            return new SEC.Streams.Device.LowFreqHeadPosition.LowFreqHeadPositionData
            {
                Timestamp = new SEC.Timestamp { Value = headPosition.timestamp_us },
                Validity = headPosition.validity.ToValidity(),
                Position = headPosition.position_xyz.ToVector3()
            };
        }

        /// <summary>
        /// Same shape as the head position conversion, but carries the rotation vector instead of a
        /// position.
        /// </summary>
        public static SEC.Streams.Device.LowFreqHeadRotation.LowFreqHeadRotationData ToLowFreqHeadRotationData(this StreamEngine.tobii_low_frequency_head_rotation_t headRotation)
        {
            return new SEC.Streams.Device.LowFreqHeadRotation.LowFreqHeadRotationData
            {
                Timestamp = new SEC.Timestamp { Value = headRotation.timestamp_us },
                Validity = headRotation.validity.ToValidity(),
                Rotation = headRotation.rotation_xyz.ToVector3()
            };
        }

        /// <summary>
        /// Copies the native secondary camera image into a managed byte array so the returned data
        /// does not depend on the native buffer after the call. Any exception during the size
        /// conversion, the copy or the object creation is logged and the method returns null, so
        /// callers must handle a null result.
        /// </summary>
        public static SEC.Streams.Device.SecondaryCameraImage.CameraData ToCameraData(this StreamEngine.tobii_secondary_camera_image_t sci)
        {
            try
            {
                // data_size is converted with ToInt32, which throws OverflowException if the size
                // does not fit in an int; that exception is caught and logged below like any copy
                // failure.
                var bytes = new byte[sci.data_size.ToInt32()];
                // Copies exactly data_size bytes starting at the native data pointer; stride,
                // width and height are passed through as reported and are not used to check that
                // length.
                System.Runtime.InteropServices.Marshal.Copy(sci.data, bytes, 0, bytes.Length);

                return new SEC.Streams.Device.SecondaryCameraImage.CameraData
                {
                    Timestamp = new SEC.Timestamp {Value = sci.timestamp_us},
                    BitPerPixel = sci.bits_per_pixel,
                    Width = sci.width,
                    Height = sci.height,
                    Stride = sci.stride,
                    Data = bytes
                };
            }
            catch (Exception ex)
            {
                // The error is logged through an extension on the image struct itself, and
                // execution then falls through to return null.
                sci.LogError("Failed to copy sec camera image data to managed memory", ex);
            }
            return null;
        }

        /// <summary>
        /// Maps the three domain tracking choices to the native enabled-eye value; unlike the other
        /// enum mappers here, an unsupported value throws ArgumentException with the value in its
        /// message.
        /// </summary>
        public static StreamEngine.tobii_enabled_eye_t to_tobii_enabled_eye_t(this TrackedEyes.TrackedEyes trackedEyes)
        {
            switch(trackedEyes)
            {
                case TrackedEyes.TrackedEyes.TrackOnlyLeftEye: return StreamEngine.tobii_enabled_eye_t.TOBII_ENABLED_EYE_LEFT;
                case TrackedEyes.TrackedEyes.TrackOnlyRightEye: return StreamEngine.tobii_enabled_eye_t.TOBII_ENABLED_EYE_RIGHT;
                case TrackedEyes.TrackedEyes.TrackBothEyes: return StreamEngine.tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH;
                default: throw new ArgumentException("Unsupported tracked eyes: " + trackedEyes);
            }
        }

        /// <summary>
        /// Reads stimulus_point_count entries and adds each as one calibration point carrying the
        /// 3D position followed by status, bias and precision for the left eye and then the same
        /// three for the right eye. A count of zero yields an empty point set.
        /// </summary>
        public static Calibration.ICalibrationStimulusPoints ToCalibrationStimulusPoints(this StreamEngine.tobii_calibration_stimulus_points_t stimulusPoints)
        {
            var points = new Calibration.CalibrationStimulusPoints();
            for (var i = 0; i < stimulusPoints.stimulus_point_count; i++)
            {
                var point = stimulusPoints.stimulus_points[i];
                // The argument order left status, left bias, left precision, right status, right
                // bias, right precision must match AddPoint's parameter order, since a swap would
                // not be caught for values of the same type.
                points.AddPoint(point.point_xyz.ToVector3(), point.left_status.ToStatus(), point.left_bias, point.left_precision, point.right_status.ToStatus(), point.right_bias, point.right_precision);
            }
            return points;
        }

        /// <summary>
        /// Maps a stimulus point status; the FAILED case falls through to default, so FAILED and
        /// any unrecognised native value both become FailedOrInvalid.
        /// </summary>
        public static Calibration.CalibrationStimulusPointStatus ToStatus(this StreamEngine.tobii_calibration_stimulus_point_status_t status)
        {
            switch (status)
            {
                case StreamEngine.tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_VALID_NOT_USED: return Calibration.CalibrationStimulusPointStatus.ValidNotUsed;
                case StreamEngine.tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_VALID_USED: return Calibration.CalibrationStimulusPointStatus.ValidUsed;
                case StreamEngine.tobii_calibration_stimulus_point_status_t.TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED:
                default: return Calibration.CalibrationStimulusPointStatus.FailedOrInvalid;
            }
        }

        /// <summary>
        /// Same scheme for calibration point status: FAILED and any unmatched value fall through to
        /// FailedOrInvalid, while the two valid states map one to one.
        /// </summary>
        public static Calibration.CalibrationPointStatus ToStatus(this StreamEngine.tobii_calibration_point_status_t status)
        {
            switch (status)
            {
                case StreamEngine.tobii_calibration_point_status_t.TOBII_CALIBRATION_POINT_STATUS_VALID_BUT_NOT_USED_IN_CALIBRATION: return Calibration.CalibrationPointStatus.ValidButNotUsedInCalibration;
                case StreamEngine.tobii_calibration_point_status_t.TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION: return Calibration.CalibrationPointStatus.ValidAndUsedInCalibration;
                case StreamEngine.tobii_calibration_point_status_t.TOBII_CALIBRATION_POINT_STATUS_FAILED:
                default: return Calibration.CalibrationPointStatus.FailedOrInvalid;
            }
        }

        /// <summary>
        /// Copies size bytes from the native custom data pointer into a new managed array. A size
        /// of zero gives an empty array, and unlike ToCameraData there is no catch, so a failed
        /// size conversion or copy propagates to the caller.
        /// </summary>
        public static byte[] ToByteArray(this StreamEngine.tobii_custom_data_t customData)
        {
            var length = customData.size.ToInt32();
            var bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(customData.data, bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Each side's normalised position becomes a nullable vector that is set only when that
        /// side's validity is VALID, so a one-eye reading yields one value and one null.
        /// </summary>
        public static SEC.Streams.Device.UserPositionGuide.UserPositionGuideData ToUserPositionGuideData(this StreamEngine.tobii_user_position_guide_t data)
        {
            Tech.NETCommon.Mathematics.Vector3? left = data.left_position_validity == StreamEngine.tobii_validity_t.TOBII_VALIDITY_VALID
                ? (Tech.NETCommon.Mathematics.Vector3?) data.left_position_normalized_xyz.ToVector3()
                : null;
            Tech.NETCommon.Mathematics.Vector3? right = data.right_position_validity == StreamEngine.tobii_validity_t.TOBII_VALIDITY_VALID
                ? (Tech.NETCommon.Mathematics.Vector3?)data.right_position_normalized_xyz.ToVector3()
                : null;
            return new SEC.Streams.Device.UserPositionGuide.UserPositionGuideData(new SEC.Timestamp {Value = data.timestamp_us}, left, right);
        }

        /// <summary>
        /// Each component is cast to float explicitly, so components of a wider type lose precision
        /// on the way to the native vector.
        /// </summary>
        public static StreamEngine.TobiiVector3 ToTobiiVector3(this Tech.NETCommon.Mathematics.Vector3 value)
        {
            return new StreamEngine.TobiiVector3 { x = (float)value.X, y = (float)value.Y, z = (float)value.Z };
        }
    }
}
