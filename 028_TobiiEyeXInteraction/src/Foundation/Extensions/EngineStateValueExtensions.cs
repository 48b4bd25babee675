/*
 * Null-tolerant helpers for a single engine state value: a null value counts as invalid, and
 * GetValueOrDefault falls back to default(T) when the value is null or invalid.
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class EngineStateValueExtensions
    {
        public static bool IsValid<T>(this EngineStateValue<T> engineStateValue)
        {
            return engineStateValue != null && engineStateValue.IsValid;
        }

        public static T GetValueOrDefault<T>(this EngineStateValue<T> engineStateValue)
        {
            return IsValid(engineStateValue) ? engineStateValue.Value : default;
        }
    }
}
