/*
 * Collects, from the device state provider, the values each configuration flow needs and packs
 * them into per-flow configuration objects. Each getter reads the provider afresh on every call,
 * checking required values one by one, and stops at the first missing one: it logs an error and
 * returns null, so callers must check for null. The checks are not all strict: missing profile
 * data is tolerated for the resolve flow, and a missing persisted monitor id is tolerated for
 * display setup. Only the calibration getter can throw, for an unsupported calibration type.
 */
using System;
using JetBrains.Annotations;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.InteractionEngine;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.Config;

namespace Tobii.Configuration.ConfigurationFlows
{
    /// <summary>
    ///     Resolves all necessary configuration settings needed to start a configuration flow and calibration flow.
    /// </summary>
    public class FlowConfigurationResolver : IFlowConfigurationResolver
    {
        /// <summary>
        /// This is the only state held. Nothing is cached, so two calls can return different values
        /// if the device state changed in between.
        /// </summary>
        private readonly IDeviceStateProvider _deviceStateProvider;

        public FlowConfigurationResolver(IDeviceStateProvider deviceStateProvider)
        {
            _deviceStateProvider = deviceStateProvider;
        }

        /// <summary>
        ///     Get all the information about the state of the configuration.
        /// </summary>
        /// <returns> the latest configuration resolve flow configuration.</returns>
        public ResolveFlowConfiguration GetResolveFlowConfiguration()
        {
            if (!_deviceStateProvider.TryGetEyeTrackerUrl(out var eyeTrackerUrl))
            {
                this.LogError("Failed to get valid value of eye tracker url");
                return null;
            }

            // The result is ignored, so profileName can come back empty or null.
            // ResolveConfigurationFlow treats an empty name as needing a new profile rather than a
            // recalibration.
            _deviceStateProvider.TryGetProfileData(out var profileName, out _);

            if (!_deviceStateProvider.TryGetEyeTrackingConfigurationStatus(out var configurationStatus))
            {
                this.LogError("Failed to get valid value of eye tracking configuration status");
                return null;
            }

            return new ResolveFlowConfiguration(eyeTrackerUrl, profileName, configurationStatus);
        }

        /// <inheritdoc />
        public CalibrationConfiguration GetCalibrationConfiguration([NotNull] Common.Calibration.CalibrationType calibrationType)
        {
            // The checks run in a fixed order and return at the first failure, so later values are
            // not queried when an earlier one is missing.
            if (!_deviceStateProvider.TryGetEyeTrackerUrl(out var eyeTrackerUrl))
            {
                this.LogError("Failed to get valid value of eye tracker url");
                return null;
            }

            if (!_deviceStateProvider.TryGetScreenBounds(out var screenBounds))
            {
                this.LogError("Failed to get valid value of screen bounds");
                return null;
            }

            if (!_deviceStateProvider.TryGetDisplaySize(out var physicalDisplaySize))
            {
                this.LogError("No defined display size");
                return null;
            }

            if (!_deviceStateProvider.TryGetEyeTrackerGeneration(out var generation))
            {
                this.LogError("Failed to get valid value of eye tracker generation");
                return null;
            }

            if (!_deviceStateProvider.TryGetEyeTrackerIntegrationType(out var eyeTrackerIntegrationType))
            {
                this.LogError("Failed to get valid value of eye tracker integration type");
                return null;
            }

            string profileName;
            TrackedEyes trackedEyes;
            // The calibration type decides the profile name and the tracked eyes. Both guest types
            // use the fixed name and both eyes. NewUserProfile uses an empty name with both eyes.
            // Only Recalibrate reads the stored profile, taking its name and tracked eyes.
            switch (calibrationType)
            {
                case Common.Calibration.CalibrationType.NewUserGuestProfile:
                case Common.Calibration.CalibrationType.RecalibrateGuestProfile:
                    profileName = "Guest";
                    trackedEyes = TrackedEyes.Both;
                    break;

                case Common.Calibration.CalibrationType.NewUserProfile:
                    profileName = string.Empty;
                    trackedEyes = TrackedEyes.Both;
                    break;

                case Common.Calibration.CalibrationType.Recalibrate:

                    // For example, Recalibrate with no stored profile data returns null here,
                    // before the profile list is requested.
                    if (!_deviceStateProvider.TryGetProfileData(out profileName, out trackedEyes))
                    {
                        this.LogError("Failed to get valid profile data");
                        return null;
                    }

                    break;
                default:
                    // An unknown type throws instead of returning null, which sets a programming
                    // error apart from missing device data.
                    throw new ArgumentOutOfRangeException($"Unsupported calibration type {calibrationType}");
            }

            // The full profile list is required for every calibration type and is read after the
            // switch, so a failed profile-data read for Recalibrate never reaches this call.
            if (!_deviceStateProvider.TryGetProfiles(out var profileList))
            {
                this.LogError("Failed to get valid profiles list");
                return null;
            }

            var calibrationConfiguration = new CalibrationConfiguration(eyeTrackerUrl,
                                                                        eyeTrackerIntegrationType,
                                                                        physicalDisplaySize,
                                                                        screenBounds,
                                                                        profileName,
                                                                        trackedEyes,
                                                                        profileList,
                                                                        generation);
            // The whole configuration is logged through its ToString on every successful call.
            this.LogInfo($"{calibrationConfiguration}");
            return calibrationConfiguration;
        }

        public EyePositioningFlowConfiguration GetEyePositioningConfiguration()
        {
            // Eye positioning needs only the tracker url and screen bounds, so it can succeed when
            // display size, generation or profile data are unavailable.
            if (!_deviceStateProvider.TryGetEyeTrackerUrl(out var eyeTrackerUrl))
            {
                this.LogError("Failed to get valid value of eye tracker url");
                return null;
            }

            if (!_deviceStateProvider.TryGetScreenBounds(out var screenBounds))
            {
                this.LogError("Failed to get valid value of screen bounds");
                return null;
            }

            var eyePositioningFlowConfiguration = new EyePositioningFlowConfiguration(eyeTrackerUrl, screenBounds);
            this.LogInfo($"{eyePositioningFlowConfiguration}");
            return eyePositioningFlowConfiguration;
        }

        public SetupDisplayFlowConfiguration GetDisplaySetupConfiguration()
        {
            if (!_deviceStateProvider.TryGetEyeTrackerUrl(out var eyeTrackerUrl))
            {
                this.LogError("Failed to get valid value of eye tracker url");
                return null;
            }

            // A missing persisted id is not an error. The flow is still built with whatever value
            // the out parameter holds, and the mapping then starts without a known monitor.
            if (!_deviceStateProvider.TryGetPersistedMonitorInstanceId(eyeTrackerUrl, out var trackedMonitorInstanceId))
            {
                this.LogInfo("No persisted monitor instance id available");
            }

            var setupDisplayFlowConfiguration = new SetupDisplayFlowConfiguration(eyeTrackerUrl, trackedMonitorInstanceId);
            this.LogInfo($"{setupDisplayFlowConfiguration}");
            return setupDisplayFlowConfiguration;
        }
    }
}
