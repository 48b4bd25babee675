using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracker's generation.
    /// </summary>
    public interface IEyeTrackerInfoGenerationObserver : IEngineStateObserver<string>
    {
    }
}
