/*
 * Converts a head direction into an integer display index.
 */
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    public interface IDisplayAttentionMapper
    {
        int Map(HeadDirection direction);
    }
}
