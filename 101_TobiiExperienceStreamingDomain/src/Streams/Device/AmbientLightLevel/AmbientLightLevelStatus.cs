/*
 * Ambient light assessment; Unknown, AmbientLightLevelUnknown and Invalid all share value zero, so
 * they compare equal.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel
{
    public enum AmbientLightLevelStatus
    {
        Unknown,
        TooLow,
        Good,
        NotSupported,
        AmbientLightLevelUnknown = Unknown,
        AmbientLightLevelOk = Good,
        AmbientLightLevelTooDark = TooLow,
        Invalid = Unknown
    }
}
