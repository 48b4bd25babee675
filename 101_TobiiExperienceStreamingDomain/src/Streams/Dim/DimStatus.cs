/*
 * Internal dim state; Undimmed is the zero default, alongside Dimmed and Reset.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Dim
{
    internal enum DimStatus 
    { 
        Undimmed, 
        Dimmed,
        Reset
    }
}
