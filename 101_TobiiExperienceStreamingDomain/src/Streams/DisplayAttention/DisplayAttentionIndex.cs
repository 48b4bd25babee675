/*
 * Sentinel display index meaning invalid; because it is negative, it cannot collide with a
 * non-negative index.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    public static class DisplayAttentionIndex
    {
        public const int Invalid = -1;
    }
}
