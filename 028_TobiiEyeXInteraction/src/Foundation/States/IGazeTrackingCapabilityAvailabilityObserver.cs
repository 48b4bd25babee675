using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes whether gaze tracking is available.
    /// </summary>
    public interface IGazeTrackingCapabilityAvailabilityObserver : IEngineStateObserver<Availability>
    {
    }
}
