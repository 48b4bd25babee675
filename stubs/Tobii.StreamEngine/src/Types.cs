// Stands in for the stream library binding's tobii_* types that the callers use and that the binding's
// definitions in part 093 (InternalDefinitions.cs) do not hold. Where callers of different binding versions name
// the same member differently, both names are here with one value.
using System;
using System.Runtime.InteropServices;

namespace Tobii.StreamEngine
{
    public enum tobii_validity_t
    {
        TOBII_VALIDITY_INVALID,
        TOBII_VALIDITY_VALID,
        VALIDITY_VALID = TOBII_VALIDITY_VALID
    }

    public enum tobii_state_bool_t
    {
        TOBII_STATE_BOOL_FALSE,
        TOBII_STATE_BOOL_TRUE
    }

    public enum tobii_field_of_use_t
    {
        TOBII_FIELD_OF_USE_INTERACTIVE = 1,
        INTERACTIVE = TOBII_FIELD_OF_USE_INTERACTIVE,
        field_of_use_t_stream,
        field_of_use_t_persistence
    }

    public enum tobii_license_validation_result_t
    {
        TOBII_LICENSE_VALIDATION_RESULT_OK,
        TOBII_LICENSE_VALIDATION_RESULT_TAMPERED,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID_APPLICATION_SIGNATURE,
        TOBII_LICENSE_VALIDATION_RESULT_NONSIGNED_APPLICATION,
        TOBII_LICENSE_VALIDATION_RESULT_EXPIRED,
        TOBII_LICENSE_VALIDATION_RESULT_PREMATURE,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID_PROCESS_NAME,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID_SERIAL_NUMBER,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID_MODEL,
        TOBII_LICENSE_VALIDATION_RESULT_LICENSE_REVOKED,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID_PLATFORM_TYPE
    }

    public enum tobii_log_level_t
    {
        TOBII_LOG_LEVEL_ERROR,
        TOBII_LOG_LEVEL_WARN,
        TOBII_LOG_LEVEL_WARNING = TOBII_LOG_LEVEL_WARN,
        TOBII_LOG_LEVEL_INFO,
        TOBII_LOG_LEVEL_DEBUG,
        TOBII_LOG_LEVEL_TRACE
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_log_func_t(IntPtr log_context, tobii_log_level_t level, string text);

    /// <summary>
    /// Passed to tobii_api_create; log_func receives the library's log messages with log_context.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class tobii_custom_log_t
    {
        public IntPtr log_context;
        public tobii_log_func_t log_func;
    }

    public enum tobii_stream_t
    {
        TOBII_STREAM_GAZE_POINT,
        TOBII_STREAM_GAZE_ORIGIN,
        TOBII_STREAM_EYE_POSITION_NORMALIZED,
        TOBII_STREAM_USER_PRESENCE,
        TOBII_STREAM_HEAD_POSE,
        TOBII_STREAM_GAZE_DATA,
        TOBII_STREAM_DIGITAL_SYNC_PORT,
        TOBII_STREAM_DIAGNOSTICS_IMAGE,
        TOBII_STREAM_USER_POSITION_GUIDE,
        TOBII_STREAM_WEARABLE_CONSUMER,
        TOBII_STREAM_WEARABLE_ADVANCED,
        TOBII_STREAM_WEARABLE_FOVEATED_GAZE,
        TOBII_STREAM_RESPONSIVE_GAZE_POINT,
        GAZE_POINT = TOBII_STREAM_GAZE_POINT,
        GAZE_ORIGIN = TOBII_STREAM_GAZE_ORIGIN,
        EYE_POSITION_NORMALIZED = TOBII_STREAM_EYE_POSITION_NORMALIZED,
        USER_PRESENCE = TOBII_STREAM_USER_PRESENCE,
        HEAD_POSE = TOBII_STREAM_HEAD_POSE,
        GAZE_DATA = TOBII_STREAM_GAZE_DATA,
        DIGITAL_SYNC_PORT = TOBII_STREAM_DIGITAL_SYNC_PORT,
        DIAGNOSTICS_IMAGE = TOBII_STREAM_DIAGNOSTICS_IMAGE,
        USER_POSITION_GUIDE = TOBII_STREAM_USER_POSITION_GUIDE,
        WEARABLE_CONSUMER = TOBII_STREAM_WEARABLE_CONSUMER,
        WEARABLE_ADVANCED = TOBII_STREAM_WEARABLE_ADVANCED,
        WEARABLE_FOVEATED_GAZE = TOBII_STREAM_WEARABLE_FOVEATED_GAZE,
        RESPONSIVE_GAZE_POINT = TOBII_STREAM_RESPONSIVE_GAZE_POINT
    }

