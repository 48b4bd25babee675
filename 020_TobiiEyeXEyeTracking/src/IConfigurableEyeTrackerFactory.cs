namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Creates a configurable eye tracker for a device URI.
    /// </summary>
    public interface IConfigurableEyeTrackerFactory : ITrackerFactory<IConfigurableEyeTracker>
    {
    }
}
