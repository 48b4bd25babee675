using System.Threading;
using System.Threading.Tasks;
using Tobii.Configuration.Common.EyeTrackerConnection;

namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Reads the connected eye tracker's model, serial number and specifications.
    /// </summary>
    public interface IEyeTrackerDataLoader
    {
        Task<CachedEyeTrackerData> LoadEyeTrackerData(EyeTrackerUrl url, CancellationToken cancellationToken);
    }
}
