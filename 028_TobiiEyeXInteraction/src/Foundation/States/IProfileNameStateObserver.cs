using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the current profile name.
    /// </summary>
    public interface IProfileNameStateObserver : IEngineStateObserver<string>
    {
    }
}
