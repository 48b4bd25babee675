using System;
using System.Runtime.InteropServices;

using Tobii.EyeX.Common.Marshalling;

namespace Tobii.EyeX.Config.Internal
{
    /// <summary>
    /// Holds the P/Invoke declarations for the native configuration library; every entry point is
    /// Cdecl and returns DataTypes.TetConfigStatus unless it is declared otherwise. String
    /// parameters go through the custom Utf8Marshaler, so the native side receives UTF-8 bytes, not
    /// UTF-16. CharSet.Unicode and the best-fit settings therefore only affect parameters without
    /// that marshaler. Parameters typed IntPtr are caller-allocated native buffers, sized as each
    /// summary asks, and the caller must free them after the call. Delegates passed for callbacks
    /// must stay referenced from managed code for as long as the native side may still call them,
    /// or the garbage collector can reclaim them.
    /// </summary>
    internal class NativeMethods
    {
        #region Definitions

        /// <summary>
        /// Every DllImport in this class names this constant, so changing it retargets all of them
        /// at once. The library is located and loaded on the first call to any of these methods,
        /// not when the class loads. A missing file therefore surfaces as DllNotFoundException at
        /// that first call.
        /// </summary>
        private const string TetConfigDll = "TetConfig.dll";

        #endregion Definitions

        #region Methods

        /// <summary>
        /// Store the name of the current user profile
        /// </summary>
        /// <param name="userProfile">Current user profile</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR,
        /// TET_CONFIG_ERROR_GENERAL_ERROR, 
        /// TET_CONFIG_ERROR_TRACKER_INACCESSIBLE 
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_current_user_profile", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_current_user_profile([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile);

        /// <summary>
        /// Retrieve the name of the current user profile.
        /// </summary>
        /// <param name="userProfile">Receives the name of the user profile. Should point to a caller-allocated buffer that is at least the size of the byte count,
        ///                           provided in bufferByteCapacity, or can be NULL if you want to find out the required bufferByteCapacity.</param>
        /// <param name="capacity">Capacity of the buffer, in bytes. Must be 4 or greater.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_INSUFFICIENT_BUFFER_CAPACITY or
        /// TET_CONFIG_ERROR_INTERNAL or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_current_user_profile", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_current_user_profile(
            System.IntPtr userProfile,
            uint capacity);

        /// <summary>
        /// Validate a user profile name.
        /// </summary>
        /// <param name="userProfile">Name to validate.</param>
        /// <param name="invalidCharacters">Receives zero or more characters that are valid file name characters,
        ///                                 but not valid when included in a user profile name. Should point to a
        ///                                 TET_CONFIG_MAX_USER_PROFILE_INVALID_CHARACTERS + 1 character buffer,
        ///                                 or can be NULL if you are not interested in finding out the invalid characters.</param>
        /// <returns>Mask with bit 0 set if user profile name is too long, bit 1 set if user profile name uses any whitespace,
        ///          bit 2 set if user profile name is either ".", "CON", "PRN", "AUX", NUL", "COM1"
        ///          .. "COM9", "LPT1"... "LPT9", bit 3 set if user profile contains one or more invalid characters,
        ///          bit 4 set if user profile name is not Unicode (in ASCII range 32-127, so no controls, structural
        ///          characters or characters not readily displayable as characters), or bit 5 set if user profile is
        ///          NULL or empty.
        ///          0 if user profile is valid.</returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_validate_user_profile_name" , CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_validate_user_profile_name(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            System.IntPtr invalidCharacters);

        /// <summary>
        /// Retrieve stored URL of default eye tracker, for which a user profile exists.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of the stored default eye tracker or default eye tracker that is displayed in control panel.
        ///                             Should point to a caller-allocated buffer that is at least the size of the byte count, provided in bufferByteCapacity,
        ///                             or can be NULL if you can determine the required string size by calling this method with a NULL value for eyeTrackerUrl and a capacity of 0.</param>
        /// <param name="capacity">Capacity of the buffer, in bytes. Must be 4 or greater.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_INSUFFICIENT_BUFFER_CAPACITY or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_default_eye_tracker", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_default_eye_tracker(IntPtr eyeTrackerUrl, uint capacity);

