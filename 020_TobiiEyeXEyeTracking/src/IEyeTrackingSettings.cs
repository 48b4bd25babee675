/*
 * Read-only view of whether eye tracking is enabled.
 */
namespace Tobii.EyeX.EyeTracking
{
    public interface IEyeTrackingSettings
    {
        bool EyeTrackingEnabled { get; }
    }
}
