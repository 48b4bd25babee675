/*
 * Reads and writes the eye tracker configuration, keyed by tracker Uri and physical monitor
 * instance id. It covers mounting type, the default tracker, the monitor bound to each tracker,
 * black bars and screen bounds, and it validates a user profile against a tracker and monitor. Its
 * events report power mode, session, before-and-after configuration changes and configuration
 * errors. It also inherits every user profile operation from IUserProfileManager.
 */
using System;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

using Tobii.EyeX.Config;
using MonitorRotation = Tobii.EyeX.Config.MonitorRotation;

namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{
    public interface IConfigurationManager : IDisposable, IUserProfileManager
    {
        event EventHandler<PowerModeChangedEventArgs> PowerModeChanged;
        event EventHandler<SessionChangedEventArgs> SessionChanged;
        event EventHandler PreConfigurationChanged;
        event EventHandler ConfigurationChanged;
        event EventHandler<ConfigurationChangedErrorEventArgs> ConfigurationChangedError;

        /// <summary>
        /// Mounting is stored per tracker Uri and is read and written as a pair with
        /// SetEyeTrackerMounting.
        /// </summary>
        EyeTrackerIntegrationType GetEyeTrackerMounting(Uri uri);
        void SetEyeTrackerMounting(Uri uri, EyeTrackerIntegrationType eyeTrackerIntegrationType);
        bool MirrorEdidDataForHidSupport(PhysicalMonitorInstanceId physicalMonitorInstanceId);
        bool MirrorMonitorRotationForHidSupport(MonitorRotation rotation);
        Uri GetDefaultEyeTrackerUri();
        void SetDefaultEyeTrackerUri(Uri uri);
        PhysicalMonitorInstanceId GetMonitorInstanceId(Uri uri);
        void SetPhysicalMonitorInstanceId(Uri uri, PhysicalMonitorInstanceId monitorInstanceId);
        bool GetBlackBarsActive();
        void SetBlackBarsActive(bool active);
        Rectangle GetScreenBoundsPixels(PhysicalMonitorInstanceId monitorInstanceId);
        /// <summary>
        /// Checks one profile against a specific tracker and monitor and reports the result as a
        /// ConfigurationStatus.
        /// </summary>
        ConfigurationStatus ValidateUserProfile(Uri uri, PhysicalMonitorInstanceId monitorId);
    }
}
