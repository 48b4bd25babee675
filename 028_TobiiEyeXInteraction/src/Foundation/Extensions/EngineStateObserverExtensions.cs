/*
 * Reads engine state observers without throwing. A null observer, a null current value and an
 * invalid value all count as missing. Each helper has two overloads with the same logic, one for
 * the concrete observer class and one for its interface.
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class EngineStateObserverExtensions
    {
        /// <summary>
        /// The default is returned in all three missing cases, so a valid value that equals
        /// default(T) cannot be told apart from a missing one here; use IsValueNullOrInvalid for
        /// that.
        /// </summary>
        public static T GetStateValueOrDefault<T>(this EngineStateObserver<T> stateObserver, T defaultValue = default(T))
        {
            return stateObserver?.CurrentValue == null ||
                   !stateObserver.CurrentValue.IsValid
                ? defaultValue
                : stateObserver.CurrentValue.Value;
        }

        public static T GetStateValueOrDefault<T>(this IEngineStateObserver<T> stateObserver, T defaultValue = default(T))
        {
            return stateObserver?.CurrentValue == null ||
                   !stateObserver.CurrentValue.IsValid
                ? defaultValue
                : stateObserver.CurrentValue.Value;
        }

        public static bool IsValueNullOrInvalid<T>(this IEngineStateObserver<T> stateObserver)
        {
            return stateObserver?.CurrentValue == null ||
                   !stateObserver.CurrentValue.IsValid;
        }

        public static bool IsValueNullOrInvalid<T>(this EngineStateObserver<T> stateObserver)
        {
            return stateObserver?.CurrentValue == null ||
                   !stateObserver.CurrentValue.IsValid;
        }
    }
}
