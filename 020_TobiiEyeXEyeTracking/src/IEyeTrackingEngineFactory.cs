/*
 * Contract that builds an eye-tracking engine for a given tracker component.
 */
namespace Tobii.EyeX.EyeTracking
{
    using EyeX.EyeTracking.StateComponents;

    public interface IEyeTrackingEngineFactory
    {
        IEyeTrackingEngine CreateEyeTrackingEngine(ITrackerComponent trackerComponent);
    }
}
