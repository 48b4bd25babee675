namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Creates the tracker component for a device id.
    /// </summary>
    public interface ITrackerComponentFactory
    {
        ITrackerComponent Create(int id);
    }
}
