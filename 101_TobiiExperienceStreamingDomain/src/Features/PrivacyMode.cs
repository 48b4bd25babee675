/*
 * Internal privacy level with two values; Normal is the zero default.
 */
namespace Tobii.Experience.Streaming.Domain.Features
{
    internal enum PrivacyMode
    {
        Normal,
        High
    }
}
