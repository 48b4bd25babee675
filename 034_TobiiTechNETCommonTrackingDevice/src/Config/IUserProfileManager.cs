/*
 * Manages named user profiles by string: listing, creating, deleting, renaming, choosing the
 * current one and validating names. It also stores per-profile tracked-eye settings and
 * calibration data keyed by tracker Uri. Calibration can be read with or without a monitor id, but
 * SetCalibration always needs one and DeleteCalibration takes none.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.TrackingDevice.TetConfig;

using Tobii.EyeX.Config;

namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{
    public interface IUserProfileManager
    {
        IEnumerable<string> GetUserProfiles();
        void CreateUserProfile(string userProfile);
        void DeleteUserProfile(string userProfile);
        void RenameUserProfile(string oldUserProfile, string newUserProfile);
        string GetCurrentUserProfile();
        void SetCurrentUserProfile(string userProfile);
        UserProfileValidationResult ValidateUserProfileName(string profileName);
        TrackedEyes GetTrackedEye(string userProfile);
        void SetTrackedEye(string userProfile, TrackedEyes trackedEyes);
        /// <summary>
        /// This overload has no monitor id; the next overload also keys the lookup by
        /// PhysicalMonitorInstanceId.
        /// </summary>
        UserCalibrationData GetCalibration(Uri url, string userProfile);
        UserCalibrationData GetCalibration(Uri uri, PhysicalMonitorInstanceId monitorId, string userProfile);
        void SetCalibration(Uri url, string userProfile, PhysicalMonitorInstanceId monitorId, UserCalibrationData userCalibrationData);
        void DeleteCalibration(Uri url, string userProfile);
    }
}