        /// <summary>
        /// Store the URL of a default eye tracker, for which a user profile exists.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of the default eye tracker.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_default_eye_tracker", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_default_eye_tracker(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl);

        /// <summary>
        /// Retrieve concatenated stored monitor IDs, for which a user profile and eye tracker mapping exists (if any).
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to retrieve data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceId">The receives EDID and serial number of one monitor for which a user profile and mapping has been stored.
        ///                               Should point to a caller-allocated buffer that is at least TET_CONFIG_MAX_DEVICE_ID_BYTE_COUNT + 1 bytes.</param>
        /// <param name="capacity">Should point to a caller variable holding the number of strings that fits in the monitor device IDs buffer, can be 0 to
        ///                        discover how many monitors with stored data, when monitor device IDs is NULL.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_INSUFFICIENT_BUFFER_CAPACITY or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_monitor", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_monitor(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            IntPtr monitorDeviceId,
            uint capacity);

        /// <summary>
        /// Retrieve the on-screen boundaries of a monitor. If monitorDeviceInstanceId is NULL the boundary for the main monitor will be returned.
        /// </summary>
        /// <param name="monitorDeviceInstanceId">One of the strings retrieved with tet_config_get_monitor_device_instance_id (must not be prefixed with \\?\display#), or NULL.</param>
        /// <param name="left">Receives the pixel coordinate of the left-most pixel of the monitor. May be NULL if you are not interested in this data.</param>
        /// <param name="top">Receives the pixel coordinate of the top-most pixel of the monitor. May be NULL if you are not interested in this data.</param>
        /// <param name="right">Receives the pixel coordinate five pixels to the right of the pixel at right-most coordinate of the monitor.
        ///                     The extent in pixels is then found by the difference (right - left). May be NULL.</param>
        /// <param name="bottom">Receives the pixel coordinate five pixels below the pixel at the bottom-most coordinate of the monitor.
        ///                      The extent in pixels is then found by the difference (bottom - top). May be NULL.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_screen_bounds_pixels", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_screen_bounds_pixels(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            out int left,
            out int top,
            out int right,
            out int bottom);

        /// <summary>
        /// Retrieve stored (static or standard) eye tracker config. Static eye tracker config has precedence over standard eye tracker config if both exist.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to retrieve data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which data was previously stored.</param>
        /// <param name="monitorResolutionWidth">Receives the width of the monitor video mode resolution for which data was stored.</param>
        /// <param name="monitorResolutionHeight">Receives the height of the monitor video mode resolution for which data was stored.</param>
        /// <param name="ulx">Receives upper left corner X for stored static stack data.</param>
        /// <param name="uly">Receives upper left corner Y for stored static stack data.</param>
        /// <param name="ulz">Receives upper left corner Z for stored static stack data.</param>
        /// <param name="urx">Receives upper right corner X for stored static stack data.</param>
        /// <param name="ury">Receives upper right corner Y for stored static stack data.</param>
        /// <param name="urz">Receives upper right corner Z for stored static stack data.</param>
        /// <param name="llx">Receives lower left corner X for stored static stack data.</param>
        /// <param name="lly">Receives lower left corner Y for stored static stack data.</param>
        /// <param name="llz">Receives lower left corner Z for stored static stack data.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_x_config", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_x_config(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            uint monitorResolutionWidth,
            uint monitorResolutionHeight,
            out double ulx,
            out double uly,
            out double ulz,
            out double urx,
            out double ury,
            out double urz,
            out double llx,
            out double lly,
            out double llz);

        /// <summary>
        /// Store the static eye tracker config calibration - mirror stats and calibration - in the current user profile for an eye tracker and monitor.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to store data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID retrieved with tet_config_get_monitor_device_instance_id.</param>
        /// <param name="monitorResolutionWidth">The width of the monitor video mode resolution corresponding to the monitor and the data stored.</param>
        /// <param name="monitorResolutionHeight">The height of the monitor video mode resolution corresponding to the monitor and the data stored.</param>
        /// <param name="ulx">The X position of  upper left corner for static stack data.</param>
        /// <param name="uly">The Y position of  upper left corner for static stack data.</param>
        /// <param name="ulz">The Z position of  upper left corner for static stack data.</param>
        /// <param name="urx">The X position of  upper right corner for static stack data.</param>
        /// <param name="ury">The Y position of  upper right corner for static stack data.</param>
        /// <param name="urz">The Z position of  upper right corner for static stack data.</param>
        /// <param name="llx">The X position of  lower left corner for static stack data.</param>
        /// <param name="lly">The Y position of  lower left corner for static stack data.</param>
        /// <param name="llz">The Z position of  lower left corner for static stack data.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_TRACKER_INACCESSIBLE or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_static_mapping", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_static_mapping(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            uint monitorResolutionWidth,
            uint monitorResolutionHeight,
            double ulx,
            double uly,
            double ulz,
            double urx,
            double ury,
            double urz,
            double llx,
            double lly,
            double llz);

        /// <summary>
        /// Store the standard eye tracker config calibration - mirror stats and calibration - in the current user profile for an eye tracker and monitor.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to store data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID retrieved with tet_config_get_monitor_device_instance_id.</param>
        /// <param name="monitorResolutionWidth">The width of the monitor video mode resolution corresponding to the monitor and the data stored.</param>
        /// <param name="monitorResolutionHeight">The height of the monitor video mode resolution corresponding to the monitor and the data stored.</param>
        /// <param name="leftLineRelativePosition">The position of the left line in the panel in normalized range between 0.0 (left) and 1.0 (right).</param>
        /// <param name="rightLineRelativePosition">The position of the right line in the panel in normalized range between 0.0 (left) and 1.0 (right).</param>
        /// <param name="ulx">The viewport space corner X-coordinate of the upper left point center point.</param>
        /// <param name="uly">The viewport space corner Y-coordinate of the upper left point of the center point.</param>
        /// <param name="ulz">The viewport space corner Z-coordinate of the upper left point of the center point.</param>
        /// <param name="urx">The viewport space corner X-coordinate of the upper right point of the center point.</param>
        /// <param name="ury">The viewport space corner Y-coordinate of the upper right point of the center point.</param>
        /// <param name="urz">The viewport space corner Z-coordinate of the upper right point of the center point.</param>
        /// <param name="llx">The viewport space corner X-coordinate of the lower left point of the center point.</param>
        /// <param name="lly">The viewport space corner Y-coordinate of the lower left point of the center point.</param>
        /// <param name="llz">The viewport space corner Z-coordinate of the lower left point of the center point.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_TRACKER_INACCESSIBLE or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_standard_mapping", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_standard_mapping(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            uint monitorResolutionWidth,
            uint monitorResolutionHeight,
            double leftLineRelativePosition,
            double rightLineRelativePosition,
            double ulx,
            double uly,
            double ulz,
            double urx,
            double ury,
            double urz,
            double llx,
            double lly,
            double llz);

        /// <summary>
        /// Store a monitor ID as having been attached to and seen by an eye tracker.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to store data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceId">A monitor ID that has been found to be attached to and seen by the eye tracker, or NULL or an empty string if it is unknown
        ///                               whether a monitor is attached and seen by the eye tracker, or if it is known that no such monitor exists.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_monitor", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_monitor(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceId);

        /// <summary>
        /// Store tracked eyes.
        /// </summary>
        /// <param name="userProfile">The name of an existing user profile (if NULL - default user profile).</param>
        /// <param name="trackedEye">The which eyes were tracked during the calibration</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_tracked_eyes", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_tracked_eyes(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            DataTypes.TetConfigTrackedEye trackedEye);

        /// <summary>
        /// Retrieve stored tracked eyes.
        /// </summary>
        /// <param name="userProfile">The name of an existing user profile (if NULL - default user profile).</param>
        /// <param name="trackedEye">Receives the which eye were tracked during the calibration.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_tracked_eyes", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_tracked_eyes(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            out DataTypes.TetConfigTrackedEye trackedEye);

        /// <summary>
        /// Retrieve a stored calibration.
        /// </summary>
        /// <param name="userProfile">The name of an existing user profile (if NULL - default user profile).</param>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to retrieve the calibration for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which a calibration exists, or NULL if you want to retrieve a calibration that was stored without information about a monitor.</param>
        /// <param name="timestamp">The time at which the calibration was performed. Should be a pointer to a caller-allocated buffer that is TET_CONFIG_TIMESTAMP_BYTE_COUNT + 1
        ///                         characters long. Can be NULL, in which case the behavior is undefined.</param>
        /// <param name="cap">The capacity of the data buffer, in bytes.</param>
        /// <param name="numCalibrationPoints">Receives the number of calibration points in the calibration - good to know if you intend to ask the calibration for a per-point report.
        ///                                    Can be NULL, in which case the behavior is undefined.</param>
        /// <param name="ignore1">Reserved for future expansion. Can (and should!) be NULL, in which case the behavior is undefined.</param>
        /// <param name="ignore2">Reserved for future expansion. Can (and should!) be NULL, in which case the behavior is undefined.</param>
        /// <param name="data">The buffer that will receive the stored calibration data as a binary blob.</param>
        /// <param name="dataSize">A pointer to a variable that this method sets to the size in bytes of the stored calibration data.
        ///                        Can be NULL if the caller wants to find out the required buffer size before calling the method with a non-NULL value for data.</param>
        /// <param name="actualDataSize">Null</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// TET_CONFIG_ERROR_INSUFFICIENT_BUFFER_CAPACITY
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_calibration", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_calibration(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            IntPtr timestamp,
            int cap,
            out int numCalibrationPoints,
            out int ignore1,
            out int ignore2,
            byte[] data,
            int dataSize,
            out int actualDataSize);

        /// <summary>
        /// Delete a stored calibration.
        /// </summary>
        /// <param name="userProfile">The name of an existing user profile (if NULL - default user profile).</param>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to delete the calibration for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which a calibration exists, or NULL if you want to delete a calibration that was stored without information about a monitor.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_delete_calibration", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_delete_calibration(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId);

        /// <summary>
        /// Get the size in bytes of the calibration data stored in the current user profile.
        /// </summary>
        /// <param name="userProfile">The name of an existing user profile (if NULL - default user profile).</param>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to retrieve the calibration data size for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which a calibration exists, or NULL if you want to get the data size of the calibration that was stored without information about a monitor.</param>
        /// <param name="dataSize">Receives the size in bytes required for the binary blob for the stored calibration data, combined with timestamp and number of calibration points.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_calibration_data_size", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_calibration_data_size(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            out int dataSize);

        /// <summary>
        /// Store a calibration.
        /// </summary>
        /// <param name="userProfile">The name of an existing user profile (if NULL - default user profile).</param>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to store the calibration for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which a calibration was performed, or NULL if you want to store the calibration without information about a monitor (strongly discouraged).</param>
        /// <param name="timestamp">The current time, as delivered by tet_config_get_timestamp.</param>
        /// <param name="numCalibrationPoints">The number of calibration points in the calibration data.</param>
        /// <param name="data">The calibration data.</param>
        /// <param name="dataSize">The size of the calibration data, in bytes.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_calibration", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_calibration(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string userProfile,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string timestamp,
            int numCalibrationPoints,
            IntPtr data,
            int dataSize);

        /// <summary>
        /// Get the name of a display device.
        /// </summary>
        /// <param name="monitorId">A monitor ID (the ordinal of the monitor used in the Screen Resolution dialog, starting at 1).</param>
        /// <param name="deviceId">Receives a device ID for internal use when calling tet_config_get_monitor_device_name. Should point to a caller-allocated buffer that is at least TET_CONFIG_MAX_DISPLAY_DEVICE_NAME + 1 bytes.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_display_device_name", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_display_device_name(uint monitorId, System.IntPtr deviceId);

        /// <summary>
        /// Get the name of a monitor device attached to a display device.
        /// </summary>
        /// <param name="displayDeviceName">A string returned previously by tet_config_get_display_device_name.</param>
        /// <param name="index">The zero-based ordinal number of the monitor device attached to the display device, starting at >= 0.</param>
        /// <param name="monitorDeviceName">Receives the monitor device name. Should point to a caller-allocated buffer that is at least TET_CONFIG_MAX_MONITOR_DEVICE_NAME + 1 bytes.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_monitor_device_name", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_monitor_device_name(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string displayDeviceName,
            uint index,
            IntPtr monitorDeviceName);

        /// <summary>
        /// Get the instance ID of a monitor device attached to a display device. Instance IDs are unprefixed, i.e. \\?\display# is stripped from the ID.
        /// </summary>
        /// <param name="monitorDeviceName">A monitor device name returned previously by tet_config_get_monitor_device_name.</param>
        /// <param name="monitorDeviceInstanceID">Receives the instance ID of the monitor device. Should point to a caller-allocated buffer that is at least TET_CONFIG_MAX_DEVICE_INSTANCE_ID + 1 bytes.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_monitor_device_instance_id", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_monitor_device_instance_id(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceName,
            System.IntPtr monitorDeviceInstanceID);

        /// <summary>
        /// Get the monitor device name of the monitor that contains an eye tracker with a given serial number.
        /// </summary>
        /// <param name="serial">The serial number of an eye tracker.</param>
        /// <param name="monitorDeviceInstanceId">Receives a the monitor device name found if successful. Should point to a caller-allocated buffer that is at least TET_CONFIG_MAX_DEVICE_INSTANCE_ID + 1 bytes.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_monitor_that_contains_tracker", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_monitor_that_contains_tracker(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string serial,
            System.IntPtr monitorDeviceInstanceId);

        /// <summary>
        /// Checks if the Hawk Display Adapter is connected.
        /// </summary>
        /// <param name="removable">Receives the removability information. Set to >0 if the monitor is removable.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_is_hawk_monitor_connected", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_is_hawk_monitor_connected(out bool removable);

        /// <summary>
        /// Checks if a monitor device is removable.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor device instance ID of a monitor device.</param>
        /// <param name="removable">Receives the removability information. Set to >0 if the monitor is removable.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_is_monitor_device_removable" ,CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_is_monitor_device_removable(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorInstanceId,
            out bool removable);

        /// <summary>
        /// Get the physical size of a monitor.
        /// </summary>
        /// <param name="monitorDeviceInstanceId">The monitor device instance ID of a monitor device.</param>
        /// <param name="width">Receives the physical width of the monitor. Width is 0 and height is 1 if unknown.</param>
        /// <param name="height">Receives the physical height of the monitor. Width is 1 and height is 0 if unknown.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern DataTypes.TetConfigStatus tet_config_get_monitor_physical_size(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            out uint width,
            out uint height);

        /// <summary>
        /// Register a callback to be executed when a setting in the configuration has been changed.
        /// </summary>
        /// <param name="callback">The callback to invoke when configuration settings are changed. NULL to unregister an existing callback.</param>
        /// <param name="userData">Caller-supplied value that will be passed to the callback.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tet_config_register_settings_changed_listener(CallbackTypes.SettingsChangedCallback callback, IntPtr userData);

        /// <summary>
        /// Enumerates user profiles by invoking the callback from native code during the call. The
        /// delegate must remain alive until the call returns; pass a field or keep a local
        /// reference rather than an inline lambda that nothing else holds. The returned status
        /// tells whether enumeration succeeded, independent of what the callback did.
        /// </summary>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_enumerate_user_profiles", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_enumerate_user_profiles(CallbackTypes.EnumerateUserProfilesCallback callback);

        /// <summary>
        /// Renames a user profile; both the current and the new name are marshaled as UTF-8 through
        /// the same custom marshaler. Run a new name through tet_config_validate_user_profile_name
        /// first if the caller needs to know why it would be rejected, because this call reports
        /// only a status.
        /// </summary>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_rename_user_profile", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_rename_user_profile(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string name,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string newName);

        /// <summary>
        /// Set or remove a logging callback.
        /// </summary>
        /// <param name="callback">A function to be invoked when events are logged, or NULL to clear the current logging callback.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_set_logging", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern void tet_config_set_logging(CallbackTypes.LogCallback callback);

        /// <summary>
        /// Checks stored profile data for an eye tracker and monitor at a given video mode. Width
        /// and height are passed by value as unsigned pixel counts and should match the resolution
        /// the data was stored for, as with the store_*_mapping calls above.
        /// </summary>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_validate_user_profile", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_validate_user_profile(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            uint width,
            uint height);

        /// <summary>
        /// Launch the default control panel. Setup/calibration can be done from there.
        /// </summary>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// TET_CONFIG_ERROR_TRACKER_CALIBRATION_INCOMPATIBLE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_launch_control_panel", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_launch_control_panel();

        /// <summary>
        /// Reads the black-bars flag into an unsigned integer written by the native side; the out
        /// value is only meaningful when the returned status indicates success.
        /// </summary>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_black_bars_active", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_black_bars_active(
            out uint active);

        /// <summary>
        /// Writes the black-bars flag read by tet_config_get_black_bars_active; the value is passed
        /// by value as an unsigned integer, so use the same encoding the getter returns.
        /// </summary>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_set_black_bars_active", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_set_black_bars_active(uint active);

        /// <summary>
        /// Launch the control panel with command line args.
        /// </summary>
        /// <param name="args">Command line arguments to launch the control panel with.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// TET_CONFIG_ERROR_TRACKER_CALIBRATION_INCOMPATIBLE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_launch_control_panel_with_args", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_launch_control_panel_with_args(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string args);       
        
        /// <summary>
        /// Launch calibration and waits for it to exit
        /// Compared with tet_config_launch_control_panel(), this function launches on top of everything, including direct-X fullscreen applications
        /// </summary>
        /// <param name="args">Command line arguments to launch the calibration with.</param>
        /// <param name="exitCode">The exit code of the calibration process</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// TET_CONFIG_ERROR_TRACKER_CALIBRATION_INCOMPATIBLE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_launch_calibration", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_launch_calibration(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string args,
            out uint exitCode);

        /// <summary>
        /// Create a user profile.
        /// </summary>
        /// <param name="name">Name of the user profile to create; can be non-existent or NULL.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_create_user_profile", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_create_user_profile(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string name);

        /// <summary>
        /// Delete a user profile.
        /// </summary>
        /// <param name="name">Name of the user profile to delete.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_USER_PROFILE_READ_ONLY
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_delete_user_profile", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_delete_user_profile(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string name);

        /// <summary>
        /// Test whether a user profile exists.
        /// </summary>
        /// <param name="name">The name of a user profile.</param>
        /// <param name="exists">Receives the result of the check. Non-zero if the user profile exists; zero otherwise.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_user_profile_exists", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_user_profile_exists(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string name,
            out uint exists);

        /// <summary>
        /// Retrieve stored monitor mapping (rotation) for an eye tracker and monitor.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to retrieve data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which data was previously stored.</param>
        /// <param name="leftLineRelativePosition">a pointer to a variable that this function sets to the computed relative position for the left suggested stimuli point.</param>
        /// <param name="rightLineRelativePosition">a pointer to a variable that this function sets to the computed relative position for the right suggested stimuli point.</param>
        /// <param name="nativeAspectRatioWidth">a pointer to a variable that this function sets to the computed aspect ratio of the monitor (width in values 4 or 16 -- unknown to Tobii EyeX is indicated by 0 and 0).</param>
        /// <param name="nativeAspectRatioHeight">a pointer to a variable that this function sets to the computed aspect ratio of the monitor (height in values 3 or 9 -- unknown to Tobii EyeX is indicated by 0 and 0)</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_monitor_mapping", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_monitor_mapping(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            out double leftLineRelativePosition,
            out double rightLineRelativePosition,
            out uint nativeAspectRatioWidth,
            out uint nativeAspectRatioHeight);

        /// <summary>
        /// Retrieve stored monitor mapping (rotation) for an eye tracker and monitor.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to retrieve data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorDeviceInstanceId">A monitor ID for which data was previously stored.</param>
        /// <param name="nativeAspectRatioWidth">a pointer to a variable that this function sets to the computed aspect ratio of the monitor (width in values 4 or 16 -- unknown to Tobii EyeX is indicated by 0 and 0).</param>
        /// <param name="nativeAspectRatioHeight">a pointer to a variable that this function sets to the computed aspect ratio of the monitor (height in values 3 or 9 -- unknown to Tobii EyeX is indicated by 0 and 0)</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_basic_monitor_mapping", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_basic_monitor_mapping(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceId,
            out uint nativeAspectRatioWidth,
            out uint nativeAspectRatioHeight);
        

        /// <summary>
        /// Store mounting settings for monitor mount attachment.
        /// </summary>
        /// <param name="eyeTrackerUrl">The URL of an eye tracker, or NULL if you want to store data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorMounting">Mounting. [tet_config_eye_tracker_mounting].</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_store_eye_tracker_mounting", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_store_eye_tracker_mounting(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerUrl,
            DataTypes.TetConfigEyeTrackerMounting monitorMounting);

        /// <summary>
        /// Get stored mounting setting.
        /// </summary>
        /// <param name="eyeTrackerurl">The URL of an eye tracker, or NULL if you want to retrieve data for the default eye tracker in the current user profile.</param>
        /// <param name="monitorMounting">Receives the current mounting for the selected (default is empty). [tet_config_eye_tracker_mounting].</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_SIZE_QUERY_FOR_UNSTORED_DATA or
        /// TET_CONFIG_ERROR_NO_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_SUCH_USER_PROFILE or
        /// TET_CONFIG_ERROR_NO_ASSOCIATED_EYE_TRACKER or
        /// TET_CONFIG_ERROR_NO_STORED_DATA or
        /// TET_CONFIG_ERROR_NO_DEFAULT_EYE_TRACKER
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_stored_eye_tracker_mounting", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_stored_eye_tracker_mounting(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string eyeTrackerurl,
            out DataTypes.TetConfigEyeTrackerMounting monitorMounting);


        /// <summary>
        /// Get the native resolution of a monitor.
        /// </summary>
        /// <param name="monitorDeviceInstanceID">The monitor device instance ID of a monitor device (stripped of any \\?\display# prefix).</param>
        /// <param name="width">Receives the width of the video mode that has the highest pixel count. Set to 0 if it cannot be determined.</param>
        /// <param name="height">Receives the height of the video mode that has the highest pixel count. Set to 0 if it cannot be determined.</param>
        /// <returns>
        /// TET_CONFIG_ERROR_NO_ERROR or
        /// TET_CONFIG_ERROR_GENERAL_ERROR or
        /// TET_CONFIG_ERROR_NO_SUCH_DEVICE
        /// </returns>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_get_monitor_native_resolution", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_get_monitor_native_resolution(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceID,
            out uint width,
            out uint height);

        /// <summary>
        /// Find the video mode that has the highest pixel count (16:10 has precedence over 16:9 has precedence over 4:3).
        /// </summary>
        /// <param name="monitorDeviceInstanceID">The monitor device instance ID of a monitor device (stripped of any \\?\display# prefix).</param>
        /// <param name="aspectRatio">The aspect ratio width:height whose native resolution should be found.</param>
        /// <param name="epsilon">The epsilon to use when comparing aspect ratios.</param>
        /// <param name="width">Receives the width of the video mode that has the highest pixel count. Set to 0 if it cannot be determined.</param>
        /// <param name="height">Receives the height of the video mode that has the highest pixel count. Set to 0 if it cannot be determined.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_find_video_mode_matching_aspect_ratio", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_find_video_mode_matching_aspect_ratio(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceID,
            double aspectRatio,
            double epsilon,
            out uint width,
            out uint height);

        /// <summary>
        /// Mirror the EDID associated with the monitor.
        /// </summary>
        /// <param name="monitorDeviceInstanceID">The monitor device instance ID of a monitor device (stripped of any \\?\display# prefix).</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_mirror_edid_data_for_hid_support", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_mirror_edid_data_for_hid_support(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common")] string monitorDeviceInstanceID);

        /// <summary>
        /// Mirror the Monitor Rotation setting in the registry.
        /// </summary>
        /// <param name="rotation">Rotation value. Must be 1, 2, 3 or 4.</param>
        [DllImport(TetConfigDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "tet_config_mirror_monitor_rotation_for_hid_support", CharSet = CharSet.Unicode, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern DataTypes.TetConfigStatus tet_config_mirror_monitor_rotation_for_hid_support(int rotation);
        #endregion Methods
    }
}
