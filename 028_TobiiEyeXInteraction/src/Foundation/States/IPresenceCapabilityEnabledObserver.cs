using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes whether presence tracking is enabled.
    /// </summary>
    public interface IPresenceCapabilityEnabledObserver : IEngineStateObserver<bool>
    {
    }
}
