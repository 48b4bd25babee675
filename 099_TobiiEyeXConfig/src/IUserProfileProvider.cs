using System.Collections.Generic;

namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Manage user profiles and calibration data
    /// </summary>
    public interface IUserProfileProvider
    {
        /// <summary>
        /// Get all user profiles.
        /// </summary>
        /// <returns>All user profiles.</returns>
        IEnumerable<string> GetUserProfiles();

        /// <summary>
        /// Create a new user profile.
        /// </summary>
        /// <param name="userProfile">The name of the user profile. Name may not contain any of the
        /// characters: / \ : * ? " &lt; &gt; |</param>
        void CreateUserProfile(string userProfile);

        /// <summary>
        /// Delete a user profile.
        /// </summary>
        /// <param name="userProfile">The name of the user profile.</param>
        void DeleteUserProfile(string userProfile);

        /// <summary>
        /// Rename a user profile.
        /// </summary>
        /// <param name="oldUserProfile">The current name of the user profile to be renamed.</param>
        /// <param name="newUserProfile">The new name.</param>
        void RenameUserProfile(string oldUserProfile, string newUserProfile);

        /// <summary>
        /// Gets the user profile to use when contacting the eye tracking system in the Tobii Gaze Point Service.
        /// </summary>
        /// <returns>The current user profile. The current user profile name may not contain any of the
        /// characters: / \ : * ? " &lt; &gt; |</returns>
        string GetCurrentUserProfile();

        /// <summary>
        /// Sets the user profile to use when contacting the eye tracking system in the Tobii Gaze Point Service.
        /// </summary>
        /// <param name="userProfile">The user profile</param>
        void SetCurrentUserProfile(string userProfile);

        /// <summary>
        /// Determines whether the user profile name is valid. Names may not contain any of the
        /// characters: / \ : * ? " &lt; &gt; |
        /// </summary>
        /// <param name="profileName">The name of the profile to be validated.</param>
        /// <returns>The name of the profile as it has been normalized by the platform. Null if the name
        /// was invalid.</returns>
        string ValidateUserProfileName(string profileName);

        /// <summary>
        /// Gets tracked eyes for the current user profile.
        /// </summary>
        /// <param name="userProfile">Which user profile to get the settings for.</param>
        /// <returns>The eyes being tracked</returns>
        TrackedEyes GetTrackedEye(string userProfile);

        /// <summary>
        /// Sets tracked eyes for the current user profile.
        /// </summary>
        /// <param name="userProfile">Which user profile to be stored for.</param>
        /// <param name="trackedEyes">Which eye to be tracked.</param>
        void SetTrackedEye(string userProfile, TrackedEyes trackedEyes);

        /// <summary>
        /// Gets the stored user calibration.
        /// This is the standard way of getting the users calibration.
        /// It will look for and obtain stored calibration using the UIT on the first connected eye tracker.
        /// </summary>
        /// <param name="userProfile">User profile for which to get the calibration. The current user profile name may not contain any of the
        /// characters: / \ : * ? " &lt; &gt; |</param>
        /// <returns>The user calibration.</returns>
        UserCalibrationData GetCalibration(System.Uri url, string userProfile);

        /// <summary>
        /// Gets the user calibration for the suppplied display
        /// </summary>
        /// <param name="uri">Eye tracker URI</param>
        /// <param name="monitorId">The ID for the display to get calibration for</param>
        /// <param name="userProfile">The user profile name. Names may not contain any of the characters: / \ : * ? " &lt; &gt; |</param>
        /// <returns>
        ///  Calibration data structure in case of valid calibration,
        ///  null in case no calibration is available.
        /// </returns>
        UserCalibrationData GetCalibration(System.Uri uri, PhysicalMonitorInstanceId monitorId, string userProfile);

        /// <summary>
        /// Set calibration
        /// </summary>
        void SetCalibration(System.Uri url, string userProfile, UserCalibrationData userCalibrationData);

        /// <summary>
        /// Delete calibration
        /// </summary>
        void DeleteCalibration(System.Uri url, string userProfile);
    }
}
