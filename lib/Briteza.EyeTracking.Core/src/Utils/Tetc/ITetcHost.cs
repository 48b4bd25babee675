using System;

namespace Briteza.EyeTracking.Core.Utils.Tetc
{
    /// <summary>
    /// The eye-tracking core's configuration store (TETC): its user profiles and their calibrations.
    /// </summary>
    public interface ITetcHost : IDisposable
    {
        /// <summary>The name of the user profile the eye-tracking core uses now.</summary>
        string GetCurrentUserProfileName();

        /// <summary>Stores calibration data for a user profile and an eye tracker.</summary>
        void StoreCalibrationData(string userProfileName, Uri eyeTrackerUri, string timestamp, int numberOfCalibrationPoints, byte[] calibrationData);
    }
}
