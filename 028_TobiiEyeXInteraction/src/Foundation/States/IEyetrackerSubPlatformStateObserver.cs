using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracker's sub-platform.
    /// </summary>
    public interface IEyetrackerSubPlatformStateObserver : IEngineStateObserver<string>
    {
    }
}
