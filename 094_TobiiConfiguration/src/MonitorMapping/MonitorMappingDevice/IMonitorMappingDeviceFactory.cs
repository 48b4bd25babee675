using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.MonitorMapping.ViewModels;

namespace Tobii.Configuration.MonitorMapping.MonitorMappingDevice
{
    /// <summary>
    /// Creates the mapping device for the connected eye tracker, or null when it is not mapped.
    /// </summary>
    public interface IMonitorMappingDeviceFactory
    {
        MonitorMappingDeviceBase Create(ScreenPlaneSetupViewModel screenPlaneSetupViewModel, EyeTrackerUrl eyeTrackerUrl,
            string physicalMonitorInstanceId, CachedEyeTrackerData cachedEyeTrackerData);
    }
}
