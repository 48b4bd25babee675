using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Marshalling;

namespace Tobii.EyeX.Config.Internal
{
    /// <summary>
    /// Wraps the native configuration library: turns status codes into exceptions and copies
    /// zero-terminated UTF-8 strings out of fixed-size byte buffers.
    /// </summary>
    internal static class NativeMethodsWrapper
    {
        /// <summary>
        /// Size in bytes of every string buffer handed to native code; strings longer than this
        /// cannot come back whole.
        /// </summary>
        private const uint StringBufferSize = 256;

        /// <summary>
        /// Get / Set the default eye tracker URI
        /// </summary>
        public static Uri DefaultEyeTrackerUri
        {
            get
            {
                byte[] trackerUrlBuffer = new byte[StringBufferSize];
                unsafe
                {
                    // The buffer is pinned so the garbage collector cannot move it while native
                    // code writes into it.
                    fixed (byte* trackerUrlPointer = trackerUrlBuffer)
                    {
                        string eyeTrackerUri = ThrowOnErrorOrReturnValue(
                            NativeMethods.tet_config_get_stored_default_eye_tracker((IntPtr) trackerUrlPointer,
                                (uint) trackerUrlBuffer.Length),
                            () => Encoding.UTF8.GetString(trackerUrlBuffer,
                                0, MarshalingHelper.GetZeroTerminatedLength(trackerUrlBuffer)));

                        // An unset value gives null from ThrowOnErrorOrReturnValue, and an empty
                        // stored string is treated the same way, so callers see null rather than a
                        // parse failure.
                        if (!string.IsNullOrEmpty(eyeTrackerUri))
                        {
                            return new Uri(eyeTrackerUri);
                        }

                        return null;
                    }
                }
            }
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException(
                        "A value must be provided in order to set eye tracker uri.");
                }

