// Stands in for the stream library binding's classes InternalInterop and PartnerInterop: the internal- and
// partner-level calls. The tracker grants them only under a licence of that level; the simulated tracker validates
// no licence (see Interop.tobii_device_create_ex), so on an open device each of them answers
// TOBII_ERROR_INSUFFICIENT_LICENSE and leaves its out values empty.
using System;

namespace Tobii.StreamEngine
{
    public static class InternalInterop
    {
        public struct tobii_device_info_internal_t
        {
            public string platform_type;
            public string subplatform_type;
        }

        internal static tobii_error_t Unlicensed(IntPtr device) =>
            Interop.WithDevice(device, d => tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE);

        public static tobii_error_t tobii_get_device_info_internal(IntPtr device, out tobii_device_info_internal_t device_info)
        {
            device_info = default(tobii_device_info_internal_t);
            return Unlicensed(device);
        }

        public static tobii_error_t PowerSaveActivate(IntPtr device) => Unlicensed(device);
        public static tobii_error_t PowerSaveDeactivate(IntPtr device) => Unlicensed(device);

        public static tobii_error_t tobii_face_id_state_subscribe(IntPtr device, tobii_face_id_state_callback_t callback, nint user_data) => Unlicensed(device);
        public static tobii_error_t tobii_face_id_state_unsubscribe(IntPtr device) => Unlicensed(device);

        public static tobii_error_t tobii_face_id_enroll(IntPtr device, ref tobii_face_id_parameters_t parameters, out tobii_face_id_enroll_result_t result)
        {
            result = default(tobii_face_id_enroll_result_t);
            return Unlicensed(device);
        }

        public static tobii_error_t tobii_face_id_enroll_clear(IntPtr device, ref tobii_face_id_parameters_t parameters) => Unlicensed(device);
        public static tobii_error_t tobii_set_face_id_parameters(IntPtr device, ref tobii_face_id_parameters_t parameters) => Unlicensed(device);

        public static tobii_error_t tobii_get_face_id_state(IntPtr device, out tobii_face_id_state_t state)
        {
            state = default(tobii_face_id_state_t);
            return Unlicensed(device);
        }

        public static tobii_error_t tobii_multiple_faces_subscribe(IntPtr device, tobii_multiple_faces_callback_t callback, nint user_data) => Unlicensed(device);
        public static tobii_error_t tobii_multiple_faces_unsubscribe(IntPtr device) => Unlicensed(device);
        public static tobii_error_t tobii_ambient_light_level_subscribe(IntPtr device, tobii_ambient_light_level_callback_t callback, nint user_data) => Unlicensed(device);
        public static tobii_error_t tobii_ambient_light_level_unsubscribe(IntPtr device) => Unlicensed(device);
        public static tobii_error_t tobii_custom_stream_subscribe(IntPtr device, uint custom_stream_id, tobii_custom_binary_callback_t callback, nint user_data) => Unlicensed(device);
        public static tobii_error_t tobii_custom_stream_unsubscribe(IntPtr device, uint custom_stream_id) => Unlicensed(device);
        public static tobii_error_t tobii_remote_camera_enumerate(IntPtr device, tobii_remote_camera_receiver_t receiver, nint user_data) => Unlicensed(device);
        public static tobii_error_t tobii_remote_camera_set(IntPtr device, string device_path) => Unlicensed(device);
        public static tobii_error_t tobii_remote_camera_listener_subscribe(IntPtr device, tobii_remote_camera_listener_callback_t callback, nint user_data) => Unlicensed(device);
        public static tobii_error_t tobii_remote_camera_listener_unsubscribe(IntPtr device) => Unlicensed(device);
        public static tobii_error_t tobii_diagnostics_dump_images(IntPtr device, int image_count, int log_dump) => Unlicensed(device);
        public static tobii_error_t tobii_diagnostics_get_data(IntPtr device, int image_count, tobii_diagnostics_data_receiver_t receiver) => Unlicensed(device);
    }

    public static class PartnerInterop
    {
        public static tobii_error_t tobii_pause_device(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_remote_wake_activate(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_remote_wake_deactivate(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_resume_device(IntPtr device) => InternalInterop.Unlicensed(device);

        public static tobii_error_t tobii_internal_capability_supported(IntPtr device, tobii_internal_capability_t capability, out bool supported)
        {
            supported = false;
            return InternalInterop.Unlicensed(device);
        }

        public static tobii_error_t tobii_internal_stream_supported(IntPtr device, tobii_internal_stream_t stream, out bool supported)
        {
            supported = false;
            return InternalInterop.Unlicensed(device);
        }

        public static tobii_error_t tobii_presence_subscribe(IntPtr device, tobii_presence_callback_t callback, nint user_data) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_presence_unsubscribe(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_low_frequency_head_position_subscribe(IntPtr device, tobii_head_position_callback_t callback, nint user_data) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_low_frequency_head_position_unsubscribe(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_secondary_camera_image_subscribe(IntPtr device, tobii_secondary_camera_image_callback_t callback, nint user_data) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_secondary_camera_image_unsubscribe(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_facial_landmarks_3d_subscribe(IntPtr device, tobii_facial_landmarks_3d_callback_t callback, nint user_data) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_facial_landmarks_3d_unsubscribe(IntPtr device) => InternalInterop.Unlicensed(device);
        public static tobii_error_t tobii_facial_landmarks_groups_enumerate(IntPtr device, tobii_facial_landmarks_group_receiver_t receiver, nint user_data) => InternalInterop.Unlicensed(device);
    }
}