    public enum tobii_internal_stream_t
    {
        TOBII_INTERNAL_STREAM_IMAGE,
        TOBII_INTERNAL_STREAM_CLEAN_IR,
        TOBII_INTERNAL_STREAM_CUSTOM_BINARY,
        TOBII_INTERNAL_STREAM_LOW_FREQ_HEAD_ROTATION,
        TOBII_INTERNAL_STREAM_LOW_FREQ_HEAD_POSITION,
        TOBII_INTERNAL_STREAM_MULTI_FACE,
        TOBII_INTERNAL_STREAM_IMAGE_COLLECTION,
        TOBII_INTERNAL_STREAM_WEARABLE_LIMITED_IMAGE,
        TOBII_INTERNAL_STREAM_SECONDARY_CAMERA_IMAGE,
        TOBII_INTERNAL_STREAM_DATA_COLLECTION,
        TOBII_INTERNAL_STREAM_ENTRANCE_PUPIL_POSITION,
        TOBII_INTERNAL_STREAM_CAMERA_IMAGE,
        TOBII_INTERNAL_STREAM_WEARABLE_DIAGNOSTICS_IMAGE,
        TOBII_INTERNAL_STREAM_WEARABLE_IMAGE,
        TOBII_INTERNAL_STREAM_FACIAL_LANDMARKS_3D,
        IMAGE = TOBII_INTERNAL_STREAM_IMAGE,
        CLEAN_IR = TOBII_INTERNAL_STREAM_CLEAN_IR,
        CUSTOM_BINARY = TOBII_INTERNAL_STREAM_CUSTOM_BINARY,
        LOW_FREQ_HEAD_ROTATION = TOBII_INTERNAL_STREAM_LOW_FREQ_HEAD_ROTATION,
        LOW_FREQ_HEAD_POSITION = TOBII_INTERNAL_STREAM_LOW_FREQ_HEAD_POSITION,
        MULTI_FACE = TOBII_INTERNAL_STREAM_MULTI_FACE,
        IMAGE_COLLECTION = TOBII_INTERNAL_STREAM_IMAGE_COLLECTION,
        WEARABLE_LIMITED_IMAGE = TOBII_INTERNAL_STREAM_WEARABLE_LIMITED_IMAGE,
        SECONDARY_CAMERA_IMAGE = TOBII_INTERNAL_STREAM_SECONDARY_CAMERA_IMAGE,
        DATA_COLLECTION = TOBII_INTERNAL_STREAM_DATA_COLLECTION,
        ENTRANCE_PUPIL_POSITION = TOBII_INTERNAL_STREAM_ENTRANCE_PUPIL_POSITION,
        CAMERA_IMAGE = TOBII_INTERNAL_STREAM_CAMERA_IMAGE,
        WEARABLE_DIAGNOSTICS_IMAGE = TOBII_INTERNAL_STREAM_WEARABLE_DIAGNOSTICS_IMAGE,
        WEARABLE_IMAGE = TOBII_INTERNAL_STREAM_WEARABLE_IMAGE
    }

    public enum tobii_device_readiness_t
    {
        TOBII_DEVICE_READINESS_WAITING_FOR_FIRMWARE_UPGRADE,
        TOBII_DEVICE_READINESS_UPGRADING_FIRMWARE,
        TOBII_DEVICE_READINESS_WAITING_FOR_DISPLAY_AREA,
        TOBII_DEVICE_READINESS_WAITING_FOR_CALIBRATION,
        TOBII_DEVICE_READINESS_CALIBRATING,
        TOBII_DEVICE_READINESS_READY,
        TOBII_DEVICE_READINESS_PAUSED,
        TOBII_DEVICE_READINESS_MALFUNCTIONING
    }

