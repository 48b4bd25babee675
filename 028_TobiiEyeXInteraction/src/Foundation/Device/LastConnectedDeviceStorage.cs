/*
 * Keeps the last connected tracking device in the system configuration. On construction it loads
 * the stored URI into the last-connected-device manager, and after that each non-null change
 * reported by the manager is written back. Read and parse failures at startup, and any failure
 * while persisting, are logged rather than thrown.
 */
using System;
using System.IO;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.TrackingDevice;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public sealed class LastConnectedDeviceStorage
    {
        private readonly ISystemConfigurationHelper _systemConfigurationHelper;
        private readonly ILastConnectedDeviceManager _lastConnectedDeviceManager;

        public LastConnectedDeviceStorage(
            ISystemConfigurationHelper systemConfigurationHelper,
            ILastConnectedDeviceManager lastConnectedDeviceManager)
        {
            _systemConfigurationHelper = systemConfigurationHelper;
            _lastConnectedDeviceManager = lastConnectedDeviceManager;

            // Loading happens before Changed is attached, so if Reset raises Changed, the loaded
            // value is not written straight back.
            Init();

            _lastConnectedDeviceManager.Changed += LastConnectedDeviceManagerOnChanged;
        }

        private void Init()
        {
            try
            {
                // Both a successful read and a non-empty stored string are required; otherwise the
                // manager is left untouched.
                if (_systemConfigurationHelper.GetSystemConfiguration(out var systemConfiguration)
                    && !string.IsNullOrEmpty(systemConfiguration.LastConnectedDevice))
                {
                    // A malformed stored string makes the Uri constructor throw
                    // UriFormatException, which is caught and logged below.
                    _lastConnectedDeviceManager.Reset(new Uri(systemConfiguration.LastConnectedDevice));
                }
            }
            catch (IOException e)
            {
                this.LogWarning("Failed to get system configuration.", e);
            }
            catch (UriFormatException e)
            {
                this.LogWarning("Failed to read last connected device.", e);
            }
        }

        private void LastConnectedDeviceManagerOnChanged(object sender, Uri uri)
        {
            // A null URI is ignored, so clearing the device never erases the stored value.
            if (uri == null)
            {
                return;
            }

            try
            {
                _systemConfigurationHelper.GetSystemConfiguration(out var systemConfiguration);
                // OriginalString keeps the text exactly as it was given, so the next Init parses
                // the same string.
                systemConfiguration.LastConnectedDevice = uri.OriginalString;

                _systemConfigurationHelper.WriteSystemConfiguration(systemConfiguration, true);
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to persist last connected device.", e);
            }
        }
    }
}
