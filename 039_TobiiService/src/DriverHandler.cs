/*
 * Enables or disables a device as the module lifecycle starts and stops, picking the device by a
 * substring of its upper-cased name. Start sets the state from the start condition synchronously.
 * The four overridden stop hooks all disable the device on a thread-pool thread, while a stop
 * before EULA acceptance falls to the base no-op and leaves the device alone.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Service
{
    internal sealed class DriverHandler : ModuleHandlerBase
    {
        private readonly IDeviceUtils _deviceUtils;
        private readonly string _deviceId;

        public DriverHandler(IDeviceUtils deviceUtils, string deviceId)
        {
            _deviceUtils = deviceUtils;
            _deviceId = deviceId;
        }

        protected override void OnSystemStart(StartCondition startCondition)
        {
            SetDeviceEnabled(startCondition == StartCondition.Enabled);
        }

        protected override Task OnSystemDisabled()
        {
            return StopAsync();
        }

        protected override Task OnExitFlag()
        {
            return StopAsync();
        }

        protected override Task OnSessionEnd()
        {
            return StopAsync();
        }

        protected override Task OnTermination()
        {
            return StopAsync();
        }

        private Task StopAsync()
        {
            return Task.Run(() =>
            {
                SetDeviceEnabled(false);
                return Task.CompletedTask;
            });
        }

        private void SetDeviceEnabled(bool enable)
        {
            try
            {
                // Candidate names are upper-cased before the substring test, so an upper-case id
                // such as the factory's matches names in any letter case.
                bool haveDevice = _deviceUtils.ToggleDevice(n => n.ToUpperInvariant().Contains(_deviceId), enable);
                this.LogInfo(
                    haveDevice
                        ? $"Device {_deviceId} is toggled to {enable} "
                        : $"No device found matching filter {_deviceId}.");
            }
            catch (ApplicationException e)
            {
                // Only ApplicationException is logged and swallowed; any other exception
                // propagates to the caller.
                this.LogDebug($"Toggle driver {_deviceId} failed.", e);
            }
        }
    }
}
