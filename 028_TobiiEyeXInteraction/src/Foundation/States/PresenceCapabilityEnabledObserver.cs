/*
 * Watches whether the engine's presence capability is enabled, as a bool exposed through its
 * observer interface.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class PresenceCapabilityEnabledObserver : EngineStateObserver<bool>, IPresenceCapabilityEnabledObserver
    {
        public PresenceCapabilityEnabledObserver(IContext context) : base(context, "capabilities.presence.enabled")
        {
        }
    }
}
