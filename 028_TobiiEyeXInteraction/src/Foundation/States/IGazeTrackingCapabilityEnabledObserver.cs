using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes whether gaze tracking is enabled.
    /// </summary>
    public interface IGazeTrackingCapabilityEnabledObserver : IEngineStateObserver<bool>
    {
    }
}
