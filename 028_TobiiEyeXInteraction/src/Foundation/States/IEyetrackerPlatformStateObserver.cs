using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracker's platform.
    /// </summary>
    public interface IEyetrackerPlatformStateObserver : IEngineStateObserver<string>
    {
    }
}
