/*
 * A stream that also holds the current settings, which Update replaces asynchronously.
 */
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    public interface ISettingsStream<TMessage> : IStream<TMessage>
    {
        TMessage Settings { get; }
        Task Update(TMessage settings);
    }
}
