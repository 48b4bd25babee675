/*
 * Holds one DeviceState value for this shared MEF export and raises DeviceStateChanged whenever
 * the setter stores a different value. A new instance starts at NotConnected, the enum default 0.
 * The constructor's move to NotInitialized (-2) therefore raises the event, which has no
 * subscribers yet, and writes a log entry.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    [PartCreationPolicy(CreationPolicy.Shared), Export, Export(typeof(IDeviceStatusProvider))]
    public class DevicePollingStatusProvider : IDeviceStatusProvider
    {
        private readonly object _lockObject = new object();

        public DevicePollingStatusProvider()
        {
            UpdateDeviceStatus(DeviceState.NotInitialized);
        }

        private void StartPolling()
        {

        }

        private void StopPolling()
        {

        }

        public void Dispose()
        {
            StopPolling();
        }

        public event EventHandler<DeviceState> DeviceStateChanged;

        public DeviceState DeviceState
        {
            get => _deviceState;
            set
            {
                if(_deviceState != value)
                {
                    _deviceState = value;
                    DeviceStateChanged.Raise(this, value);
                }
            }
        }

        public void Start()
        {

        }

        public void Stop()
        {

        }

        private DeviceState _deviceState;

        /// <summary>
        /// Logs only when the setter actually changed the value, so setting the same state twice
        /// neither raises the event nor logs.
        /// </summary>
        private void UpdateDeviceStatus(DeviceState newState)
        {
            var oldState = DeviceState;
            DeviceState = newState;
            if (oldState != DeviceState) this.LogInfo($"DevicePollingStatusProvider changed state from {oldState} to {newState}");
        }
    }
}
