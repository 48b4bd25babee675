using System;
using Briteza.Common.Logging;
using Tobii.EyeX.Config;

namespace Briteza.EyeTracking.Core.Utils.Tetc
{
    /// <summary>
    /// Reaches the eye-tracking core's configuration store through its configuration library.
    /// </summary>
    public sealed class TetcHost : ITetcHost
    {
        private const string ClassId = nameof(TetcHost);

        private readonly ILog _log;
        private readonly ConfigurationProvider _configurationProvider = new ConfigurationProvider();

        public TetcHost(ILog log)
        {
            _log = log;
        }

        public string GetCurrentUserProfileName() => _configurationProvider.GetCurrentUserProfile();

        public void StoreCalibrationData(string userProfileName, Uri eyeTrackerUri, string timestamp, int numberOfCalibrationPoints, byte[] calibrationData)
        {
            _log.DebugCallerData(ClassId, $"UserProfile='{userProfileName}', EyeTracker='{eyeTrackerUri}', Points={numberOfCalibrationPoints}");
            _configurationProvider.SetCalibration(eyeTrackerUri, userProfileName, new UserCalibrationData(timestamp, numberOfCalibrationPoints, calibrationData));
        }

        public void Dispose() => _configurationProvider.Dispose();
    }
}