                // OriginalString is stored, not the canonical form, so the text the caller gave is
                // kept as written.
                ThrowOnError(NativeMethods.tet_config_store_default_eye_tracker(value.OriginalString));
            }
        }

        /// <summary>
        /// Get / Set the user profile to use when talking to lower level layers.
        /// </summary>
        public static string CurrentUserProfile
        {
            get
            {
                byte[] userProfileBuffer = new byte[StringBufferSize];
                unsafe
                {
                    fixed (byte* userProfilePointer = userProfileBuffer)
                    {
                        // When the profile is not set this returns null, not an empty string.
                        return ThrowOnErrorOrReturnValue(
                            NativeMethods.tet_config_get_stored_current_user_profile((IntPtr)userProfilePointer,
                                (uint)userProfileBuffer.Length),
                            () => Encoding.UTF8.GetString(userProfileBuffer,
                                0, MarshalingHelper.GetZeroTerminatedLength(userProfileBuffer)));
                    }
                }
            }
            set { ThrowOnError(NativeMethods.tet_config_store_current_user_profile(value)); }
        }

        /// <summary>
        /// Determines whether the user profile name is valid. Names may not contain any of the
        /// characters: / \ : * ? " &lt; &gt; |
        /// </summary>
        /// <param name="profileName">The name of the profile to be validated.</param>
        /// <returns>The name of the profile as it has been normalized by the platform. Null if the name
        /// was invalid.</returns>
        public static string ValidateUserProfileName(string profileName)
        {
            // Null or empty names are reported as invalid without calling native code.
            if (string.IsNullOrEmpty(profileName))
            {
                return null;
            }

            byte[] normalizedProfileName = new byte[StringBufferSize];
            unsafe
            {
                fixed (byte* normalizedProfileNamePointer = normalizedProfileName)
                {
                    // Any status other than Success, including ValueNotSet, is treated as an
                    // invalid name and gives null.
                    if ((NativeMethods.tet_config_validate_user_profile_name(
                        profileName, (IntPtr) normalizedProfileNamePointer)) == DataTypes.TetConfigStatus.Success)
                    {
                        return Encoding.UTF8.GetString(normalizedProfileName,
                            0, MarshalingHelper.GetZeroTerminatedLength(normalizedProfileName));
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets all user profiles stored on the computer.
        /// </summary>
        /// <returns>All user profiles.</returns>
        public static IEnumerable<string> GetUserProfiles()
        {
            List<string> userProfiles = new List<string>();

            // The native side calls List.Add once per profile; duplicates are kept as reported.
            ThrowOnError(NativeMethods.tet_config_enumerate_user_profiles(userProfiles.Add));

            return userProfiles;
        }

        /// <summary>
        /// Gets the stored monitor instance id that the specified eye tracker it attached to.
        /// </summary>
        /// <param name="eyeTrackerUri">The URI of the eye tracker.</param>
        /// <returns>The monitor's instance id or null if the eye tracker isn't attached to any monitor</returns>
        public static PhysicalMonitorInstanceId GetMonitorInstanceId(Uri eyeTrackerUri)
        {
            if (eyeTrackerUri == null)
            {
                throw new ArgumentNullException(nameof(eyeTrackerUri));
            }

            byte[] monitorInstanceIdBuffer = new byte[StringBufferSize];
            unsafe
            {
                fixed (byte* monitorInstanceIdPointer = monitorInstanceIdBuffer)
                {
                    // ValueNotSet gives null here, and an empty string is mapped to null below, so
                    // both mean the tracker has no stored monitor.
                    string monitorInstanceId = ThrowOnErrorOrReturnValue(
                        NativeMethods.tet_config_get_stored_monitor(eyeTrackerUri.OriginalString,
                            (IntPtr)monitorInstanceIdPointer, (uint)monitorInstanceIdBuffer.Length),
                        () => Encoding.UTF8.GetString(monitorInstanceIdBuffer,
                            0, MarshalingHelper.GetZeroTerminatedLength(monitorInstanceIdBuffer)));

                    if (!string.IsNullOrEmpty(monitorInstanceId))
                    {
                        return new PhysicalMonitorInstanceId(monitorInstanceId);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Sets the monitor instance id that the specified eye tracker it attached to.
        /// </summary>
        /// <param name="eyeTrackerUri">The URI of the eye tracker.</param>
        /// <param name="monitorInstanceId">The monitor's instance id that is connected to the eye tracker.</param>
        public static void SetMonitorInstanceId(Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            ThrowOnError(NativeMethods.tet_config_store_monitor(eyeTrackerUri.OriginalString, monitorInstanceId.InstanceId));
        }

        /// <summary>
        /// Gets the stored configuration of tracked eyes for the specified user profile.
        /// </summary>
        /// <returns>The eyes being tracked</returns>
        public static TrackedEyes? GetTrackedEyes(string userProfile)
        {
            DataTypes.TetConfigTrackedEye trackedEye;
            DataTypes.TetConfigStatus status = NativeMethods.tet_config_get_stored_tracked_eyes(userProfile, out trackedEye);

            // ValueNotSet is checked before ThrowOnError so an unset value gives null instead of
            // an exception.
            if (status == DataTypes.TetConfigStatus.ValueNotSet)
            {
                return null;
            }

            ThrowOnError(status);

            // TrackedEyes? is returned so "not configured" can be told apart from TrackBothEyes,
            // the first enum value.
            return Conversions.TetConfigTrackedEyeToTrackedEye(trackedEye);
        }

        /// <summary>
        /// Stores the configuration of which eyes to track if user is wearing glasses for instance.
        /// </summary>
        /// <param name="userProfile">Which user profile to be stored for.</param>
        /// <param name="trackedEye">Which eye to be tracked.</param>
        public static void SetTrackedEyes(string userProfile, TrackedEyes trackedEye)
        {
            ThrowOnError(NativeMethods.tet_config_store_tracked_eyes(userProfile,
                Conversions.TrackedEyeToTetConfigTrackedEye(trackedEye)));
        }

        /// <summary>
        /// Gets the stored eye tracker mounting.
        /// </summary>
        /// <returns>Eye tracker mounting.</returns>
        /// <param name="eyeTrackerUri">Eye tracker whose eye tracker mounting you want to get.</param>
        public static EyeTrackerIntegrationType GetEyeTrackerMounting(Uri eyeTrackerUri)
        {
            DataTypes.TetConfigEyeTrackerMounting eyeTrackerMounting;
            DataTypes.TetConfigStatus status = NativeMethods.tet_config_get_stored_eye_tracker_mounting(eyeTrackerUri.OriginalString, out eyeTrackerMounting);

            // An unset mounting is reported as Unknown instead of throwing.
            if (status == DataTypes.TetConfigStatus.ValueNotSet)
            {
                return EyeTrackerIntegrationType.Unknown;
            }

            ThrowOnError(status);
            return Conversions.ToEyeTrackerMounting(eyeTrackerMounting);
        }

        /// <summary>
        /// Stores the eye tracker mounting.
        /// </summary>
        /// <param name="eyeTrackerUri">Which eye tracker the integration type is about.</param>
        /// <param name="integrationType">The integration type.</param>
        public static void SetEyeTrackerMounting(Uri eyeTrackerUri, EyeTrackerIntegrationType integrationType)
        {
            ThrowOnError(NativeMethods.tet_config_store_eye_tracker_mounting(
                eyeTrackerUri.OriginalString, Conversions.ToTetConfigEyeTrackerMounting(integrationType)));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static Rectangle GetScreenBoundsPixels(PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (monitorInstanceId == null)
            {
                throw new ArgumentNullException(nameof(monitorInstanceId));
            }

            int screenLeft;
            int screenTop;
            int screenRight;
            int screenBottom;

            // Native code returns edges, turned here into origin plus size; for example left 100,
            // top 0, right 1380, bottom 1024 gives a 1280 by 1024 rectangle at (100, 0).
            return ThrowOnErrorOrReturnValue(
                NativeMethods.tet_config_get_screen_bounds_pixels(
                    monitorInstanceId.InstanceId,
                    out screenLeft,
                    out screenTop,
                    out screenRight,
                    out screenBottom),
                () => new Rectangle(screenLeft, screenTop, screenRight - screenLeft, screenBottom - screenTop));
        }

        /// <summary>
        /// Gets the stored monitor mapping corresponding to the supplied monitor instance id.
        /// </summary>
        /// <param name="eyeTrackerUri">Which eye tracker the monitor mapping should be retreived for.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        /// <returns>Monitor mapping.</returns>
        public static StandardMonitorMapping GetMonitorMapping(Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            double screenWidth;
            double screenHeight;
            uint widthInPixels;
            uint heightInPixels;

            ThrowOnError(NativeMethods.tet_config_get_stored_monitor_mapping(
                eyeTrackerUri.OriginalString,
                monitorInstanceId.InstanceId,
                out screenWidth,
                out screenHeight,
                out widthInPixels,
                out heightInPixels));

            return new StandardMonitorMapping(eyeTrackerUri, monitorInstanceId, screenWidth, screenHeight, widthInPixels, heightInPixels);
        }

        /// <summary>
        /// Gets the stored monitor mapping corresponding to the supplied monitor instance id.
        /// </summary>
        /// <param name="eyeTrackerUri">Which eye tracker the monitor mapping should be retreived for.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        /// <returns>Monitor mapping.</returns>
        public static BaseMonitorMapping GetBaseMonitorMapping(Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            uint widthInPixels;
            uint heightInPixels;

            ThrowOnError(NativeMethods.tet_config_get_stored_basic_monitor_mapping(
                eyeTrackerUri.OriginalString,
                monitorInstanceId.InstanceId,
                out widthInPixels,
                out heightInPixels));

            return new BaseMonitorMapping(eyeTrackerUri, monitorInstanceId, widthInPixels, heightInPixels);
        }

        /// <summary>
        /// Gets the stored user calibration.
        /// </summary>
        /// <returns>The user calibration.</returns>
        /// <param name="userProfile">The user profile.</param>
        /// <param name="eyeTrackerUrl">Eye tracker URL.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        public static UserCalibrationData GetCalibration(
            string userProfile, Uri eyeTrackerUrl, PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (eyeTrackerUrl == null) throw new ArgumentNullException(nameof(eyeTrackerUrl));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            unsafe
            {
                byte[] timestampBuffer = new byte[StringBufferSize];
                fixed (byte* timestampPointer = timestampBuffer)
                {
                    // The size is asked for first so the data buffer can be allocated at its exact
                    // length; 0, which ValueNotSet also gives, means no calibration, and null is
                    // returned.
                    int size = GetStoredCalibrationDataSize(userProfile, eyeTrackerUrl.OriginalString, monitorInstanceId);
                    if (size == 0)
                    {
                        return null;
                    }

                    byte[] incoming = new byte[size];

                    int noOfCalibPoints;
                    int width;
                    int height;

                    // The timestamp goes into the pinned buffer while the calibration bytes go
                    // into the managed array incoming.
                    return ThrowOnErrorOrReturnValue(
                        NativeMethods.tet_config_get_stored_calibration(
                            userProfile, eyeTrackerUrl.OriginalString, monitorInstanceId.InstanceId,
                            (IntPtr)timestampPointer, timestampBuffer.Length,
                            out noOfCalibPoints, out width, out height, incoming, size, out int _),
                        () => new UserCalibrationData(
                                Encoding.UTF8.GetString(timestampBuffer, 0, MarshalingHelper.GetZeroTerminatedLength(timestampBuffer)),
                                noOfCalibPoints, incoming));
                }
            }
        }

        /// <summary>
        /// Stores the user calibration.
        /// </summary>
        /// <param name="userProfile">User profile.</param>
        /// <param name="eyeTrackerUri">Eye tracker URI.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        /// <param name="userCalibrationData">User calibration data.</param>
        public static void SetCalibration(string userProfile, Uri eyeTrackerUri,
            PhysicalMonitorInstanceId monitorInstanceId, UserCalibrationData userCalibrationData)
        {
            // Byte count is element size times element count; an empty Data array throws here when
            // Data[0] is read.
            int dataSize = Marshal.SizeOf(userCalibrationData.Data[0]) * userCalibrationData.Data.Length;
            IntPtr dataAsIntptr = Marshal.AllocHGlobal(dataSize);

            Marshal.Copy(userCalibrationData.Data, 0, dataAsIntptr,
                userCalibrationData.Data.Length);

            DataTypes.TetConfigStatus result = NativeMethods.tet_config_store_calibration(
                userProfile, eyeTrackerUri.OriginalString, monitorInstanceId.InstanceId,
                userCalibrationData.Timestamp, userCalibrationData.NumberOfCalibrationPoints,
                dataAsIntptr, dataSize);

            // The unmanaged block is freed before the status is checked, so a failed store still
            // releases it.
            Marshal.FreeHGlobal(dataAsIntptr);
            ThrowOnError(result);
        }

        /// <summary>
        /// Deletes the calibration.
        /// </summary>
        /// <param name="userProfile">The user profile</param>
        /// <param name="eyeTrackerUri">Eye tracker URI.</param>
        /// <param name="monitorInstanceId">Monitor id.</param>
        public static void DeleteCalibration(string userProfile, Uri eyeTrackerUri,
            PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            ThrowOnError(
                NativeMethods.tet_config_delete_calibration(userProfile, eyeTrackerUri.OriginalString, monitorInstanceId.InstanceId));
        }

        /// <summary>
        /// Get the number of calibrated points.
        /// </summary>
        /// <returns>The number of calibration points. An exception is thrown if calibration does not exist.</returns>
        /// <param name="userProfile">User profile.</param>
        /// <param name="eyeTrackerUri">Eye tracker URL.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        public static int GetNoOfCalibrationPoints(string userProfile, Uri eyeTrackerUri,
            PhysicalMonitorInstanceId monitorInstanceId)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            int noOfCalibPoints;
            int width;
            int height;

            // Null buffers with zero lengths fetch only the point count and leave the data out.
            return ThrowOnErrorOrReturnValue(
                NativeMethods.tet_config_get_stored_calibration(userProfile,
                    eyeTrackerUri.OriginalString, monitorInstanceId.InstanceId,
                    IntPtr.Zero, 0, out noOfCalibPoints, out width, out height, null, 0, out int _),
                () => noOfCalibPoints);
        }

        /// <summary>
        /// Get the monitor display area, which is the area the eye tracker covers.
        /// </summary>
        /// <param name="eyeTrackerUri">The eye tracker id.</param>
        /// <param name="monitorInstanceId">The monitor id.</param>
        /// <param name="monitorResolutionWidth">Display resolution width the display area was captured for.</param>
        /// <param name="monitorResolutionHeight">Display resolution height the display area was captured for.</param>
        /// <returns>The monitor display area.</returns>
        public static Parallelogram3 GetDisplayArea(Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorInstanceId,
            uint monitorResolutionWidth, uint monitorResolutionHeight)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            double upperLeftX;
            double upperLeftY;
            double upperLeftZ;

            double upperRightX;
            double upperRightY;
            double upperRightZ;

            double lowerLeftX;
            double lowerLeftY;
            double lowerLeftZ;

            // The three corners come back as nine separate doubles and are put back together into
            // Vector3 values in the same upper-left, upper-right, lower-left order.
            return ThrowOnErrorOrReturnValue(
                NativeMethods.tet_config_get_stored_x_config(
                    eyeTrackerUri.OriginalString,
                    monitorInstanceId.InstanceId,
                    monitorResolutionWidth,
                    monitorResolutionHeight,
                    out upperLeftX, out upperLeftY, out upperLeftZ,
                    out upperRightX, out upperRightY, out upperRightZ,
                    out lowerLeftX, out lowerLeftY, out lowerLeftZ),
                () => new Parallelogram3(
                    new Vector3(upperLeftX, upperLeftY, upperLeftZ),
                    new Vector3(upperRightX, upperRightY, upperRightZ),
                    new Vector3(lowerLeftX, lowerLeftY, lowerLeftZ)));
        }

        /// <summary>
        /// Stores static mapping i.e. configure the monitor without the calibration procedure.
        /// </summary>
        /// <param name="eyeTrackerUri">Eye tracker URI.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        /// <param name="monitorResolutionWidth">Monitor resolution width.</param>
        /// <param name="monitorResolutionHeight">Monitor resolution height.</param>
        /// <param name="displayArea">Display area.</param>
        public static void StoreStaticMapping(Uri eyeTrackerUri, PhysicalMonitorInstanceId monitorInstanceId,
            uint monitorResolutionWidth, uint monitorResolutionHeight, Parallelogram3 displayArea)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            // Corners are passed in the same top-left, top-right, bottom-left order that
            // GetDisplayArea reads them.
            ThrowOnError(NativeMethods.tet_config_store_static_mapping(
                eyeTrackerUri.OriginalString, monitorInstanceId.InstanceId, monitorResolutionWidth, monitorResolutionHeight,
                displayArea.TopLeft.X, displayArea.TopLeft.Y, displayArea.TopLeft.Z,
                displayArea.TopRight.X, displayArea.TopRight.Y, displayArea.TopRight.Z,
                displayArea.BottomLeft.X, displayArea.BottomLeft.Y, displayArea.BottomLeft.Z)
            );
        }

        /// <summary>
        /// Create a new user profile.
        /// </summary>
        /// <param name="name">The name of the user profile. Name may not contain any of the
        /// characters: / \ : * ? " &lt; &gt; |</param>
        public static void CreateUserProfile(string name)
        {
            ThrowOnError(NativeMethods.tet_config_create_user_profile(name));
        }

        /// <summary>
        /// Delete a user profile.
        /// </summary>
        /// <param name="name">The name of the user profile.</param>
        public static void DeleteUserProfile(string name)
        {
            ThrowOnError(NativeMethods.tet_config_delete_user_profile(name));
        }

        /// <summary>
        /// Rename a user profile.
        /// </summary>
        /// <param name="oldName">The current name of the user profile to be renamed.</param>
        /// <param name="newName">The new name.</param>
        public static void RenameUserProfile(string oldName, string newName)
        {
            ThrowOnError(NativeMethods.tet_config_rename_user_profile(oldName, newName));
        }

        /// <summary>
        /// Checks if a user profile with the specified name exists.
        /// </summary>
        /// <param name="name">Case insensitive profile name.</param>
        /// <returns>True if a user profile with the specified name exists. True/False</returns>
        public static bool UserProfileExists(string name)
        {
            uint exists;
            ThrowOnError(NativeMethods.tet_config_user_profile_exists(name, out exists));
            // Native code returns a uint; any nonzero value counts as true.
            return exists != 0;
        }

        /// <summary>
        /// Validate the user profile corresponding to given monitor instance id and eye tracker URL.
        /// </summary>
        /// <param name="eyeTrackerUri">Eye tracker URI.</param>
        /// <param name="monitorInstanceId">Monitor instance id.</param>
        /// <param name="monitorResolutionWidth">Monitor resolution width.</param>
        /// <param name="monitorResolutionHeight">Monitor resolution height.</param>
        /// <returns>Result of the validation</returns>
        public static ConfigurationStatus ValidateUserProfile(Uri eyeTrackerUri,
                                                              PhysicalMonitorInstanceId monitorInstanceId,
                                                              uint monitorResolutionWidth, uint monitorResolutionHeight)
        {
            if (eyeTrackerUri == null) throw new ArgumentNullException(nameof(eyeTrackerUri));
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));
            return Conversions.TetConfigStatusToConfigurationStatus(
                NativeMethods.tet_config_validate_user_profile(
                    eyeTrackerUri.OriginalString, monitorInstanceId.InstanceId,
                    monitorResolutionWidth, monitorResolutionHeight));
        }

        /// <summary>
        /// Starts the Tobii Experience control panel. 
        /// </summary>
        /// <exception cref="TobiiConfigurationException">An exception is thrown depending on internal reason.</exception>
        public static void LaunchControlPanel()
        {
            ThrowOnError(NativeMethods.tet_config_launch_control_panel());
        }

        /// <summary>
        /// Starts the Tobii Experience control panel with user selected arguments. 
        /// </summary>
        /// <exception cref="TobiiConfigurationException">An exception is thrown depending on internal reason.</exception>
        public static void LaunchControlPanel(string args)
        {
            ThrowOnError(NativeMethods.tet_config_launch_control_panel_with_args(args));
        }

        /// <summary>
        /// Launches the calibration application.
        /// </summary>
        /// <returns>The exit code of the calibration application.</returns>
        /// <param name="optionalArguments">Optional command-line arguments for the calibration application. If no extra arguments are to be used, specify an empty string or null.</param>
        public static int LaunchCalibration(string optionalArguments)
        {
            uint exitCode = 0;
            // A failed launch status is turned into an exception instead of an exit code.
            ThrowOnError(NativeMethods.tet_config_launch_calibration(optionalArguments, out exitCode));
            return (int)exitCode;
        }

        public static bool GetBlackBarsActive()
        {
            DataTypes.TetConfigStatus status = NativeMethods.tet_config_get_black_bars_active(out uint blackBarsActive);

            ThrowOnError(status);

            // Any nonzero native value means active.
            return blackBarsActive > 0;
        }

        public static void SetBlackBarsActive(bool active)
        {
            DataTypes.TetConfigStatus status = NativeMethods.tet_config_set_black_bars_active(active ? 1u : 0u);

            ThrowOnError(status);
        }

        /// <summary>
        /// Get the currently configured video mode for the specified monitor instance id.
        /// </summary>
        /// <param name="monitorInstanceId">Monitor instance id for which to get information.</param>
        /// <returns>The resolution of the video mode.</returns>
        public static Size GetMonitorNativeResolution(string monitorInstanceId)
        {
            if (monitorInstanceId == null) throw new ArgumentNullException(nameof(monitorInstanceId));

            uint monitorWidth;
            uint monitorHeight;
            return ThrowOnErrorOrReturnValue(
                NativeMethods.tet_config_get_monitor_native_resolution(monitorInstanceId, out monitorWidth, out monitorHeight),
                () => new Size(monitorWidth, monitorHeight));
        }

        public static bool FindVideoModeMatchingAspectRatio(string monitorInstanceId, double aspectRatio, double epsilon, out Size videoModeResolution)
        {
            // A null id gives false with an empty size instead of throwing.
            if (monitorInstanceId == null)
            {
                videoModeResolution = Size.Empty;
                return false;
            }

            DataTypes.TetConfigStatus status = NativeMethods.tet_config_find_video_mode_matching_aspect_ratio(monitorInstanceId, aspectRatio, epsilon, out uint width, out uint height);

            // Every non-Success status, including ValueNotSet, counts as "no matching mode".
            if (status != DataTypes.TetConfigStatus.Success)
            {
                videoModeResolution = Size.Empty;
                return false;
            }

            videoModeResolution = new Size((double)width, height);
            return true;
        }

        public static void RegisterSettingsChangedListener(CallbackTypes.SettingsChangedCallback settingsChangedCallback)
        {
            // Native code holds on to the delegate; the caller must keep it referenced so it is
            // not collected while still registered.
            NativeMethods.tet_config_register_settings_changed_listener(settingsChangedCallback, IntPtr.Zero);
        }

        public static void RegisterLogCallback(CallbackTypes.LogCallback logCallback)
        {
            NativeMethods.tet_config_set_logging(logCallback);
        }

        /// <summary>
        /// Gets stored calibration data size corresponding to the given user profile, tracker URL, and monitor instance id.
        /// </summary>
        /// <param name="userProfile">User profile</param>
        /// <param name="eyeTrackerUrl">Eye tracker URL</param>
        /// <param name="monitorInstanceId">Physical monitor instance id.</param>
        private static int GetStoredCalibrationDataSize(string userProfile, string eyeTrackerUrl, PhysicalMonitorInstanceId monitorInstanceId)
        {
            int dataSize;
            return ThrowOnErrorOrReturnValue(
                NativeMethods.tet_config_get_stored_calibration_data_size(
                    userProfile, eyeTrackerUrl, monitorInstanceId.InstanceId, out dataSize), () => dataSize);
        }

        [System.Diagnostics.DebuggerStepThrough]
        private static void ThrowOnError(DataTypes.TetConfigStatus errorCode)
        {
            // Bad-argument errors become a plain ArgumentException; all other failures carry the
            // converted status in TobiiConfigurationException.
            if (errorCode == DataTypes.TetConfigStatus.ErroneousInputArguments)
            {
                throw new ArgumentException();
            }

            if (errorCode != DataTypes.TetConfigStatus.Success)
            {
                throw new TobiiConfigurationException(Conversions.TetConfigStatusToConfigurationStatus(errorCode));
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private static T ThrowOnErrorOrReturnValue<T>(DataTypes.TetConfigStatus status, Func<T> evaluateValue)
        {
            // ValueNotSet is not an error here: the default of T is returned (null, 0 or an empty
            // struct) and evaluateValue never runs.
            if (status == DataTypes.TetConfigStatus.ValueNotSet)
            {
                return default(T);
            }

            ThrowOnError(status);

            return evaluateValue();
        }

        public static IEnumerable<string> GetDisplayDevices()
        {
            var displayDevices = new List<string>();
            uint count = 0;
            bool moreDevices;

            // Devices are asked for by index from 0 up until the first non-Success status; a gap
            // in the indices ends the list early.
            do
            {
                // A new buffer each round keeps bytes from a longer earlier name out of the next
                // one.
                byte[] deviceNameBuffer = new byte[StringBufferSize];

                unsafe
                {
                    fixed (byte* deviceNamePointer = deviceNameBuffer)
                    {
                        moreDevices = NativeMethods.tet_config_get_display_device_name(count, (IntPtr)deviceNamePointer) == DataTypes.TetConfigStatus.Success;
                        if (moreDevices)
                        {
                            displayDevices.Add(Encoding.UTF8.GetString(deviceNameBuffer, 0, MarshalingHelper.GetZeroTerminatedLength(deviceNameBuffer)));
                            count++;
                        }
                    }
                }
            }
            while (moreDevices);

            return displayDevices;
        }

        public static IEnumerable<string> GetMonitors(string displayDevice)
        {
            List<string> monitors = new List<string>();
            uint count = 0;
            bool moreMonitors;

            // Same index walk as GetDisplayDevices, limited to the given display device.
            do
            {
                byte[] monitorNameBuffer = new byte[StringBufferSize];

                unsafe
                {
                    fixed (byte* monitorNamePointer = monitorNameBuffer)
                    {
                        moreMonitors = NativeMethods.tet_config_get_monitor_device_name(displayDevice, count, (IntPtr)monitorNamePointer)
                                       == DataTypes.TetConfigStatus.Success;
                        if (moreMonitors)
                        {
                            monitors.Add(Encoding.UTF8.GetString(monitorNameBuffer, 0, MarshalingHelper.GetZeroTerminatedLength(monitorNameBuffer)));
                            count++;
                        }
                    }
                }
            }
            while (moreMonitors);

            return monitors;
        }

        public static bool MonitorIsRemovable(string monitorInstanceId)
        {
            // The native status is thrown away and reported as GeneralError.
            if (NativeMethods.tet_config_is_monitor_device_removable(monitorInstanceId, out bool result) != DataTypes.TetConfigStatus.Success)
            {
                ThrowOnError(DataTypes.TetConfigStatus.GeneralError);
            }

            return result;
        }

        public static PhysicalMonitorInstanceId GetMonitorByDeviceName(string monitorDeviceName)
        {
            byte[] outArgument = new byte[StringBufferSize];
            unsafe
            {
                fixed (byte* monitorDeviceInstanceIdPtr = outArgument)
                {
                    DataTypes.TetConfigStatus tetConfigStatus = NativeMethods.tet_config_get_monitor_device_instance_id(
                        monitorDeviceName, (IntPtr)monitorDeviceInstanceIdPtr);

                    if (tetConfigStatus == DataTypes.TetConfigStatus.Success)
                    {
                        return new PhysicalMonitorInstanceId(Encoding.UTF8.GetString(outArgument, 0, MarshalingHelper.GetZeroTerminatedLength(outArgument)));
                    }

                    // Reached only on failure; ValueNotSet falls through to null because
                    // ThrowOnError throws for anything but Success.
                    ThrowOnError(tetConfigStatus);
                }
            }

            return null;
        }

        public static PhysicalMonitorInstanceId GetMonitorThatContainsTracker(string serialNumber)
        {
            byte[] buffer = new byte[StringBufferSize];

            unsafe
            {
                fixed (byte* parameterPtr = buffer)
                {
                    DataTypes.TetConfigStatus tetConfigStatus = NativeMethods.tet_config_get_monitor_that_contains_tracker(
                        serialNumber, (IntPtr)parameterPtr);

                    if (tetConfigStatus == DataTypes.TetConfigStatus.Success)
                    {
                        int size = MarshalingHelper.GetZeroTerminatedLength(buffer);
                        // Success with an empty string means no monitor holds the tracker;
                        // ThrowOnError then passes Success through and null is returned.
                        if (size != 0)
                        {
                            return new PhysicalMonitorInstanceId(Encoding.UTF8.GetString(buffer, 0, size));
                        }
                    }

                    ThrowOnError(tetConfigStatus);
                }
            }

            return null;
        }

        public static bool IsHawkMonitorConnected()
        {
            if (NativeMethods.tet_config_is_hawk_monitor_connected(out bool connected) != DataTypes.TetConfigStatus.Success)
            {
                ThrowOnError(DataTypes.TetConfigStatus.GeneralError);
            }

            return connected;
        }

        public static bool MirrorEdidDataForHidSupport(PhysicalMonitorInstanceId physicalMonitorInstanceId)
        {
            DataTypes.TetConfigStatus status =
                NativeMethods.tet_config_mirror_edid_data_for_hid_support(physicalMonitorInstanceId.InstanceId);
            // Failure is returned as false instead of thrown.
            return status == DataTypes.TetConfigStatus.Success;
        }

        public static bool MirrorMonitorRotationForHidSupport(MonitorRotation rotation)
        {
            DataTypes.TetConfigStatus status =
                NativeMethods.tet_config_mirror_monitor_rotation_for_hid_support((int)rotation);
            // The enum is passed as its integer value, so IDENTITY is 1, not 0.
            return status == DataTypes.TetConfigStatus.Success;
        }
    }
}
