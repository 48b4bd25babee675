/*
 * Watches the engine's presence capability availability state as an Availability value, also
 * exposed through its observer interface.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class PresenceCapabilityAvailabilityObserver : EngineStateObserver<Availability>, IPresenceCapabilityAvailabilityObserver
    {
        public PresenceCapabilityAvailabilityObserver(IContext context) : base(context, "capabilities.presence.availability")
        {
        }
    }
}
