/*
 * Reads profile, calibration and display facts about the connected eye tracker for the
 * configuration flows. It combines the configuration manager, the current device from the
 * temporary device accessor, native display lookups, the command interface and the screen manager.
 * Each Try method catches failures, logs them and fills its out value with a fallback; two of them
 * always return true, so for those the result alone does not signal an error. The device is
 * reached through Devices.Device on every call rather than kept in a field, and all fields are
 * fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Configuration.Common;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.InteractionEngine.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.Calibration;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;
using Tobii.Tech.NETCommon.TrackingDevice.Config;
using Tobii.Tech.NETCommon.TrackingDevice.Utility;
using Tobii.EyeX.Config;
using TrackedEyes = Tobii.Configuration.Common.Calibration.TrackedEyes;

namespace Tobii.Configuration.InteractionEngine
{
    internal class DeviceStateProvider: IDeviceStateProvider
    {
        /// <summary>
        /// Windows user name captured once at construction. It is used as the profile name when the
        /// current profile cannot be read.
        /// </summary>
        private readonly string DefaultProfileName;
        private readonly IConfigurationManager _configManager;
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        private readonly IDisplayUtilsNativeMethods _nativeMethods;
        private readonly ICommandInterfaceManager _commandInterfaceManager;
        private readonly IScreenManager _screenManager;

        public DeviceStateProvider(IConfigurationManager configManager, 
                                 ITemporaryDeviceAccessor temporaryDeviceAccessor,
                                 IDisplayUtilsNativeMethods nativeMethods,
                                 ICommandInterfaceManager commandInterfaceManager,
                                 IScreenManager screenManager)
            
        {
            DefaultProfileName = Environment.UserName;
            _configManager = configManager;
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _nativeMethods = nativeMethods;
            _commandInterfaceManager = commandInterfaceManager;
            _screenManager = screenManager;
        }
        /// <summary>
        /// Always returns true. A failure from the configuration manager yields an empty list, so
        /// an error looks the same as having no profiles.
        /// </summary>
        public bool TryGetProfiles(out List<string> profiles)
        {
            try
            {
                profiles = _configManager.GetUserProfiles().ToList();
            }
            catch (Exception e)
            {
                this.LogError("Failed to get the profile list", e);
                profiles = new List<string>();
            }

            return true;
        }

        public bool TryGetProfileData(out string profileName, out TrackedEyes trackedEyes)
        {
            try
            {
                profileName = _configManager.GetCurrentUserProfile();
            }
            catch (Exception e)
            {
                this.LogError("Failed to get the current user profile", e);
                profileName = DefaultProfileName;
            }

            // The tracked-eye lookup uses whatever profileName ended up as, including the
            // user-name fallback. A failure here leaves None.
            try
            {
                trackedEyes = _configManager.GetTrackedEye(profileName).ToConfigTrackedEyes();
            }
            catch (Exception e)
            {
                this.LogError("Failed to get tracked eyes", e);
                trackedEyes = TrackedEyes.None;
            }

            // assume tracked eyes are properly set and we not not care about even tracked eyes being unset
            return true;
        }

        public bool TryGetEyeTrackerUrl(out EyeTrackerUrl eyeTrackerUrl)
        {
            var url = _temporaryDeviceAccessor.Devices.Device.Uri;
            if (url == null)
            {
                this.LogError("Failed to get the eye tracker url");
            }

            // A null device Uri gives an empty relative Uri and a false result.
            eyeTrackerUrl = new EyeTrackerUrl(url ?? new Uri("", UriKind.Relative));
            return url != null;
        }

        public bool TryGetEyeTrackingConfigurationStatus(out ConfigurationStatus configurationStatus)
        {
            try
            {
                // Checks run in this order and stop at the first problem: missing 2D calibration
                // support, no monitor id, a monitor id not among the current displays, no stored
                // calibration, then the configuration manager's verdict. Every one of these
                // outcomes returns true; only an unexpected exception ends in ConfigError and
                // false.
                if (_temporaryDeviceAccessor.Devices.Device.Capabilities.HasCapability(Experience.Streaming.DeviceAdapter.Capability.DeviceCapability.Calibration2D) == false)
                {
                    configurationStatus = ConfigurationStatus.UnsupportedByTrackingDevice;
                    return true;
                }

                var monitorId = "";
                try
                {
                    // can get display id for edge and legacy device so this is hack for it.
                    _temporaryDeviceAccessor.Devices.Device.GetDisplayId(out var displayId);
                    monitorId = displayId?.MonitorInstanceId;
                }
                catch (Exception e)
                {
                    // A failure to read the display id is only logged. monitorId stays empty and
                    // is reported as MonitorIdError below.
                    this.LogError("Failed to get monitor id", e);    
                }
                
                if (string.IsNullOrEmpty(monitorId))
                {
                    configurationStatus = ConfigurationStatus.MonitorIdError;
                    return true;
                }                

                // Compares upper-cased ids so case does not matter, and "abc" matches "ABC". An
                // empty display list also yields MonitorIdError.
                if (_screenManager.Current.DisplayDevices.All(dd => dd.DeviceInstanceId.ToUpperInvariant() != monitorId.ToUpperInvariant()))
                {
                    configurationStatus = ConfigurationStatus.MonitorIdError;
                    return true;
                }

                // If the subscription is not an ICalibrationSubscription, the cast gives null,
                // data stays null and the status becomes NoCalibration.
                var calibrationSubscription = _commandInterfaceManager.Subscribe(CommandInterfaceType.Calibration) as ICalibrationSubscription;
                byte[] data = null;
                try
                {
                    calibrationSubscription?.GetCalibration(out data);
                }
                finally
                {
                    // Disposed in finally so the subscription is released even when GetCalibration
                    // throws. That exception then reaches the outer catch and becomes ConfigError.
                    calibrationSubscription?.Dispose();
                }

                if (data == null || data.Length == 0)
                {
                    configurationStatus = ConfigurationStatus.NoCalibration;
                    return true;
                }

                // we are done checking corner cases, let's validate the calibration status
                try
                {
                    // A failure of the final validation is treated as having no calibration rather
                    // than as a configuration error.
                    configurationStatus = _configManager.ValidateUserProfile(_temporaryDeviceAccessor.Devices.Device.Uri, new PhysicalMonitorInstanceId(monitorId));
                }
                catch (Exception e)
                {
                    this.LogError("Error validating the current user profile", e);
                    configurationStatus = ConfigurationStatus.NoCalibration;                    
                }

                return true;
            }
            catch (Exception e)
            {
                configurationStatus = ConfigurationStatus.ConfigError;
                this.LogError("Failed to get eye tracking configuration status", e);
                return false;
            }
        }
        public bool TryGetEyeTrackerGeneration(out string generation)
        {

            try
            {
                _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out var deviceInfo);
                // A null device info gives a null generation and false, whereas an exception gives
                // an empty string.
                generation = deviceInfo?.Generation;
                return !string.IsNullOrEmpty(generation);

            }
            catch (Exception e)
            {
                generation = "";
                this.LogError("Failed to get eye tracker generation", e);
                return false;
            }
       }

        public bool TryGetEyeTrackerIntegrationType(out EyeTrackerIntegrationType integrationType)
        {
            try
            {
                _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out var deviceInfo);
                var integrationTypeValue = deviceInfo?.IntegrationType;

                // Returns true whenever no exception occurs, even if the device info or its
                // integration type is null. The helper decides what such a value maps to.
                integrationType = IntegrationTypeHelper.FromPrdName(integrationTypeValue);
                this.LogDebug($"Integration type '{integrationTypeValue}' resolved as '{integrationType}'");
                return true;
            }
            catch (Exception e)
            {
                integrationType = EyeTrackerIntegrationType.Unknown;
                this.LogError("Failed to get eye tracker integration type", e);
                return false;
            }

        }

        public bool TryGetScreenBounds(out Rectangle screenBounds)
        {
            try
            {
                _temporaryDeviceAccessor.Devices.Device.GetDisplayId(out var displayId);
                var monitorId = displayId?.MonitorInstanceId;
                // The monitor id may be null here. Success means the native lookup returned a
                // rectangle other than the default one.
                screenBounds = _nativeMethods.GetDisplayDeviceBounds(monitorId);
                return screenBounds.Equals(default(Rectangle)) == false;
            }
            catch (Exception e)
            {
                screenBounds = default(Rectangle);
                this.LogError("Failed to get screen bounds ", e);
                return false;
            }
        }

        public bool TryGetPersistedMonitorInstanceId(EyeTrackerUrl eyeTrackerUrl, out string monitorId)
        {
            try
            {

                _temporaryDeviceAccessor.Devices.Device.GetDisplayId(out var displayId);
                // The id is read from the current device. The result is false when the id is null
                // or empty.
                monitorId = displayId?.MonitorInstanceId;
                return !string.IsNullOrEmpty(monitorId);
            }
            catch (Exception e)
            {
                monitorId = "";
                this.LogError($"Failed to get physical monitor id for url {eyeTrackerUrl}", e);
                return false;
            }
        }

        public bool TryGetDisplaySize(out Size displaySize)
        {
            try
            {
                _temporaryDeviceAccessor.Devices.Device.GetDisplayArea(out var displayArea);
                // A null display area throws here and ends in the catch with a default size.
                var physicalSizeMillimeters = displayArea.PhysicalSizeMillimeters;

                displaySize = new Size(physicalSizeMillimeters.X, physicalSizeMillimeters.Y);
                // The size is in millimetres, and a default size of zero by zero counts as
                // failure.
                return displaySize.Equals(default(Size)) == false;
            }
            catch (Exception e)
            {
                displaySize = default(Size);
                this.LogError("Failed to get display size", e);
                return false;
            }
        }
    }
}
