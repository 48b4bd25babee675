/*
 * Tracks the rotation of the monitor the current eye tracker is configured for and reports whether
 * that rotation is usable. The tracker's URI leads to a registry value naming a monitor instance
 * ID, which is matched against the monitors from IMonitorInfoReader to read rotation and
 * removability. RecalculateDisplayRotation runs once in the constructor and again whenever the
 * device set or the Windows display settings change. It raises RotationChanged only when the
 * monitor ID, rotation or validity differs from the stored values. Dispose unhooks both event
 * subscriptions.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation
{
    public class DisplayRotationDetector : IDisplayRotationDetector, IDisposable
    {
        private const string TetConfigRegistryBaseKey = @"EyeXConfig";
        /// <summary>
        /// Registry path under HKLM, read through the 32-bit view, that holds the per-tracker keys.
        /// </summary>
        private const string TetConfigRegistryBasePath = @"Software\Tobii\EyeXConfig";
        private const string MonitorDeviceInstanceIdKey = @"MonitorID";

        private const string TetConfigEyeTrackersKey = @"EyeTrackers";

        private readonly IMonitorInfoReader _monitorInfoReader;
        private readonly IDevices _devices;
        private readonly IRegistryHelper _registryHelper;

        /// <summary>
        /// Last reported values; each recalculation compares against them so RotationChanged fires
        /// only on a real change.
        /// </summary>
        private string _trackedMonitorInstanceId;
        private MonitorRotation _trackedMonitorRotation;
        private bool _isRotationValid;
        public bool IsDisplayRotationValid => _isRotationValid;

        public event EventHandler<RotationChangedEventArgs> RotationChanged;
        
        /// <summary>
        /// Runs the first calculation before hooking events; no caller can attach to
        /// RotationChanged before construction returns, so that first result is stored without
        /// notifying anyone.
        /// </summary>
        public DisplayRotationDetector(IMonitorInfoReader monitorInfoReader, IDevicesAndStreams devicesAndStreams, IRegistryHelper registryHelper)
        {
            _monitorInfoReader = monitorInfoReader;
            _devices = devicesAndStreams.Devices;
            _registryHelper = registryHelper;

            //Initial loading. RecalculateDisplayRotation will also be called by the SystemEvents.DisplaySettingsChanged
            //if there is a screen resolution change, but there could be a change in which monitor we should track
            //without any resolution change.
            RecalculateDisplayRotation();

            _devices.Changed += OnDevicesChanged;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        public void Dispose()
        {
            // SystemEvents.DisplaySettingsChanged is static and keeps a reference to this instance
            // until it is unsubscribed here.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            _devices.Changed -= OnDevicesChanged;
        }

        private string GetMonitorInstanceId(string eyeTrackerUri)
        {
            // The helper's base key and subkey are shared state, so both are set before every read
            // of the MonitorID value.
            _registryHelper.SetBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            _registryHelper.Subkey = GetRegistryPathEyeTrackers(eyeTrackerUri);
            return _registryHelper.ReadKey(MonitorDeviceInstanceIdKey);
        }

        private string GetRegistryPathEyeTrackers(string eyeTrackerUri)
        {
            // For a URI a\b the result is Software\Tobii\EyeXConfig\EyeTrackers\a*b.
            return $@"{TetConfigRegistryBasePath}\{MakeRegistryKey(TetConfigEyeTrackersKey)}\{MakeRegistryKey(eyeTrackerUri)}";
        }

        private string MakeRegistryKey(string wannabeKey)
        {
            //Tricky trick. You can't view paths in regedit if the key has a path-separator character.
            //So make sure to replace any back-slash character with another character instead.
            return wannabeKey.Replace('\\', '*');
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.LogDebug("Display settings changed, recalculating display rotations");
            RecalculateDisplayRotation();
        }

        private void OnDevicesChanged(object sender, IInternalDevice e)
        {
            this.LogDebug("Devices configuration changed, recalculating display rotations");
            RecalculateDisplayRotation();
        }

        private void RecalculateDisplayRotation()
        {
            try
            {
                // With no device, validity is forced true and the method returns without comparing
                // or raising RotationChanged, so the stored monitor ID and rotation keep their old
                // values.
                var eyeTrackerUri = _devices.Device?.Uri;
                if (eyeTrackerUri == null)
                {
                    _isRotationValid = true;
                    this.LogDebug("Got to recalculate display rotation, but tracker uri is null");
                    return;
                }

                this.LogDebug($"Recalculating display rotation for device {eyeTrackerUri.OriginalString}");
                
                var monitorInstanceId = GetMonitorInstanceId(eyeTrackerUri.OriginalString);
                this.LogDebug($"Monitor instance {monitorInstanceId}");
                
                // Defaults used when the registry gives no monitor ID or no connected monitor
                // matches it: horizontal and valid.
                var newTrackedMonitorRotation = MonitorRotation.HorizontalMonitorOrientation;
                var newIsEyetrackerAttachmentDetached = true;

                if (!string.IsNullOrEmpty(monitorInstanceId))
                {
                    // Null entries are skipped; if several monitors share the ID, the first one
                    // wins.
                    var monitorInfo = _monitorInfoReader.GetMonitorInformation().Where(info => info != null).FirstOrDefault(info => info.DeviceInstanceId == monitorInstanceId);

                    if (monitorInfo != null)
                    {
                        this.LogDebug(
                            $"Monitor information read. Rotation={monitorInfo.Rotation}, Removable={monitorInfo.IsRemovable}");
                        newTrackedMonitorRotation = monitorInfo.Rotation;
                        // Valid when the monitor is removable or horizontal; a non-removable
                        // monitor with any other rotation yields false.
                        newIsEyetrackerAttachmentDetached = monitorInfo.IsRemovable ||
                                                            monitorInfo.Rotation ==
                                                            MonitorRotation.HorizontalMonitorOrientation;
                    }
                }

                // Only a difference in ID, rotation or validity updates the stored values and
                // notifies; repeated events with the same outcome stay silent.
                if ((_trackedMonitorInstanceId != monitorInstanceId) ||
                    (_trackedMonitorRotation != newTrackedMonitorRotation) ||
                    (_isRotationValid != newIsEyetrackerAttachmentDetached))
                {
                    _trackedMonitorInstanceId = monitorInstanceId;
                    _trackedMonitorRotation = newTrackedMonitorRotation;
                    _isRotationValid = newIsEyetrackerAttachmentDetached;

                    RotationChanged?.Invoke(this, new RotationChangedEventArgs
                    {
                        TrackedMonitorInstanceId = _trackedMonitorInstanceId,
                        TrackedMonitorRotation = _trackedMonitorRotation,
                        IsTrackedMonitorRotationValid = _isRotationValid
                    });
                }
                
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, leaving the previous values in place and
                // raising no event.
                this.LogError("Error while re-calculating display rotation ", exception);
            }
        }
    }

    /// <summary>
    /// Snapshot of the detector's tracked monitor ID, rotation and validity at the moment of a
    /// change.
    /// </summary>
    public class RotationChangedEventArgs: EventArgs
    {
        public string TrackedMonitorInstanceId { get; set; }
        public MonitorRotation TrackedMonitorRotation { get; set; }
        public bool IsTrackedMonitorRotationValid { get; set; }
    }
}
