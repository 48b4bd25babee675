/*
 * Attention algorithm choices: fixed angle, dynamic angle or ray cast; FixedAngle is the default.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    public enum DisplayAttentionAlgorithm
    {
        FixedAngle,
        DynamicAngle,
        RayCast
    }
}
