namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Gives the specifications of an eye tracker model, or null for an unknown model.
    /// </summary>
    public interface IEyeTrackerSpecificationsProvider
    {
        EyeTrackerSpecifications GetSpecifications(string eyeTrackerModelHint);
    }
}
