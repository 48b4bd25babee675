using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// One monitor on an active display path.
    /// </summary>
    public class DisplayDevice : IDisplayDevice
    {
        private readonly MonitorInfo _monitorInfo;

        /// <param name="adapterDeviceName">GDI name of the screen the monitor shows, as \\.\DISPLAY1</param>
        /// <param name="deviceInstancePath">Instance id taken from the display path of the monitor</param>
        public DisplayDevice(string adapterDeviceName, string deviceInstancePath, bool supportsWmiBrightness, MonitorInfo monitorInfo)
        {
            AdapterDeviceName = adapterDeviceName;
            DeviceInstancePath = deviceInstancePath;
            SupportsWmiBrightness = supportsWmiBrightness;
            _monitorInfo = monitorInfo;
        }

        public string AdapterDeviceName { get; }

        public string DeviceInstanceId => _monitorInfo.DeviceInstanceId;

        public string DeviceInstancePath { get; }

        public bool SupportsWmiBrightness { get; }

        public bool IsRemovable => _monitorInfo.IsRemovable;

        public string HardwareId => _monitorInfo.HardwareId;

        public Size NativeResolution => _monitorInfo.EdidDataInfo?.NativeResolution ?? Size.Empty;

        /// <summary>
        /// Approximate size in cm, from the EDID; empty when unknown.
        /// </summary>
        public Size SizeHint => _monitorInfo.EdidDataInfo?.MonitorSizeHint ?? Size.Empty;
    }
}
