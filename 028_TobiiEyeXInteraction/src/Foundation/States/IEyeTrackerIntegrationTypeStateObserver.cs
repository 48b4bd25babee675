using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracker's integration type.
    /// </summary>
    public interface IEyeTrackerIntegrationTypeStateObserver : IEngineStateObserver<string>
    {
    }
}
