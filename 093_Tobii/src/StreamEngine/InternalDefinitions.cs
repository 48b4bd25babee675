/*
 * Declares the managed side of a native library boundary: a static class of P/Invoke entry points
 * that subscribe to and unsubscribe from several data streams, plus the delegates, structs and
 * enums that these and other native calls exchange. Data moves from native code into managed code
 * through Cdecl callback delegates, each receiving a struct by reference and an opaque user_data
 * pointer. Every struct uses sequential layout, so field order, field types and the SizeConst of
 * each inline array must match the native definitions exactly. Enum members take positional
 * values, and several enums add aliases that share an existing value.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.StreamEngine
{
    /// <summary>
    /// Holds only extern declarations, and each one returns a tobii_error_t, so a call's outcome is
    /// read from that value: TOBII_ERROR_NO_ERROR, value 0, is the success code.
    /// </summary>
    public static class InternalExperimentalInterop
    {
        /// <summary>
        /// The library name has no extension, so the runtime's native library probing supplies the
        /// platform-specific file name. Every DllImport below resolves through this one constant,
        /// so changing it retargets all of them at once.
        /// </summary>
        public const string stream_engine_dll = "tobii_stream_engine";


        /// <summary>
        /// EntryPoint pins the exported symbol name, so renaming the C# method does not change
        /// which native function is bound. Unlike the subscribe calls below, the handle here is
        /// passed as api rather than device, and the tobii_allowed_t argument sends 0 for not
        /// allowed and 1 for allowed.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_set_fw_upgrade_allowed",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_set_fw_upgrade_allowed(IntPtr api, tobii_allowed_t allowed);

        /// <summary>
        /// The native side keeps only a function pointer to the callback, and the garbage collector
        /// may collect a delegate that nothing in managed code references. The delegate must
        /// therefore stay referenced for as long as the subscription lasts. user_data defaults to
        /// new IntPtr(), which is IntPtr.Zero.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_low_frequency_head_rotation_subscribe",
            CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_low_frequency_head_rotation_subscribe(IntPtr device,
            tobii_head_rotation_callback_t callback, IntPtr user_data = new IntPtr());

        /// <summary>
        /// Unsubscribing takes only the device handle, not the callback. The delegate passed to the
        /// matching subscribe call should stay alive at least until this returns.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_low_frequency_head_rotation_unsubscribe",
            CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_low_frequency_head_rotation_unsubscribe(IntPtr device);

        /// <summary>
        /// Follows the same subscribe pattern as the head rotation call: a Cdecl delegate, an
        /// optional user_data that defaults to IntPtr.Zero, and an error code as the result.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_wearable_entrance_pupil_position_subscribe",
            CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_wearable_entrance_pupil_position_subscribe(IntPtr device,
            tobii_wearable_entrance_pupil_position_callback_t callback, IntPtr user_data = new IntPtr());

        /// <summary>
        /// Pairs with the subscribe call above. The delegate given there should be kept referenced
        /// until this call returns.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_wearable_entrance_pupil_position_unsubscribe",
            CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t
            tobii_wearable_entrance_pupil_position_unsubscribe(IntPtr device);

        /// <summary>
        /// The parameter type spelled tobii_absolut_eye_openness_callback_t is the delegate
        /// declared further down, and it receives a tobii_absolute_eye_openness_t by reference.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_absolute_eye_openness_subscribe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_absolute_eye_openness_subscribe(IntPtr device, tobii_absolut_eye_openness_callback_t callback, IntPtr user_data = new IntPtr());

        /// <summary>
        /// Pairs with the absolute eye openness subscribe call. The same delegate lifetime rule
        /// applies until this returns.
        /// </summary>
        [DllImport(stream_engine_dll, EntryPoint = "tobii_absolute_eye_openness_unsubscribe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern tobii_error_t tobii_absolute_eye_openness_unsubscribe(IntPtr device);

    }

    /// <summary>
    /// Three doubles in sequence, 24 bytes with no padding. It is used for position_xyz in
    /// tobii_camera_mapping_t, where the native side holds double precision.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TobiiDoubleVector3
    {
        public double x;
        public double y;
        public double z;
    }

    /// <summary>
    /// Two floats, 8 bytes. Native code reads x and y by offset, so their order must stay as
    /// declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TobiiVector2
    {
        public float x;
        public float y;
    }

    /// <summary>
    /// Three floats, 12 bytes with no padding. This is the float counterpart of TobiiDoubleVector3
    /// and the vector type used by most sample structs here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TobiiVector3
    {
        public float x;
        public float y;
        public float z;
    }
    
    /// <summary>
    /// Matches the callback parameter of tobii_absolute_eye_openness_subscribe. The sample arrives
    /// by reference, together with the user_data pointer that the subscribe call accepts.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_absolut_eye_openness_callback_t(ref tobii_absolute_eye_openness_t data, IntPtr user_data);

    
    /// <summary>
    /// Two Int64 timestamps come first, followed by one validity field and one float openness value
    /// per eye. Each eye's validity sits directly before its value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_absolute_eye_openness_t
{ 
    public long timestamp_tracker_us;
    public long timestamp_system_us;
    public tobii_validity_t left_validity;
    public float left_eye_openness;
    public tobii_validity_t right_validity;
    public float right_eye_openness;
}

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_algodbg_binary_callback_t(ref tobii_algodbg_data_t data, IntPtr user_data);


    /// <summary>
    /// On a 64-bit process the uint id sits at offset 0 and is followed by 4 bytes of padding, so
    /// size lands at offset 8 and data at 16, for 24 bytes in total. On a 32-bit process they sit
    /// at 4 and 8, for 12 bytes. size and data are raw pointer-sized values that the marshaler does
    /// not follow, so the bytes at data must be read explicitly, for example with Marshal.Copy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_algodbg_data_t
    {
        public uint algobox_id;
        public IntPtr size;
        public IntPtr data;
    }


    /// <summary>
    /// The order of the two members sets their values: NOT_ALLOWED is 0 and ALLOWED is 1.
    /// </summary>
    public enum tobii_allowed_t
    {
        TOBII_NOT_ALLOWED,
        TOBII_ALLOWED
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_ambient_light_level_callback_t(ref tobii_ambient_light_level_t ambient_light_level,
        IntPtr user_data);

    /// <summary>
    /// The values run UNKNOWN 0, TOO_LOW 1 and GOOD 2. OK is an alias for 2 and TOO_DARK an alias
    /// for 1, so a switch cannot list both names of a pair as separate cases, and ToString may
    /// print either name for the same value.
    /// </summary>
    public enum tobii_ambient_light_level_status_t
    {
        TOBII_AMBIENT_LIGHT_LEVEL_STATUS_UNKNOWN,
        TOBII_AMBIENT_LIGHT_LEVEL_STATUS_TOO_LOW,
        TOBII_AMBIENT_LIGHT_LEVEL_STATUS_GOOD,
        TOBII_AMBIENT_LIGHT_LEVEL_STATUS_OK = TOBII_AMBIENT_LIGHT_LEVEL_STATUS_GOOD,
        TOBII_AMBIENT_LIGHT_LEVEL_STATUS_TOO_DARK = TOBII_AMBIENT_LIGHT_LEVEL_STATUS_TOO_LOW
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_ambient_light_level_t
    {
        public Int64 timestamp_us;
        public tobii_ambient_light_level_status_t status;
    }

    /// <summary>
    /// Each calibration point holds the target position, then a status and a mapped position for
    /// the left eye, then the same pair for the right eye, in that fixed order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_calibration_point_data_t
    {
        public TobiiVector2 point_xy;
        public tobii_calibration_point_status_t left_status;
        public TobiiVector2 left_mapping_xy;
        public tobii_calibration_point_status_t right_status;
        public TobiiVector2 right_mapping_xy;
    }

    /// <summary>
    /// FAILED_OR_INVALID is 0, VALID_BUT_NOT_USED_IN_CALIBRATION is 1 and
    /// VALID_AND_USED_IN_CALIBRATION is 2. FAILED is an alias for 0.
    /// </summary>
    public enum tobii_calibration_point_status_t
    {
        TOBII_CALIBRATION_POINT_STATUS_FAILED_OR_INVALID,
        TOBII_CALIBRATION_POINT_STATUS_VALID_BUT_NOT_USED_IN_CALIBRATION,
        TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION,
        TOBII_CALIBRATION_POINT_STATUS_FAILED = TOBII_CALIBRATION_POINT_STATUS_FAILED_OR_INVALID
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_calibration_stimulus_point_data_t
    {
        public TobiiVector3 point_xyz;
        public tobii_calibration_stimulus_point_status_t left_status;
        public float left_bias;
        public float left_precision;
        public tobii_calibration_stimulus_point_status_t right_status;
        public float right_bias;
        public float right_precision;
    }

    /// <summary>
    /// Numbered the same way as the calibration point status: 0, 1 and 2 by position, with FAILED
    /// as an alias for 0.
    /// </summary>
    public enum tobii_calibration_stimulus_point_status_t
    {
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED_OR_INVALID,
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_VALID_NOT_USED,
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_VALID_USED,
        TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED = TOBII_CALIBRATION_STIMULUS_POINT_STATUS_FAILED_OR_INVALID
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_calibration_stimulus_points_t
    {
        public Int32 stimulus_point_count;

        /// <summary>
        /// ByValArray makes the 32 entries part of the struct itself, so the managed array always
        /// has 32 elements whatever stimulus_point_count holds. Changing SizeConst changes the
        /// struct's size and breaks agreement with the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public tobii_calibration_stimulus_point_data_t[] stimulus_points;
    }

    /// <summary>
    /// Every part is held by value and in native order: gain and shutter limits, a double-precision
    /// position, three rotation angles, the intrinsic parameters, the sensor properties and a
    /// distortion table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_camera_mapping_t
    {
        public int version;
        public float max_gain;
        public float max_shutter_ms;
        public TobiiDoubleVector3 position_xyz;
        public double rotation_omega;
        public double rotation_phi;
        public double rotation_kappa;
        public double intrinsic_f;
        public double intrinsic_fx;
        public double intrinsic_fy;
        public double intrinsic_ppx;
        public double intrinsic_ppy;
        public double intrinsic_skew;
        public double intrinsic_xp;
        public double intrinsic_yp;
        public double intrinsic_kc1;
        public double intrinsic_kc2;
        public double property_sx;
        public double property_sy;
        public int property_nx;
        public int property_ny;
        public int distortion_version;
        public int distortion_param_count;

        /// <summary>
        /// Holds 64 doubles, 512 bytes, always present inline. distortion_param_count is a separate
        /// field, and the marshaler does not use it to size this array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public double[] distortion_params;

        public tobii_lens_mapping_t lens_mapping;

    }

    /// <summary>
    /// Members take the values 0 through 18 by position; for example, TOBII_CAPABILITY_FACE_TYPE is
    /// 6. Inserting or reordering a member would shift every later value out of step with native
    /// code.
    /// </summary>
    public enum tobii_capability_t
    {
        TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE,
        TOBII_CAPABILITY_CALIBRATION_2D,
        TOBII_CAPABILITY_CALIBRATION_3D,
        TOBII_CAPABILITY_PERSISTENT_STORAGE,
        TOBII_CAPABILITY_CALIBRATION_PER_EYE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_COMBINED,
        TOBII_CAPABILITY_FACE_TYPE,
        TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_XY,
        TOBII_CAPABILITY_COMPOUND_STREAM_USER_POSITION_GUIDE_Z,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_LIMITED_IMAGE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_DIAMETER,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_PUPIL_POSITION,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_EYE_OPENNESS,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_3D_GAZE_PER_EYE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_USER_POSITION_GUIDE_XY,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_TRACKING_IMPROVEMENTS,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_CONVERGENCE_DISTANCE,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_IMPROVE_USER_POSITION_HMD,
        TOBII_CAPABILITY_COMPOUND_STREAM_WEARABLE_INCREASE_EYE_RELIEF
    }

    /// <summary>
    /// On a 64-bit process, timestamp_us sits at offset 0 and the four ints fill offsets 8 to 24.
    /// data then sits at 24 and illuminated at 32, and the struct is padded to 40 bytes to keep the
    /// Int64 aligned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_clean_ir_image_t
    {
        public Int64 timestamp_us;
        public int bits_per_pixel;
        public int padding_per_pixel;
        public int width;
        public int height;
        /// <summary>
        /// A raw address that the marshaler does not follow. The pixel bytes behind it must be read
        /// explicitly.
        /// </summary>
        public IntPtr data;
        /// <summary>
        /// Declared as a single byte rather than bool, so it keeps a 1-byte native size instead of
        /// the 4-byte default marshaling of bool.
        /// </summary>
        public byte illuminated;

    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_custom_binary_callback_t(ref tobii_custom_data_t data, IntPtr user_data);

    /// <summary>
    /// Same layout as tobii_algodbg_data_t: a uint id followed by pointer-sized size and data,
    /// giving 24 bytes on a 64-bit process with padding after the id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_custom_data_t
    {
        public uint custom_stream_id;
        public IntPtr size;
        public IntPtr data;
    }

    /// <summary>
    /// Receives the buffer as a raw address plus a pointer-sized length, and the delegate itself
    /// decides how to read from it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_data_receiver_t(IntPtr data, IntPtr size, IntPtr user_data);

    /// <summary>
    /// Ten inline character buffers with no CharSet on the layout, so they marshal as ANSI at one
    /// byte per character. Four 256-byte, four 128-byte and two more 256-byte fields total 2048
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_device_info_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string serial_number;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string model;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string generation;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string firmware_version;
        
        /// <summary>
        /// The buffers drop from 256 to 128 characters here and return to 256 at integration_type.
        /// Each SizeConst sets the offset of every field after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string integration_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string hw_calibration_version;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string hw_calibration_date;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string lot_id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string integration_type;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string runtime_build_version;
    }

    /// <summary>
    /// The attribute sets no CharSet, so url is marshaled from a native ANSI string into a managed
    /// string before the delegate runs.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_device_url_receiver_t(string url,
        IntPtr user_data);

    /// <summary>
    /// The native shape of one diagnostic image: pointer-sized size and data, followed by a
    /// 10-character inline ANSI buffer for file_type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct tobii_diagnostic_image_internal_t
    {
        public IntPtr size;
        public IntPtr data;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string file_type;
    }


    /// <summary>
    /// The public counterpart carries the image as a byte array and its type as a plain string. It
    /// holds no pointer into native memory and has no layout attribute.
    /// </summary>
    public struct tobii_diagnostic_image_t
    {
        public byte[] data;
        public string file_type;
    }

    /// <summary>
    /// Declared internal, like tobii_diagnostic_image_internal_t. images arrives as a raw pointer
    /// with image_count beside it, so the marshaler builds no array from it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void tobii_diagnostic_images_retrieve_callback_t(int image_count, IntPtr images,
        IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_diagnostics_image_callback_t(ref tobii_diagnostics_image_t data, IntPtr user_data);

    /// <summary>
    /// Four image regions are always held inline. image_regions_count is a separate int and does
    /// not size the marshaled array. data_size and data are raw pointer-sized values that the
    /// marshaler does not follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_diagnostics_image_t
    {
        public Int64 timestamp_tracker_us;
        public Int64 timestamp_system_us;
        public int bits_per_pixel;
        public int padding_per_pixel;
        public int image_regions_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public tobii_image_region_t[] image_regions;
        public int type;
        public IntPtr data_size;
        public IntPtr data;

    }

    /// <summary>
    /// Every value arrives as a plain argument rather than inside a struct: the signal word, then
    /// two Int64 timestamps, then user_data.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_digital_syncport_callback_t(uint signal, Int64 timestamp_tracker_us,
        Int64 timestamp_system_us, IntPtr user_data);

    /// <summary>
    /// Only three corners are stored; the struct has no bottom-right field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_display_area_t
    {
        public TobiiVector3 top_left_mm_xyz;
        public TobiiVector3 top_right_mm_xyz;
        public TobiiVector3 bottom_left_mm_xyz;
    }

    /// <summary>
    /// LEFT is 0, RIGHT is 1 and BOTH is 2, by position.
    /// </summary>
    public enum tobii_enabled_eye_t
    {
        TOBII_ENABLED_EYE_LEFT,
        TOBII_ENABLED_EYE_RIGHT,
        TOBII_ENABLED_EYE_BOTH
    }

    /// <summary>
    /// NO_ERROR is 0 and the other members count up by position, so TOBII_ERROR_INVALID_PARAMETER
    /// is 8 and TOBII_ERROR_CONFIGURATION_FAILED is 23. These numbers must match the native codes,
    /// so inserting a member would shift every later code.
    /// </summary>
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_INTERNAL,
        TOBII_ERROR_INSUFFICIENT_LICENSE,
        TOBII_ERROR_NOT_SUPPORTED,
        TOBII_ERROR_NOT_AVAILABLE,
        TOBII_ERROR_CONNECTION_FAILED,
        TOBII_ERROR_TIMED_OUT,
        TOBII_ERROR_ALLOCATION_FAILED,
        TOBII_ERROR_INVALID_PARAMETER,
        TOBII_ERROR_CALIBRATION_ALREADY_STARTED,
        TOBII_ERROR_CALIBRATION_NOT_STARTED,
        TOBII_ERROR_ALREADY_SUBSCRIBED,
        TOBII_ERROR_NOT_SUBSCRIBED,
        TOBII_ERROR_OPERATION_FAILED,
        TOBII_ERROR_CONFLICTING_API_INSTANCES,
        TOBII_ERROR_CALIBRATION_BUSY,
        TOBII_ERROR_CALLBACK_IN_PROGRESS,
        TOBII_ERROR_TOO_MANY_SUBSCRIBERS,
        TOBII_ERROR_CONNECTION_FAILED_DRIVER,
        TOBII_ERROR_UNAUTHORIZED,
        TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS,
        TOBII_ERROR_BUFFER_TOO_SMALL,
        TOBII_ERROR_WRONG_THREAD,
        TOBII_ERROR_CONFIGURATION_FAILED
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_eye_position_normalized_callback_t(ref tobii_eye_position_normalized_t eye_position,
        IntPtr user_data);

    /// <summary>
    /// Each eye's position is preceded by its own validity field, so the left and right samples can
    /// be valid independently.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_eye_position_normalized_t
    {
        public Int64 timestamp_us;
        public tobii_validity_t left_validity;
        public TobiiVector3 left;
        public tobii_validity_t right_validity;
        public TobiiVector3 right;
    }
    
    /// <summary>
    /// ON_DISPLAY is 0, NOT_ON_DISPLAY is 1 and UNKNOWN is 2. TOWARDS_TRACKER and AWAY_FROM_TRACKER
    /// are aliases for 0 and 1, so they compare equal to the two display names.
    /// </summary>
    public enum tobii_face_attention_t
    {
        TOBII_FACE_ATTENTION_ON_DISPLAY,
        TOBII_FACE_ATTENTION_NOT_ON_DISPLAY,
        TOBII_FACE_ATTENTION_UNKNOWN,
        TOBII_FACE_ATTENTION_TOWARDS_TRACKER = TOBII_FACE_ATTENTION_ON_DISPLAY,
        TOBII_FACE_ATTENTION_AWAY_FROM_TRACKER = TOBII_FACE_ATTENTION_NOT_ON_DISPLAY
    }

    /// <summary>
    /// The region struct is embedded by value and followed by the distance as an int and the
    /// attention enum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_face_data_t
    {
        public tobii_region_on_sensor_normalized_t region;
        public int distance_mm;
        public tobii_face_attention_t attention;
    }
    
    /// <summary>
    /// The first five members are 0 to 4, and the five RESULT_ names listed right after them are
    /// aliases for those same values.
    /// </summary>
    public enum tobii_face_id_enroll_result_t
    {
        TOBII_FACE_ID_ENROLL_OK,
        TOBII_FACE_ID_ENROLL_TIMEOUT,
        TOBII_FACE_ID_ENROLL_NO_FACE,
        TOBII_FACE_ID_ENROLL_FACE_NOT_ACCEPTED,
        TOBII_FACE_ID_ENROLL_INTERNAL_ERROR,
        TOBII_FACE_ID_ENROLL_RESULT_SUCCESS = TOBII_FACE_ID_ENROLL_OK,
        TOBII_FACE_ID_ENROLL_RESULT_PRESENCE_TIMEOUT = TOBII_FACE_ID_ENROLL_TIMEOUT,
        TOBII_FACE_ID_ENROLL_RESULT_PRESENCE_NO_FACE = TOBII_FACE_ID_ENROLL_NO_FACE,
        TOBII_FACE_ID_ENROLL_RESULT_FACE_NOT_ACCEPTED = TOBII_FACE_ID_ENROLL_FACE_NOT_ACCEPTED,
        TOBII_FACE_ID_ENROLL_RESULT_INTERNAL_ERROR = TOBII_FACE_ID_ENROLL_INTERNAL_ERROR,
        /// <summary>
        /// Set explicitly to INTERNAL_ERROR + 1, which is 5, so it is a new value rather than an
        /// alias. The three members after it continue at 6, 7 and 8.
        /// </summary>
        TOBII_FACE_ID_ENROLL_RESULT_ALREADY_ENROLLED = TOBII_FACE_ID_ENROLL_INTERNAL_ERROR + 1,
        TOBII_FACE_ID_ENROLL_RESULT_MULTIPLE_USERS_DETECTED,
        TOBII_FACE_ID_ENROLL_RESULT_UNABLE_TO_STORE_DATA,
        TOBII_FACE_ID_ENROLL_RESULT_NOT_ENOUGH_ENROLLMENTS
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_face_id_parameters_callback_t(ref tobii_face_id_parameters_t parameters,
        IntPtr user_data);

    /// <summary>
    /// A single uint, so it marshals as 4 bytes. It is also embedded by value inside
    /// tobii_face_id_state_t after the status.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_face_id_parameters_t
    {
        public uint user_id;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_face_id_state_callback_t(ref tobii_face_id_state_t state, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_face_id_state_t
    {
        public tobii_face_id_status_t status;
        public tobii_face_id_parameters_t parameters;
    }

    /// <summary>
    /// UNKNOWN is 0 through USER_NEW_ENROLLMENT_NEEDED at 4. STATUS_UNKNOWN and STATUS_VALID are
    /// aliases for 0 and 1.
    /// </summary>
    public enum tobii_face_id_status_t
    {
        TOBII_FACE_ID_UNKNOWN,
        TOBII_FACE_ID_RECOGNIZED,
        TOBII_FACE_ID_NOT_RECOGNIZED,
        TOBII_FACE_ID_USER_NOT_ENROLLED,
        TOBII_FACE_ID_USER_NEW_ENROLLMENT_NEEDED,
        TOBII_FACE_ID_STATUS_UNKNOWN = TOBII_FACE_ID_UNKNOWN,
        TOBII_FACE_ID_STATUS_VALID = TOBII_FACE_ID_RECOGNIZED,
        /// <summary>
        /// This is 4 + 1 = 5, a new value rather than an alias, and the two members after it follow
        /// as 6 and 7.
        /// </summary>
        TOBII_FACE_ID_STATUS_NOT_CALIBRATED = TOBII_FACE_ID_USER_NEW_ENROLLMENT_NEEDED + 1,
        TOBII_FACE_ID_STATUS_NOT_HOMOGENEOUS_CALIBRATION,
        TOBII_FACE_ID_STATUS_DISABLED_FOR_USER
    }

    /// <summary>
    /// face_type arrives as an ANSI string by default, like url in tobii_device_url_receiver_t.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_face_type_receiver_t(string face_type,
        IntPtr user_data);

    /// <summary>
    /// A validity field followed by a normalised position. This is one entry of the 200-element
    /// array in tobii_facial_landmarks_3d_t.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_facial_landmark_3d_t
    {
        public tobii_validity_t validity;
        public TobiiVector3 position_normalised_xyz;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_facial_landmarks_3d_callback_t(ref tobii_facial_landmarks_3d_t facial_landmarks_3d,
        IntPtr user_data);

    /// <summary>
    /// Holds a defined flag, the group id, and start_index and length as plain ints. Forty of these
    /// are held inline in tobii_facial_landmarks_definition_t.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_facial_landmarks_3d_group_t
    {
        public tobii_state_bool_t is_defined;
        public tobii_facial_landmarks_groups_t group;
        public int start_index;
        public int length;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_facial_landmarks_3d_t
    {
        public Int64 timestamp_tracker_us;
        public Int64 timestamp_system_us;
        public TobiiVector3 origin_position_mm_xyz;
        public TobiiVector3 coordinate_system_rotation;
        /// <summary>
        /// The attribute applies to landmarks despite the blank line in between, giving a fixed
        /// 200-entry inline array. The validity field after it therefore sits past all 200 entries.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]

        public tobii_facial_landmark_3d_t[] landmarks;

        public tobii_validity_t validity;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_facial_landmarks_definition_t
    {
        
        public int version;
        /// <summary>
        /// Holds 40 group slots inline, and they are followed by defined_landmarks, which has the
        /// same 200-slot count as landmarks in tobii_facial_landmarks_3d_t.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public tobii_facial_landmarks_3d_group_t[] groups;
        /// <summary>
        /// Like the attribute on landmarks above, this applies to defined_landmarks across the
        /// blank line.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]

        public tobii_state_bool_t[] defined_landmarks;

    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_facial_landmarks_group_receiver_t(ref tobii_facial_landmarks_definition_t groups, IntPtr user_data);

    /// <summary>
    /// Right eye is 0, left eye 1, left eyebrow 2, right eyebrow 3, mouth 4 and jaw 5. Each GROUPS_
    /// name is an alias with the same value. The eye pair starts with right while the eyebrow pair
    /// starts with left.
    /// </summary>
    public enum tobii_facial_landmarks_groups_t
    {
            TOBII_FACIAL_LANDMARKS_GROUP_EYE_RIGHT,
            TOBII_FACIAL_LANDMARKS_GROUP_EYE_LEFT,
            TOBII_FACIAL_LANDMARKS_GROUP_EYEBROW_LEFT,
            TOBII_FACIAL_LANDMARKS_GROUP_EYEBROW_RIGHT,
            TOBII_FACIAL_LANDMARKS_GROUP_MOUTH,
            TOBII_FACIAL_LANDMARKS_GROUP_JAW,
            TOBII_FACIAL_LANDMARKS_GROUPS_RIGHT_EYE = TOBII_FACIAL_LANDMARKS_GROUP_EYE_RIGHT,
            TOBII_FACIAL_LANDMARKS_GROUPS_LEFT_EYE = TOBII_FACIAL_LANDMARKS_GROUP_EYE_LEFT,
            TOBII_FACIAL_LANDMARKS_GROUPS_LEFT_EYEBROW = TOBII_FACIAL_LANDMARKS_GROUP_EYEBROW_LEFT,
            TOBII_FACIAL_LANDMARKS_GROUPS_RIGHT_EYEBROW = TOBII_FACIAL_LANDMARKS_GROUP_EYEBROW_RIGHT,
            TOBII_FACIAL_LANDMARKS_GROUPS_MOUTH = TOBII_FACIAL_LANDMARKS_GROUP_MOUTH,
            TOBII_FACIAL_LANDMARKS_GROUPS_JAW = TOBII_FACIAL_LANDMARKS_GROUP_JAW

    }

    /// <summary>
    /// The values run 0 through 4 by position, from BLOCKED to INTERNAL.
    /// </summary>
    public enum tobii_feature_group_t
    {
        TOBII_FEATURE_GROUP_BLOCKED,
        TOBII_FEATURE_GROUP_CONSUMER,
        TOBII_FEATURE_GROUP_CONFIG,
        TOBII_FEATURE_GROUP_PROFESSIONAL,
        TOBII_FEATURE_GROUP_INTERNAL
    }

    /// <summary>
    /// NOT_PRESENT is 0 and PRESENT is 1. In tobii_gaze_raw_t, a flag of this type sits directly
    /// before each optional value.
    /// </summary>
    public enum tobii_field_presence_t
    {
        TOBII_FIELD_NOT_PRESENT,
        TOBII_FIELD_PRESENT
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_gaze_data_callback_t(ref tobii_gaze_data_t gaze_data, IntPtr user_data);

    /// <summary>
    /// Each vector follows its own validity field, and pupil_validity is paired with
    /// pupil_diameter_mm in the same way, so native field order alternates flag and value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_gaze_data_eye_t
    {
        public tobii_validity_t gaze_origin_validity;
        public TobiiVector3 gaze_origin_from_eye_tracker_mm_xyz;
        public tobii_validity_t eye_position_validity;
        public TobiiVector3 eye_position_in_track_box_normalized_xyz;
        public tobii_validity_t gaze_point_validity;
        public TobiiVector3 gaze_point_from_eye_tracker_mm_xyz;
        public TobiiVector2 gaze_point_on_display_normalized_xy;
        public tobii_validity_t eyeball_center_validity;
        public TobiiVector3 eyeball_center_from_eye_tracker_mm_xyz;

        public tobii_validity_t pupil_validity;
        public float pupil_diameter_mm;
    }

    /// <summary>
    /// Both eyes are embedded by value after the two timestamps, so the whole sample is one
    /// contiguous block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_gaze_data_t
    {
        public Int64 timestamp_tracker_us;
        public Int64 timestamp_system_us;
        public tobii_gaze_data_eye_t left;
        public tobii_gaze_data_eye_t right;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_gaze_origin_callback_t(ref tobii_gaze_origin_t gaze_origin, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_gaze_origin_t
    {
        public Int64 timestamp_us;
        public tobii_validity_t left_validity;
        public TobiiVector3 left;
        public tobii_validity_t right_validity;
        public TobiiVector3 right;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_gaze_point_callback_t(ref tobii_gaze_point_t gaze_point, IntPtr user_data);

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_gaze_point_t
    {
        public Int64 timestamp_us;
        public tobii_validity_t validity;
        public TobiiVector2 position;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_gaze_raw_callback_t(ref tobii_gaze_raw_t gaze_data, IntPtr user_data);

    /// <summary>
    /// Unlike the other samples, validity here is held in plain uint fields rather than
    /// tobii_validity_t.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_gaze_raw_t
    {
        public Int64 timestamp_tracker_us;
        public TobiiVector3 left_gaze_origin_from_eye_tracker_mm;
        public TobiiVector3 left_eye_position_in_track_box_normalized;
        public TobiiVector3 left_gaze_point_from_eye_tracker_mm;
        public TobiiVector2 left_gaze_point_on_display_normalized;
        public float left_pupil_diameter_mm;
        public uint left_eye_validity;
        public TobiiVector3 right_gaze_origin_from_eye_tracker_mm;
        public TobiiVector3 right_eye_position_in_track_box_normalized;
        public TobiiVector3 right_gaze_point_from_eye_tracker_mm;
        public TobiiVector2 right_gaze_point_on_display_normalized;
        public float right_pupil_diameter_mm;
        public uint right_eye_validity;
        public TobiiVector2 combined_gaze_relative_position;
        public uint combined_gaze_validity;
        /// <summary>
        /// From here on, each optional value is preceded by a tobii_field_presence_t flag. The
        /// value's field is laid out and marshaled whether the flag is 0 or 1.
        /// </summary>
        public tobii_field_presence_t digital_input_status_present;
        public uint digital_input_status;
        public tobii_field_presence_t left_eye_confidence_present;
        public float left_eye_confidence;
        public tobii_field_presence_t right_eye_confidence_present;
        public float right_eye_confidence;
        public tobii_field_presence_t led_mode_present;
        public uint led_mode;
        public tobii_field_presence_t left_eye_openness_present;
        public float left_eye_openness;
        public tobii_field_presence_t right_eye_openness_present;
        public float right_eye_openness;
        public tobii_field_presence_t frame_counter_present;
        public uint frame_counter;
        public tobii_field_presence_t left_eye_detected_present;
        public uint left_eye_detected;
        public tobii_field_presence_t right_eye_detected_present;
        public uint right_eye_detected;
        public tobii_field_presence_t left_eyeball_center_present;
        public TobiiVector3 left_eyeball_center_from_eye_tracker_mm;
        public tobii_field_presence_t right_eyeball_center_present;
        public TobiiVector3 right_eyeball_center_from_eye_tracker_mm;
        /// <summary>
        /// The last four fields have no presence flag before them; each pairs an openness value
        /// with a uint validity instead.
        /// </summary>
        public float left_absolute_eye_openness_mm;
        public uint left_absolute_eye_openness_validity;
        public float right_absolute_eye_openness_mm;
        public uint right_absolute_eye_openness_validity;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_geometry_mounting_t
    {
        public int guides;
        public float width_mm;
        public float angle_deg;
        public TobiiVector3 external_offset_mm_xyz;
        public TobiiVector3 internal_offset_mm_xyz;
    }

    /// <summary>
    /// Four camera mappings and 40 LED mappings are held inline, and their count fields do not size
    /// the arrays. Each camera mapping holds 64 doubles of distortion parameters, so the camera
    /// part alone includes 4 × 512 = 2048 bytes of those.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_hardware_configuration_t
    {
        public int camera_mappings_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public tobii_camera_mapping_t[] camera_mappings;
        public int led_mappings_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public tobii_led_mapping_t[] led_mappings;
        public tobii_optical_setup_t optical_setup;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_head_pose_callback_t(ref tobii_head_pose_t head_pose, IntPtr user_data);

    /// <summary>
    /// Position has one validity field while rotation has one per axis, so the x, y and z rotations
    /// can each be valid on their own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_head_pose_t
    {
        public Int64 timestamp_us;
        public tobii_validity_t position_validity;
        public TobiiVector3 position_xyz;
        public tobii_validity_t rotation_x_validity;
        public tobii_validity_t rotation_y_validity;
        public tobii_validity_t rotation_z_validity;
        public TobiiVector3 rotation_xyz;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_head_position_callback_t(
        ref tobii_low_frequency_head_position_t data,
        IntPtr user_data);

    /// <summary>
    /// This is the callback type that tobii_low_frequency_head_rotation_subscribe takes, receiving
    /// the sample by reference.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_head_rotation_callback_t(ref tobii_low_frequency_head_rotation_t data,
        IntPtr user_data);

    /// <summary>
    /// Unlike the other callbacks, it takes no user_data, so any context must come from the
    /// delegate's own target object. illumination_mode marshals as ANSI by default.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_illumination_mode_receiver_t(string illumination_mode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void tobii_image_collection_callback_t(ref tobii_image_collection_t data, IntPtr user_data);

    /// <summary>
    /// Up to 10 region groups and 64 LED configurations are held inline; roi_count and led_count
    /// are separate ints that do not change the marshaled array lengths. data_size and data carry
    /// the image buffer as raw pointer-sized values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_image_collection_t
    {
        public Int64 timestamp_tracker_us;
        public Int64 timestamp_system_us;
        public uint bits_per_pixel;
        public uint frame_format;
        public uint frame_number;
        public uint color_info;
        public uint encryption_type;
        public uint system_type;
        public int roi_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public tobii_region_group_t[] roi_list;
        public uint little_endian;
        public uint x_skip;
        public uint y_skip;
        public uint x_bin;
        public uint y_bin;
        public int led_count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public tobii_led_config_t[] led_config_list;
        public IntPtr data_size;
        public IntPtr data;
    }

    /// <summary>
    /// The camera index is a uint, followed by six ints for position, size, stride and offset, in
    /// native order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_image_region_t
    {
        public uint camera;
        public int left;
        public int top;
        public int width;
        public int height;
        public int stride;
        public int offset;

    }

    /// <summary>
    /// Members run from EYEBALL_CENTER at 0 to FACIAL_LANDMARKS at 12 by position.
    /// SECONDARY_CAMERA_LISTENER is an alias for CAMERA_LISTENER (10) and SECONDARY_CAMERA is an
    /// alias for REMOTE_CAMERA (11).
    /// </summary>
    public enum tobii_internal_capability_t
    {
        TOBII_INTERNAL_CAPABILITY_EYEBALL_CENTER,
        TOBII_INTERNAL_CAPABILITY_DIAGNOSTIC_IMAGES_RETRIEVE,
        TOBII_INTERNAL_CAPABILITY_REMOTE_WAKE,
        TOBII_INTERNAL_CAPABILITY_POWER_SAVE,
        TOBII_INTERNAL_CAPABILITY_FACE_ID,
        TOBII_INTERNAL_CAPABILITY_LOGS_RETRIEVE,
        TOBII_INTERNAL_CAPABILITY_PRESENCE,
        TOBII_INTERNAL_CAPABILITY_FAULTS,
        TOBII_INTERNAL_CAPABILITY_WARNINGS,
        TOBII_INTERNAL_CAPABILITY_AMBIENT_LIGHT_LEVEL,
        TOBII_INTERNAL_CAPABILITY_CAMERA_LISTENER,
        TOBII_INTERNAL_CAPABILITY_REMOTE_CAMERA,
        TOBII_INTERNAL_CAPABILITY_FACIAL_LANDMARKS,
        TOBII_INTERNAL_CAPABILITY_SECONDARY_CAMERA_LISTENER = TOBII_INTERNAL_CAPABILITY_CAMERA_LISTENER,
        TOBII_INTERNAL_CAPABILITY_SECONDARY_CAMERA = TOBII_INTERNAL_CAPABILITY_REMOTE_CAMERA
    }

}
