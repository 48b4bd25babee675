using System.Threading.Tasks;
using Tobii.Configuration.Common.EyeTrackerConnection;

namespace Tobii.Configuration.Calibration
{
    /// <summary>
    ///     Wraps the ConfigurationManager API to provide specific operations required by the ConfigurationModel.
    /// </summary>
    public interface ICalibrationDataStorage
    {
        /// <summary>
        ///     Create a new user profile in the storage
        /// </summary>
        /// <param name="profileName">name of the profile to be created</param>
        Task<bool> TryCreateNewProfile(string profileName);

        /// <summary>
        ///     Sets the calibration data for a given profile on a specific device. The profile becomes the current profile.
        /// </summary>
        /// <param name="eyeTrackerUrl">Url identifying the device for which calibration data may be set</param>
        /// <param name="profileName">Name of the profile. Note, the profile must already exist; see <see cref="TryCreateNewProfile"/></param>
        /// <param name="numberOfCalibrationPoints">number of calibration points</param>
        /// <param name="value">The calibration data from the calibration procedure</param>
        Task<bool> TrySetCalibrationData(EyeTrackerUrl eyeTrackerUrl, string profileName, int numberOfCalibrationPoints, byte[] value);
    }
}
