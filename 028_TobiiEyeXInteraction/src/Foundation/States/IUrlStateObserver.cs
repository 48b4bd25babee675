using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the engine's URL state.
    /// </summary>
    public interface IUrlStateObserver : IEngineStateObserver<string>
    {
    }
}
