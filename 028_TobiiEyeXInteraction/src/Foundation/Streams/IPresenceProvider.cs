using Tobii.EyeX.Interaction.Core.Presence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    /// Receives each presence reading of a provider.
    /// </summary>
    public delegate void PresenceCallback(GenericPresenceInfo genericPresenceInfo);

    /// <summary>
    /// A presence source that reports its readings through Callback while started.
    /// </summary>
    public interface IPresenceProvider
    {
        void Start();

        void Stop();

        PresenceCallback Callback { get; set; }

        PresenceProviderType Type { get; }
    }
}
