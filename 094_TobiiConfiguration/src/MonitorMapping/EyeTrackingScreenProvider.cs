using System;
using System.Linq;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// The current screens; the tracked one is the screen of the monitor the eye tracker's
    /// display id names, or -1 when none is.
    /// </summary>
    public sealed class EyeTrackingScreenProvider : ScreenManagerBase<TrackedScreenAndDisplayConfigurationEventArgs>, IEyeTrackingScreenProvider
    {
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;

        public EyeTrackingScreenProvider(ITemporaryDeviceAccessor temporaryDeviceAccessor)
        {
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            Initialize();
        }

        public event EventHandler<TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged;

        public int TrackedScreenIndex => GetTrackedScreenIndex(Current);

        protected override TrackedScreenAndDisplayConfigurationEventArgs CreateEvent(IScreenAndDisplayConfiguration previous, IScreenAndDisplayConfiguration current)
        {
            return new TrackedScreenAndDisplayConfigurationEventArgs(previous, current, GetTrackedScreenIndex(current));
        }

        protected override void FireEvent(TrackedScreenAndDisplayConfigurationEventArgs eventArgs)
        {
            TrackedDisplaySettingsChanged?.Invoke(this, eventArgs);
        }

        private int GetTrackedScreenIndex(IScreenAndDisplayConfiguration configuration)
        {
            _temporaryDeviceAccessor.Devices.Device.GetDisplayId(out var displayId);
            var monitorInstanceId = displayId?.MonitorInstanceId?.ToUpperInvariant();
            var screens = configuration?.Screens.ToList();
            return screens?.FindIndex(s => s.FirstDisplayDevice.DeviceInstancePath == monitorInstanceId) ?? -1;
        }
    }
}
