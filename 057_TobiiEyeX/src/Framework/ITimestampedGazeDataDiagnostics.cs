using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Gaze data diagnostics with the time they were taken.
    /// </summary>
    public interface ITimestampedGazeDataDiagnostics : ITimestampedData<GazeDataDiagnostics>, IGazeDataDiagnostics
    {
    }
}