    public enum tobii_user_presence_status_t
    {
        TOBII_USER_PRESENCE_STATUS_UNKNOWN,
        TOBII_USER_PRESENCE_STATUS_AWAY,
        TOBII_USER_PRESENCE_STATUS_PRESENT
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_user_presence_callback_t(tobii_user_presence_status_t status, long timestamp_us, IntPtr user_data);

    public enum tobii_presence_status_t
    {
        TOBII_PRESENCE_STATUS_UNKNOWN,
        TOBII_PRESENCE_STATUS_AWAY,
        TOBII_PRESENCE_STATUS_PRESENT
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_presence_t
    {
        public long timestamp_us;
        public tobii_presence_status_t status;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_presence_callback_t(ref tobii_presence_t presence, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_user_position_guide_t
    {
        public long timestamp_us;
        public tobii_validity_t left_position_validity;
        public TobiiVector3 left_position_normalized_xyz;
        public tobii_validity_t right_position_validity;
        public TobiiVector3 right_position_normalized_xyz;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_user_position_guide_callback_t(ref tobii_user_position_guide_t data, IntPtr user_data);

    public enum tobii_notification_type_t
    {
        TOBII_NOTIFICATION_TYPE_EXCLUSIVE_MODE_STATE_CHANGED,
        TOBII_NOTIFICATION_TYPE_DISPLAY_AREA_CHANGED,
        TOBII_NOTIFICATION_TYPE_DEVICE_PAUSED_STATE_CHANGED,
        TOBII_NOTIFICATION_TYPE_DISPLAY_AREA = TOBII_NOTIFICATION_TYPE_DISPLAY_AREA_CHANGED
    }

    public enum tobii_notification_value_type_t
    {
        TOBII_NOTIFICATION_VALUE_TYPE_NONE,
        TOBII_NOTIFICATION_VALUE_TYPE_DISPLAY_AREA
    }

    /// <summary>
    /// The notification's value; which field holds it is told by the notification's value_type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_notification_value_t
    {
        public tobii_state_bool_t state;
        public tobii_display_area_t display_area;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_notification_t
    {
        public tobii_notification_type_t type;
        public tobii_notification_value_type_t value_type;
        public tobii_notification_value_t value;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_notifications_callback_t(ref tobii_notification_t notification, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_display_id_callback_t(string display_id, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_calibration_point_data_receiver_t(ref tobii_calibration_point_data_t point_data, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_low_frequency_head_position_t
    {
        public long timestamp_us;
        public tobii_validity_t validity;
        public TobiiVector3 position_xyz;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_low_frequency_head_rotation_t
    {
        public long timestamp_us;
        public tobii_validity_t validity;
        public TobiiVector3 rotation_xyz;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_region_on_sensor_normalized_t
    {
        public float left;
        public float top;
        public float width;
        public float height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_multiple_faces_t
    {
        public long timestamp_us;
        public tobii_validity_t validity;
        public int face_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public tobii_face_data_t[] face_data;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_multiple_faces_callback_t(ref tobii_multiple_faces_t data, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_secondary_camera_image_t
    {
        public long timestamp_us;
        public int bits_per_pixel;
        public int width;
        public int height;
        public int stride;
        public IntPtr data_size;
        public IntPtr data;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_secondary_camera_image_callback_t(ref tobii_secondary_camera_image_t data, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_remote_camera_t
    {
        public long timestamp;
        public string friendly_name;
        public string device_path;
        public tobii_state_bool_t is_selected;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_remote_camera_receiver_t(ref tobii_remote_camera_t camera, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_remote_camera_listener_callback_t(IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_diagnostics_data_receiver_t(IntPtr data, IntPtr size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_wearable_entrance_pupil_position_callback_t(IntPtr data, IntPtr user_data);

    // Hardware description records that InternalDefinitions.cs embeds in its camera and image structs; no caller
    // reads their fields.
    public struct tobii_lens_mapping_t { }
    public struct tobii_led_mapping_t { }
    public struct tobii_optical_setup_t { }
    public struct tobii_region_group_t { }
    public struct tobii_led_config_t { }
}
