/*
 * Shared base for presence sources: subclasses implement Start, Stop and Type and push data
 * through OnData, which invokes Callback directly, so Callback must be set first.
 */
using Tobii.EyeX.Interaction.Core.Presence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal abstract class PresenceProviderBase : IPresenceProvider
    {
        public abstract void Start();

        public abstract void Stop();

        public PresenceCallback Callback { get; set; }

        public abstract PresenceProviderType Type { get; }

        protected void OnData(GenericPresenceInfo genericPresenceInfo)
        {
            Callback(genericPresenceInfo);
        }
    }
}
