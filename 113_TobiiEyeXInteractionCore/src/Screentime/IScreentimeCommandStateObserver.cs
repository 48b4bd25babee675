using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    /// <summary>
    /// Observes the screen time commands that the companion app writes to the engine state.
    /// </summary>
    public interface IScreentimeCommandStateObserver : IEngineStateObserver<InteractionScreentimeCommand>
    {
    }
}
