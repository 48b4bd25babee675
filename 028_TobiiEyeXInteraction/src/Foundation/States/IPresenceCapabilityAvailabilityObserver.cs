using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes whether presence tracking is available.
    /// </summary>
    public interface IPresenceCapabilityAvailabilityObserver : IEngineStateObserver<Availability>
    {
    }
}
