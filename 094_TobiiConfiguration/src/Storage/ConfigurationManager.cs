using System;
using System.Collections.Generic;
using Tobii.EyeX.Config;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.Config;
using Tobii.Tech.NETCommon.TrackingDevice.TetConfig;

namespace Tobii.Configuration.Storage
{
    /// <summary>
    /// The configuration store's profiles, calibrations and tracker settings.
    /// </summary>
    public sealed class ConfigurationManager : IConfigurationManager
    {
        private readonly ConfigurationProvider _configurationProvider;

        public ConfigurationManager(ConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public event EventHandler<PowerModeChangedEventArgs> PowerModeChanged
        {
            add { _configurationProvider.PowerModeChanged += value; }
            remove { _configurationProvider.PowerModeChanged -= value; }
        }

        public event EventHandler<SessionChangedEventArgs> SessionChanged
        {
            add { _configurationProvider.SessionChanged += value; }
            remove { _configurationProvider.SessionChanged -= value; }
        }

        public event EventHandler PreConfigurationChanged
        {
            add { _configurationProvider.PreConfigurationChanged += value; }
            remove { _configurationProvider.PreConfigurationChanged -= value; }
        }

        public event EventHandler ConfigurationChanged
        {
            add { _configurationProvider.ConfigurationChanged += value; }
            remove { _configurationProvider.ConfigurationChanged -= value; }
        }

        public event EventHandler<ConfigurationChangedErrorEventArgs> ConfigurationChangedError
        {
            add { _configurationProvider.ConfigurationChangedError += value; }
            remove { _configurationProvider.ConfigurationChangedError -= value; }
        }

        /// <summary>
        /// The store gives no read access to the mounting.
        /// </summary>
        public EyeTrackerIntegrationType GetEyeTrackerMounting(Uri uri) => throw new NotSupportedException();

        public void SetEyeTrackerMounting(Uri uri, EyeTrackerIntegrationType eyeTrackerIntegrationType) => _configurationProvider.SetEyeTrackerMounting(uri, eyeTrackerIntegrationType);

        public bool MirrorEdidDataForHidSupport(PhysicalMonitorInstanceId physicalMonitorInstanceId) => _configurationProvider.MirrorEdidDataForHidSupport(physicalMonitorInstanceId);

        public bool MirrorMonitorRotationForHidSupport(MonitorRotation rotation) => _configurationProvider.MirrorMonitorRotationForHidSupport(rotation);

        public Uri GetDefaultEyeTrackerUri() => _configurationProvider.GetDefaultEyeTrackerUri();

        public void SetDefaultEyeTrackerUri(Uri uri) => _configurationProvider.SetDefaultEyeTrackerUri(uri);

        public PhysicalMonitorInstanceId GetMonitorInstanceId(Uri uri) => _configurationProvider.GetMonitorInstanceId(uri);

        public void SetPhysicalMonitorInstanceId(Uri uri, PhysicalMonitorInstanceId monitorInstanceId) => _configurationProvider.SetPhysicalMonitorInstanceId(uri, monitorInstanceId);

        public bool GetBlackBarsActive() => _configurationProvider.GetBlackBarsActive();

        public void SetBlackBarsActive(bool active) => _configurationProvider.SetBlackBarsActive(active);

        /// <summary>
        /// The store gives no read access to a monitor's bounds.
        /// </summary>
        public Rectangle GetScreenBoundsPixels(PhysicalMonitorInstanceId monitorInstanceId) => throw new NotSupportedException();

        public ConfigurationStatus ValidateUserProfile(Uri uri, PhysicalMonitorInstanceId monitorId) => _configurationProvider.ValidateUserProfile(uri, monitorId);

        public IEnumerable<string> GetUserProfiles() => _configurationProvider.GetUserProfiles();

        public void CreateUserProfile(string userProfile) => _configurationProvider.CreateUserProfile(userProfile);

        public void DeleteUserProfile(string userProfile) => _configurationProvider.DeleteUserProfile(userProfile);

        public void RenameUserProfile(string oldUserProfile, string newUserProfile) => _configurationProvider.RenameUserProfile(oldUserProfile, newUserProfile);

        public string GetCurrentUserProfile() => _configurationProvider.GetCurrentUserProfile();

        public void SetCurrentUserProfile(string userProfile) => _configurationProvider.SetCurrentUserProfile(userProfile);

        /// <summary>
        /// The store normalizes a valid name and rejects an invalid one without naming the
        /// characters.
        /// </summary>
        public UserProfileValidationResult ValidateUserProfileName(string profileName) =>
            new UserProfileValidationResult { IsError = _configurationProvider.ValidateUserProfileName(profileName) == null, InvalidCharacters = new char[0] };

        public TrackedEyes GetTrackedEye(string userProfile) => _configurationProvider.GetTrackedEye(userProfile);

        public void SetTrackedEye(string userProfile, TrackedEyes trackedEyes) => _configurationProvider.SetTrackedEye(userProfile, trackedEyes);

        public UserCalibrationData GetCalibration(Uri url, string userProfile) => _configurationProvider.GetCalibration(url, userProfile);

        public UserCalibrationData GetCalibration(Uri uri, PhysicalMonitorInstanceId monitorId, string userProfile) => _configurationProvider.GetCalibration(uri, monitorId, userProfile);

        public void SetCalibration(Uri url, string userProfile, PhysicalMonitorInstanceId monitorId, UserCalibrationData userCalibrationData) => _configurationProvider.SetCalibration(url, userProfile, monitorId, userCalibrationData);

        public void DeleteCalibration(Uri url, string userProfile) => _configurationProvider.DeleteCalibration(url, userProfile);

        public void Dispose() => _configurationProvider.Dispose();
    }
}
