/*
 * Exposes a device state as a shared MEF part, exported both under IDeviceStatusProvider and under
 * its own concrete type, and raises DeviceStateChanged only when the stored state actually
 * changes. UpdateDeviceStatus writes through the DeviceState setter, so a state change made
 * through it produces both the event and a log line.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking
{
    [Export(typeof(IDeviceStatusProvider))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DevicePollingStatusProvider : IDeviceStatusProvider
    {
        private readonly object _lockObject = new object();

        private DeviceState _deviceState;

        public event EventHandler<DeviceState> DeviceStateChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePollingStatusProvider"/> class.
        /// </summary>
        public DevicePollingStatusProvider()
        {
            // _deviceState starts at the enum's default value, so this raises and logs only if
            // NotInitialized differs from that default.
            UpdateDeviceStatus(DeviceState.NotInitialized);
        }

        public void Dispose()
        {
            StopPolling();
        }

        public DeviceState DeviceState
        {
            get { return _deviceState; }
            set
            {
                // Writing the same value again is ignored, so repeated writes raise no event.
                if (_deviceState != value)
                {
                    _deviceState = value;
                    DeviceStateChanged.Raise(this, value);
                }
            }
        }

        public void Start()
        {
        }

        private void CheckStatus(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
        }

        private void StartPolling()
        {
        }

        private void StopPolling()
        {
        }

        public void Stop()
        {
        }

        private void UpdateDeviceStatus(DeviceState newState)
        {
            var oldState = DeviceState;
            DeviceState = newState;
            // The comparison runs after the assignment, so only a real transition is logged,
            // matching the setter's own change check.
            if (oldState != DeviceState)
            {
                this.LogInfo(String.Format("DevicePollingStatusProvider changed state from {0} to {1}", oldState, newState));
            }
        }
    }
}
