/*
 * Keeps the last connected device in step between the system configuration and the
 * last-connected-device manager. On construction, it loads the stored URI into the manager and
 * then subscribes, so each later non-null change is written back to the configuration. IO failures
 * in either direction are logged as warnings and not rethrown.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.TrackingDevice;
using System;
using System.IO;

namespace Tobii.Configuration
{
    internal sealed class PersistentStorageHandler
    {
        private readonly ISystemConfigurationHelper _systemConfigurationHelper;
        private readonly ILastConnectedDeviceManager _lastConnectedDeviceManager;

        public PersistentStorageHandler(ISystemConfigurationHelper systemConfigurationHelper, ILastConnectedDeviceManager lastConnectedDeviceManager)
        {
            _systemConfigurationHelper = systemConfigurationHelper;
            _lastConnectedDeviceManager = lastConnectedDeviceManager;
            // Init runs before the handler is attached, so the Reset it performs cannot cause a
            // write-back through this handler.
            Init();
            _lastConnectedDeviceManager.Changed += LastConnectedDeviceManagerOnChanged;
        }

        private void Init()
        {
            try
            {
                // A missing or empty stored value leaves the manager as it was.
                if (_systemConfigurationHelper.GetSystemConfiguration(out var systemConfiguration) &&
                    !string.IsNullOrEmpty(systemConfiguration.LastConnectedDevice))
                {
                    _lastConnectedDeviceManager.Reset(new Uri(systemConfiguration.LastConnectedDevice));
                }
            }
            catch (IOException exc)
            {
                this.LogWarning("Failed to get last connected device.", exc);
            }
        }

        private void LastConnectedDeviceManagerOnChanged(object sender, Uri uri)
        {
            // A null URI leaves the stored value in place instead of clearing it.
            if (uri == null)
            {
                return;
            }

            try
            {
                _systemConfigurationHelper.GetSystemConfiguration(out var systemConfiguration);
                // OriginalString stores the URI text as it was given, not a normalised form.
                systemConfiguration.LastConnectedDevice = uri.OriginalString;
                _systemConfigurationHelper.WriteSystemConfiguration(systemConfiguration, true);
            }
            catch (IOException exc)
            {
                this.LogWarning("Failed to persist last connected device.", exc);
            }
        }
    }
}
