using System;
using System.Threading;
using Tobii.Configuration.ConfigurationFlows;
using Tobii.Configuration.Contract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration
{
    /// <summary>
    /// Watches the eye tracker the flow started with; when it goes away while the flow runs, the
    /// application closes with ConfigurationError.
    /// </summary>
    public partial class MainModel
    {
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        private readonly ManualResetEventSlim _stopMonitoring = new ManualResetEventSlim();

        public MainModel(IConfigurationFlowFactory configurationFlowFactory, ITemporaryDeviceAccessor temporaryDeviceAccessor)
            : this(configurationFlowFactory)
        {
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
        }

        private void MonitorForUnexpectedEyeTrackerDisconnection()
        {
            var devices = _temporaryDeviceAccessor?.Devices;
            var eyeTrackerUri = devices?.Device.Uri;
            if (eyeTrackerUri == null)
            {
                return;
            }

            using (var disconnected = new ManualResetEventSlim())
            {
                EventHandler<IInternalDevice> devicesOnChanged = (sender, device) =>
                {
                    if (device?.Uri != eyeTrackerUri)
                    {
                        disconnected.Set();
                    }
                };
                devices.Changed += devicesOnChanged;
                WaitHandle.WaitAny(new[] { disconnected.WaitHandle, _stopMonitoring.WaitHandle });
                devices.Changed -= devicesOnChanged;
                if (!disconnected.IsSet || _stopMonitoring.IsSet)
                {
                    return;
                }
            }

            this.LogError($"MainModel: Eye tracker {eyeTrackerUri} was disconnected during the configuration flow");
            Environment.ExitCode = (int)ConfigurationResult.ConfigurationError;
            CloseOnDispatcher();
        }
    }
}
