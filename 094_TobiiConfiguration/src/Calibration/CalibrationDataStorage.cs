/*
 * Stores calibration results and user profiles through the configuration manager. Each public
 * method does its work inside Task.Run, logs any exception it catches and reports it as a false
 * result instead of a faulted task. Before storing calibration data, TrySetCalibrationData reads
 * the display id from the temporarily accessed device, so the data is keyed by the physical
 * monitor currently attached. It then makes that profile the current one. The second step runs
 * only when the first succeeded, so a failed store never changes the current profile.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.Config;
using Tobii.EyeX.Config;

namespace Tobii.Configuration.Calibration
{
    internal class CalibrationDataStorage : ICalibrationDataStorage
    {
        private readonly IConfigurationManager _configManager;
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;

        public CalibrationDataStorage(IConfigurationManager configManager, ITemporaryDeviceAccessor temporaryDeviceAccessor)
        {
            _configManager = configManager;
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
        }

        public Task<bool> TryCreateNewProfile(string profileName)
        {
            // The work runs on the thread pool and the catch below covers CreateUserProfile, so
            // callers await a bool and need no exception handling for a failed create.
            return Task.Run(() =>
                            {
                                try
                                {
                                    this.LogInfo("Create new profile");
                                    this.LogDebug($"ProfileName : '{profileName}'");
                                    _configManager.CreateUserProfile(profileName);
                                    return true;
                                }
                                catch (Exception e)
                                {
                                    this.LogError("Failed to create a new profile", e);
                                    return false;
                                }
                            });
        }

        public Task<bool> TrySetCalibrationData(EyeTrackerUrl eyeTrackerUrl, string profileName, int numberOfCalibrationPoints, byte[] value)
        {
            return Task.Run(() =>
                            {
                                this.LogInfo("CalibrationFlow: Set calibration data for profile");
                                try
                                {
                                    // The monitor instance id comes from the device's current
                                    // display id, not from a parameter, so the data is filed under
                                    // whatever monitor the device reports at this moment.
                                    _temporaryDeviceAccessor.Devices.Device.GetDisplayId(out DisplayId displayId);
                                    var physicalMonitorInstanceId = new PhysicalMonitorInstanceId(displayId.MonitorInstanceId);

                                    // The timestamp is local time (DateTime.Now) but is formatted
                                    // with the invariant culture, so the stored string does not
                                    // depend on the user's regional settings.
                                    _configManager.SetCalibration(eyeTrackerUrl.ToUri(),
                                                                  profileName,
                                                                  physicalMonitorInstanceId,
                                                                  new UserCalibrationData(DateTime.Now.ToString(CultureInfo.InvariantCulture), numberOfCalibrationPoints, value));
                                }
                                catch (Exception e)
                                {
                                    this.LogError("Failed to set calibration data", e);
                                    return false;
                                }

                                // This is a separate try block, so a failure here is logged apart
                                // from a failed store; the calibration already written by
                                // SetCalibration stays stored even though false is returned.
                                try
                                {
                                    _configManager.SetCurrentUserProfile(profileName);
                                }
                                catch (Exception e)
                                {
                                    this.LogError("Failed to set the current profile", e);
                                    return false;
                                }

                                return true;
                            });
        }
    }
}
