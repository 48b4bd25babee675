/*
 * Builds a direction algorithm configured from DisplayAttentionSettings.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    public interface IDirectionAlgorithmFactory
    {
        IDirectionAlgorithm Create(DisplayAttentionSettings settings);
    }
}
