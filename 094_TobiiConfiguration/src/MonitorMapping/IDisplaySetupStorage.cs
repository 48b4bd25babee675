using System.Threading.Tasks;
using Tobii.Configuration.Common.EyeTrackerConnection;

namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Reads the display setup stored for an eye tracker and monitor.
    /// </summary>
    public interface IDisplaySetupStorage
    {
        Task<EyeTrackerToMonitorMapping> TryGetDisplaySetupForEyeTrackerAndMonitor(EyeTrackerUrl eyeTrackerUrl, string physicalMonitorInstanceId);
    }
}
