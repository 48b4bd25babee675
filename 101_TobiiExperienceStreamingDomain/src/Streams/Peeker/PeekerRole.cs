/*
 * Classifies a face as peeker, not peeker or uncertain; NotPeeker is the default.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Peeker
{
    public enum PeekerRole
    {
        NotPeeker,
        NotSure,
        Peeker
    }
}
