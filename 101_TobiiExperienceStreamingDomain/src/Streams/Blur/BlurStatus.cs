/*
 * Blur state, with Unknown as the zero default.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Blur
{
    public enum BlurStatus
    {
        Unknown,
        UnBlurred,
        Blurred
    }
}
