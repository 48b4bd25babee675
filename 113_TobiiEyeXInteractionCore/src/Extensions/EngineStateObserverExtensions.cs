/*
 * Reads the current value of Tobii engine state observers. A null observer, a missing current
 * value and a value flagged invalid are all treated alike. Each operation has one overload for the
 * concrete observer class and one for its interface.
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class EngineStateObserverExtensions
    {
        public static T GetStateValueOrDefault<T>(this EngineStateObserver<T> stateObserver, T defaultValue = default)
        {
            // The null-conditional access sends a null observer to the default branch instead of
            // throwing.
            if (stateObserver?.CurrentValue == null || !stateObserver.CurrentValue.IsValid)
            {
                return defaultValue;
            }

            return stateObserver.CurrentValue.Value;
        }

        public static T GetStateValueOrDefault<T>(this IEngineStateObserver<T> stateObserver, T defaultValue = default)
        {
            if (stateObserver?.CurrentValue == null || !stateObserver.CurrentValue.IsValid)
            {
                return defaultValue;
            }

            return stateObserver.CurrentValue.Value;
        }

        public static bool IsValueNullOrInvalid<T>(this IEngineStateObserver<T> stateObserver)
        {
            return stateObserver?.CurrentValue == null || !stateObserver.CurrentValue.IsValid;
        }

        public static bool IsValueNullOrInvalid<T>(this EngineStateObserver<T> stateObserver)
        {
            return stateObserver?.CurrentValue == null || !stateObserver.CurrentValue.IsValid;
        }
    }
}
