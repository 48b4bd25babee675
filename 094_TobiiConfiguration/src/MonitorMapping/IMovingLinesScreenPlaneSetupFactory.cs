namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Creates the moving lines setup for a monitor, from a previous mapping when it is usable.
    /// </summary>
    public interface IMovingLinesScreenPlaneSetupFactory
    {
        MovingLinesScreenPlaneSetup CreateMovingLinesScreenPlaneSetup(string monitorInstanceId, CachedEyeTrackerData eyeTrackerData, EyeTrackerToMonitorMapping eyeTrackerToMonitorMapping);
    }
}
